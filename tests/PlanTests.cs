/*
 * Covers the plan endpoints of Service: matching a contact list against contracts, storing and
 * removing vacation ranges per phone, the client search, and GiveObtenerTablaDatos. That last
 * endpoint runs a procedure looked up by id in SYS_PROCEDIMIENTOSWEBSERVICE, with its parameters
 * passed as XML. As elsewhere, most endpoints come in a token form and a Sesion form that takes
 * the contract id, and replies are read through Datos.Tabla. The last test drives MyClass directly
 * with a one-connection pool to show that each reply path gives its connection back.
 */
using System.Configuration;
using System.Linq;
using _Apunte;
using _WebservicesIntegradoPlan;
using Newtonsoft.Json.Linq;
using Xunit;

public class PlanTests
{
    Service servicio = new Service();

    [Fact]
    public void ContactosPlan_DevuelveLosContactosQueSonDelPlan()
    {
        string token = Datos.NuevaSesion(out int contrato);
        string telefono = Datos.NuevoTelefono(), otro = Datos.NuevoTelefono();
        int deAna = Datos.NuevoContrato(Datos.NuevoUsuario(), telefono), deLuis = Datos.NuevoContrato(Datos.NuevoUsuario(), otro);
        // Only contacts whose phone belongs to a contract are returned; the entry with phone 0
        // matches none.
        string contactos = new JArray(new JObject { ["nombre"] = "Ana", ["telefono"] = telefono }, new JObject { ["nombre"] = "Fuera", ["telefono"] = "0" },
            new JObject { ["nombre"] = "Luis", ["telefono"] = otro }).ToString();

        // Results are sorted before comparing, so the endpoint's own order is not pinned here.
        Assert.Equal(new[] { deAna, deLuis }, Datos.Tabla(servicio.GiveContactosPlan(token, contactos)).Select(c => (int)c["idcontrato"]).OrderBy(c => c));
        Assert.Equal(new[] { "Ana", "Luis" }, Datos.Tabla(servicio.GiveContactosPlanSesion(contrato, contactos)).Select(c => (string)c["nombre"]).OrderBy(n => n));
    }

    [Fact]
    public void VacacionesForaneos_SeGuardanConsultanYEliminan()
    {
        string token = Datos.NuevaSesion(out int contrato);
        string telefono = Datos.NuevoTelefono();

        // The insert returns the stored row; here the token comes last, after the phone and the
        // range.
        JToken guardadas = Datos.Tabla(servicio.InsertaVacacionesForaneos(telefono, "2026-08-01", "2026-08-15", token))[0];
        servicio.InsertaVacacionesForaneosSesion(telefono, "2026-12-24", "2026-12-31", contrato);

        Assert.Equal(telefono, (string)guardadas["telefono"]);
        Assert.Equal("2026-08-15", ((System.DateTime)guardadas["fechafin"]).ToString("yyyy-MM-dd"));
        // Both ranges, one stored through each variant, are listed for the phone in insertion
        // order.
        Assert.Equal(new[] { "2026-08-01", "2026-12-24" }, Datos.Tabla(servicio.ConsultarVacacionesForaneos(telefono, token)).Select(v => ((System.DateTime)v["fechainicio"]).ToString("yyyy-MM-dd")));
        Assert.Equal(2, Datos.Tabla(servicio.ConsultarVacacionesForaneosSesion(telefono, contrato)).Count);
        // eliminadas is the number of rows removed, here both ranges.
        Assert.Equal(2, (int)Datos.Tabla(servicio.EliminarVacacionesForaneos(telefono, token))[0]["eliminadas"]);
        Assert.Empty(Datos.Tabla(servicio.ConsultarVacacionesForaneos(telefono, token)));
        // One range is added back so that the Sesion delete has exactly one row to report.
        servicio.InsertaVacacionesForaneosSesion(telefono, "2027-01-02", "2027-01-03", contrato);
        Assert.Equal(1, (int)Datos.Tabla(servicio.EliminarVacacionesForaneosSesion(telefono, contrato))[0]["eliminadas"]);
    }

    [Fact]
    public void BuscadorClientes_DevuelveLosClientesDelContrato()
    {
        // This endpoint takes the contract id alone, so no session is created.
        int contrato = Datos.NuevoContrato(Datos.NuevoUsuario());
        Datos.Insertar("insert into clientes (idContrato, nombre, telefono) values (@p0, 'Zapatos SL', '1'), (@p0, 'Aceites SA', '2')", contrato);

        // Rows come back sorted by name, the reverse of their insertion order.
        Assert.Equal(new[] { "Aceites SA", "Zapatos SL" }, Datos.Tabla(servicio.GiveBuscadorClientes(contrato)).Select(c => (string)c["nombre"]));
    }

    /// <summary>
    /// Builds one parameter element for the XML; a null tipo omits the tipo element. Values are
    /// concatenated as given, so the test values carry no XML markup characters.
    /// </summary>
    static string Parametro(string nombre, string valor, string tipo)
    {
        return "<parametro><nombre>" + nombre + "</nombre><valor>" + valor + "</valor>" + (tipo == null ? "" : "<tipo>" + tipo + "</tipo>") + "</parametro>";
    }

    [Fact]
    public void ObtenerTablaDatos_LlamaAlProcedimientoRegistradoConElContratoDelQueLlama()
    {
        int contrato = Datos.NuevoContrato(Datos.NuevoUsuario()), otro = Datos.NuevoContrato(Datos.NuevoUsuario());
        Datos.Insertar("insert into clientes (idContrato, nombre) values (@p0, 'Cliente de #nombre# ñ'), (@p1, 'Ajeno')", contrato, otro);
        // The procedure is registered by name and addressed by the id that Datos.Insertar returns.
        int id = Datos.Insertar("insert into SYS_PROCEDIMIENTOSWEBSERVICE (nombre) values (@p0)", "wsBuscadorClientes");

        // The XML asks for the other contract, but the caller's contract is passed as the last
        // argument.
        string json = servicio.GiveObtenerTablaDatos(id.ToString(), "<parametros>" + Parametro("idcontrato", otro.ToString(), "int") + "</parametros>", contrato);

        // Only the caller's client comes back, so the caller's contract wins over the idcontrato
        // parameter. The #nombre# placeholder comes back filled in, and ñ is returned as the HTML
        // entity &#241;.
        Assert.Equal(new[] { "Cliente de Ana &#241;" }, Datos.Tabla(json).Select(c => (string)c["nombre"]));
    }

    [Fact]
    public void ObtenerTablaDatos_DescartaUsuarioPasswordYApp()
    {
        string usuario = Datos.NuevoUsuario();
        int contrato = Datos.NuevoContrato(usuario);
        int id = Datos.Insertar("insert into SYS_PROCEDIMIENTOSWEBSERVICE (nombre) values (@p0)", "wsLogin");
        string xml = "<parametros>" + Parametro("usuario", usuario, "varchar") + Parametro("password", "clave1", "varchar")
            + Parametro("app", "1", "int") + Parametro("devolverComoToken", "0", "int") + "</parametros>";

        // The user exists, yet the result is a failed login, because usuario, password and app are
        // dropped before the procedure runs.
        Assert.Equal("Login incorrecto", (string)Datos.Tabla(servicio.GiveObtenerTablaDatos(id.ToString(), xml, contrato))[0]["resultado"]);
    }

    [Fact]
    public void ObtenerTablaDatos_ProcedimientoNoRegistradoOParametroSinTipo()
    {
        int id = Datos.Insertar("insert into SYS_PROCEDIMIENTOSWEBSERVICE (nombre) values (@p0)", "wsBuscadorClientes");

        // -1 matches no registered procedure.
        Assert.Equal("El procedimiento no existe", servicio.GiveObtenerTablaDatos("-1", "<parametros/>", 1));
        // A parameter without tipo is rejected with this prefix, followed by a detail message.
        Assert.StartsWith("Algun parametro falta o no se reconoce: ", servicio.GiveObtenerTablaDatos(id.ToString(), "<parametros>" + Parametro("idcontrato", "1", null) + "</parametros>", 1));
    }

    [Fact]
    public void ObtenerTablaDatos_CierraLaConexionEnCadaRespuesta()
    {
        // With a pool of one connection and a three-second timeout, any reply that left its
        // connection open would make the next call fail to connect.
        string cadCon = ConfigurationManager.ConnectionStrings["cadCon"].ConnectionString + ";Max Pool Size=1;Connect Timeout=3";
        int contrato = Datos.NuevoContrato(Datos.NuevoUsuario());
        int id = Datos.Insertar("insert into SYS_PROCEDIMIENTOSWEBSERVICE (nombre) values (@p0)", "wsBuscadorClientes");
        string xml = "<parametros>" + Parametro("idcontrato", "1", "int") + "</parametros>";
        // cArea and datos are shared by all four calls, so every call runs against the same
        // single-connection pool.
        cComunArea cArea = new cComunArea(contrato, cadCon);
        MyClass datos = new MyClass();

        // The calls run in order: success, unknown procedure, malformed XML, then success again.
        // The final call only works if the earlier error paths released the connection.
        Assert.Empty(Datos.Tabla(datos.GiveObtenerTablaDatos(cArea, id.ToString(), xml, contrato, cadCon)));
        Assert.Equal("El procedimiento no existe", datos.GiveObtenerTablaDatos(cArea, "-1", xml, contrato, cadCon));
        // An empty XML string fails parsing, and the parser's message is appended to the prefix.
        Assert.Equal("Algun parametro falta o no se reconoce: Root element is missing.", datos.GiveObtenerTablaDatos(cArea, id.ToString(), "", contrato, cadCon));
        Assert.Empty(Datos.Tabla(datos.GiveObtenerTablaDatos(cArea, id.ToString(), xml, contrato, cadCon)));
    }
}
