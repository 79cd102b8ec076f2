/*
 * Exercises the element endpoints of Service against a live database. Each test seeds rows through
 * Datos, then calls an endpoint twice: once with the session token from Datos.NuevaSesion, and
 * once through its Sesion twin, which takes the contract id directly. Both calls must give the
 * same answer. Replies are JSON that Datos.Tabla turns into rows, so assertions read columns by
 * name. Sequence asserts are order-sensitive, so they also pin the order in which rows come back.
 */
using System.Linq;
using _WebservicesIntegradoPlan;
using Newtonsoft.Json.Linq;
using Xunit;

public class ElementosTests
{
    Service servicio = new Service();

    /// <summary>
    /// Inserts an element for the given contract and list and returns the int that Datos.Insertar
    /// gives back, which the tests use as the element id; estado defaults to abierto and detalle to
    /// null.
    /// </summary>
    static int NuevoElemento(int contrato, int lista, string estado = "abierto", string detalle = null)
    {
        // The object cast lets ?? fall back to DBNull.Value, so a missing detalle is sent as SQL
        // NULL rather than as a null parameter.
        return Datos.Insertar("insert into elementos (idContrato, idLista, nombre, estado, detalle) values (@p0, @p1, 'Elemento', @p2, @p3)", contrato, lista, estado, (object)detalle ?? System.DBNull.Value);
    }

    /// <summary>
    /// Creates an action whose estado is the status an element takes when that action is executed,
    /// as the Accion test checks.
    /// </summary>
    static int NuevaAccion(string nombre, string estado)
    {
        return Datos.Insertar("insert into acciones (nombre, estado) values (@p0, @p1)", nombre, estado);
    }

    [Fact]
    public void Lista_DevuelveLosElementosDelContratoEnEsaLista()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int uno = NuevoElemento(contrato, 7), dos = NuevoElemento(contrato, 7);
        // An element in list 8 of the same contract must not show up, so the query has to filter
        // by list as well as by contract.
        NuevoElemento(contrato, 8);

        // The expected order is uno then dos, the order in which they were inserted.
        Assert.Equal(new[] { uno, dos }, Datos.Tabla(servicio.GiveLista(token, 7)).Select(e => (int)e["id"]));
        Assert.Equal(new[] { uno, dos }, Datos.Tabla(servicio.GiveListaSesion(contrato, 7)).Select(e => (int)e["id"]));
    }

    [Fact]
    public void Resumen_CuentaLosElementosPorEstado()
    {
        string token = Datos.NuevaSesion(out int contrato);
        NuevoElemento(contrato, 3, "abierto");
        NuevoElemento(contrato, 3, "abierto");
        NuevoElemento(contrato, 3, "cerrado");

        // Groups are expected in this order, abierto before cerrado, with counts 2 and 1 from the
        // three rows above.
        string esperado = "abierto:2 cerrado:1";
        Assert.Equal(esperado, string.Join(" ", Datos.Tabla(servicio.GiveResumen(token, 3)).Select(r => r["estado"] + ":" + r["cuantos"])));
        Assert.Equal(esperado, string.Join(" ", Datos.Tabla(servicio.GiveResumenSesion(contrato, 3)).Select(r => r["estado"] + ":" + r["cuantos"])));
    }

    [Fact]
    public void Detalle_DevuelveElHtmlDelElemento()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int elemento = NuevoElemento(contrato, 1, "abierto", "<p>Hola</p>");

        // The element id goes in as a string here, unlike the int ids the other endpoints take.
        Assert.Equal("<p>Hola</p>", servicio.GiveDetalle(token, elemento.ToString()));
        Assert.Equal("<p>Hola</p>", servicio.GiveDetalleSesion(contrato, elemento.ToString()));
    }

    [Fact]
    public void Accion_CambiaElEstadoDelElemento()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int elemento = NuevoElemento(contrato, 1);

        // Each call returns the element's new state. The first applies the Aprobar action and the
        // second a Cerrar action to the same element, so the status is overwritten each time.
        Assert.Equal("aprobado", (string)Datos.Tabla(servicio.EjecAccion(token, elemento, NuevaAccion("Aprobar", "aprobado")))[0]["estado"]);
        Assert.Equal("cerrado", (string)Datos.Tabla(servicio.EjecAccionSesion(contrato, elemento, NuevaAccion("Cerrar", "cerrado")))[0]["estado"]);
    }

    [Fact]
    public void ConsultarAccion_DiceSiYCuandoSeEjecuto()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int elemento = NuevoElemento(contrato, 1);
        int hecha = NuevaAccion("Aprobar", "aprobado"), pendiente = NuevaAccion("Cerrar", "cerrado");
        // Only hecha is executed; pendiente is created but never run, which gives one action of
        // each kind to query.
        servicio.EjecAccion(token, elemento, hecha);

        JToken estado = Datos.Tabla(servicio.GiveConsultarAccion(token, elemento, hecha))[0];
        Assert.Equal(1, (int)estado["ejecutada"]);
        // Execution must record when it happened, so fecha is non-null once ejecutada is 1.
        Assert.NotEqual(JTokenType.Null, estado["fecha"].Type);
        Assert.Equal(0, (int)Datos.Tabla(servicio.GiveConsultarAccionSesion(contrato, elemento, pendiente))[0]["ejecutada"]);
        Assert.Equal(1, (int)Datos.Tabla(servicio.GiveConsultarAccionSesion(contrato, elemento, hecha))[0]["ejecutada"]);
    }

    [Fact]
    public void Boton_DevuelveLasAccionesDelElemento()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int elemento = NuevoElemento(contrato, 1);
        int aprobar = NuevaAccion("Aprobar", "aprobado"), cerrar = NuevaAccion("Cerrar", "cerrado");
        // @p0 is reused in both rows, so the element gets two buttons, aprobar first.
        Datos.Insertar("insert into botones (idElemento, idAccion) values (@p0, @p1), (@p0, @p2)", elemento, aprobar, cerrar);

        Assert.Equal(new[] { "Aprobar", "Cerrar" }, Datos.Tabla(servicio.GiveBoton(token, elemento)).Select(b => (string)b["nombre"]));
        // The Sesion variant is checked by action id rather than by name; both variants expect
        // aprobar before cerrar.
        Assert.Equal(new[] { aprobar, cerrar }, Datos.Tabla(servicio.GiveBotonSesion(contrato, elemento)).Select(b => (int)b["accion"]));
    }

    [Fact]
    public void Visibilidad_DevuelveLasPartesQuePuedeVer()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int elemento = NuevoElemento(contrato, 1);
        // A row with visible 0 is still returned, so the endpoint lists every part with its flag
        // rather than filtering to the visible ones.
        Datos.Insertar("insert into visibilidad (idElemento, parte, visible) values (@p0, 'detalle', 1), (@p0, 'importe', 0)", elemento);

        string esperado = "detalle:1 importe:0";
        Assert.Equal(esperado, string.Join(" ", Datos.Tabla(servicio.GiveVisibilidad(token, elemento)).Select(v => v["parte"] + ":" + v["visible"])));
        Assert.Equal(esperado, string.Join(" ", Datos.Tabla(servicio.GiveVisibilidadSesion(contrato, elemento)).Select(v => v["parte"] + ":" + v["visible"])));
    }

    [Fact]
    public void Datos_DevuelveLaEntradaYSusParticipantes()
    {
        string token = Datos.NuevaSesion(out int contrato);
        // The subject holds embedded double quotes to check that they survive JSON escaping.
        int agenda = Datos.Insertar("insert into agenda (idContrato, fecha, hora, asunto) values (@p0, 20261214, 930, @p1)", contrato, "Reunion \"Norte\"");
        Datos.Insertar("insert into participantes (idAgenda, nombre) values (@p0, 'Ana'), (@p0, 'Luis')", agenda);

        foreach (string json in new[] { servicio.GiveDatos(token, "agenda", agenda), servicio.GiveDatosSesion(contrato, "agenda", agenda) })
        {
            // The reply carries two result sets: Table with the agenda entry and Table1 with its
            // participants in insertion order.
            JObject pantalla = JObject.Parse(json);
            Assert.Equal("Reunion \"Norte\"", (string)pantalla["Table"][0]["asunto"]);
            Assert.Equal(new[] { "Ana", "Luis" }, pantalla["Table1"].Select(p => (string)p["nombre"]));
        }
    }

    [Fact]
    public void Datos_ElementoSinBotones_DevuelveTable1Vacia()
    {
        string token = Datos.NuevaSesion(out int contrato);
        // No botones rows are added for this element.
        int elemento = NuevoElemento(contrato, 1, "rechazado");

        foreach (string json in new[] { servicio.GiveDatos(token, "elemento", elemento), servicio.GiveDatosSesion(contrato, "elemento", elemento) })
        {
            JObject pantalla = JObject.Parse(json);
            Assert.Equal("rechazado", (string)pantalla["Table"][0]["estado"]);
            // Table1 must be present and empty; Assert.Empty throws on null, so a missing key
            // would also fail.
            Assert.Empty(pantalla["Table1"]);
        }
    }
}
