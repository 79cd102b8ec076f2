/*
 * Checks that MyClass.GetJSONString writes a DataTable as an object keyed by the table name,
 * holding an array of row objects whose values are all strings, with the exact spacing shown.
 */
using System.Data;
using _WebservicesIntegradoPlan;
using Newtonsoft.Json.Linq;
using Xunit;

public class MyClassTests
{
    [Fact]
    public void GetJSONString_DevuelveLasFilasDeLaTabla()
    {
        DataTable Dt = new DataTable("clientes");
        Dt.Columns.Add("id");
        Dt.Columns.Add("nombre");
        Dt.Rows.Add("1", "Ana");
        Dt.Rows.Add("2", "Luis");

        Assert.Equal("{\"clientes\" : [{\"id\" : \"1\",\"nombre\" : \"Ana\"},{\"id\" : \"2\",\"nombre\" : \"Luis\"}]}", MyClass.GetJSONString(Dt));

        DataTable vacia = new DataTable("vacia");
        vacia.Columns.Add("id");
        Assert.Equal("{\"vacia\" : []}", MyClass.GetJSONString(vacia));

        DataTable notas = new DataTable("notas");
        notas.Columns.Add("texto");
        // Quotes, a backslash and a newline must be escaped so that the output parses back to the
        // same text.
        notas.Rows.Add("Dijo \"sí\" en C:\\obra\nfin");
        Assert.Equal("Dijo \"sí\" en C:\\obra\nfin", (string)JObject.Parse(MyClass.GetJSONString(notas))["notas"][0]["texto"]);
    }
}
