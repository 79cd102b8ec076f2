using System.Data;
using _WebservicesIntegradoPlan;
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

        // The table name becomes the key and every value is quoted as a string. A table with no
        // rows yields [] rather than null.
        Assert.Equal("{\"clientes\" : [{\"id\" : \"1\",\"nombre\" : \"Ana\"},{\"id\" : \"2\",\"nombre\" : \"Luis\"}]}", MyClass.GetJSONString(Dt));

        DataTable vacia = new DataTable("vacia");
        vacia.Columns.Add("id");
        Assert.Equal("{\"vacia\" : []}", MyClass.GetJSONString(vacia));
    }
}
