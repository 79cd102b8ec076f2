/*
 * Checks the agenda calls of Service against rows the tests insert directly. Each test opens a
 * fresh session through Datos and seeds agenda, respuestas, fases, participantes or documentos
 * rows for that contract. It then reads the JSON answer through Datos.Tabla and compares ids or
 * texts in order. Most calls are checked twice, once with the login token and once with the Sesion
 * variant that takes the contract id, and both must give the same rows apart from the character
 * translation seen in two tests. Every test builds its own user and contract, so tests share no
 * rows.
 */
using System.Linq;
using _WebservicesIntegradoPlan;
using Newtonsoft.Json.Linq;
using Xunit;

public class AgendaTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own Service.
    /// </summary>
    Service servicio = new Service();

    /// <summary>
    /// Inserts an agenda row for the contract and returns its new id, so tests can compare ids
    /// instead of field values.
    /// </summary>
    static int NuevaEntrada(int contrato, int fecha, int hora, string asunto = "Reunion")
    {
        return Datos.Insertar("insert into agenda (idContrato, fecha, hora, asunto) values (@p0, @p1, @p2, @p3)", contrato, fecha, hora, asunto);
    }

    [Fact]
    public void ListaAgenda_DevuelveLasEntradasDeEseDiaPorHora()
    {
        string token = Datos.NuevaSesion(out int contrato);
        // The later hour is inserted first, so the expected order manana then tarde (900 before
        // 1700) proves the list sorts by hora rather than by insertion. The entry on the following
        // day must be left out.
        int tarde = NuevaEntrada(contrato, 20261214, 1700), manana = NuevaEntrada(contrato, 20261214, 900);
        NuevaEntrada(contrato, 20261215, 800);

        Assert.Equal(new[] { manana, tarde }, Datos.Tabla(servicio.GiveListaAgenda(token, 20261214)).Select(a => (int)a["id"]));
        Assert.Equal(new[] { manana, tarde }, Datos.Tabla(servicio.GiveListaAgendaSesion(contrato, 20261214)).Select(a => (int)a["id"]));
    }

    [Fact]
    public void Agenda_DevuelveLasEntradasDesdeEseDia()
    {
        string token = Datos.NuevaSesion(out int contrato);
        // The entry on the day before must be excluded while the next day's entry is kept, so the
        // call returns entries from the given day onward, in day order.
        NuevaEntrada(contrato, 20261213, 900);
        int hoy = NuevaEntrada(contrato, 20261214, 1000), manana = NuevaEntrada(contrato, 20261215, 800);

        Assert.Equal(new[] { hoy, manana }, Datos.Tabla(servicio.GiveAgenda(token, 20261214)).Select(a => (int)a["id"]));
        Assert.Equal(new[] { hoy, manana }, Datos.Tabla(servicio.GiveAgendaSesion(contrato, 20261214)).Select(a => (int)a["id"]));
    }

    [Fact]
    public void CrearAgenda_CreaLaEntradaDelContrato()
    {
        string token = Datos.NuevaSesion(out int contrato);

        // The token and the contract id sit in the same argument position in the two create calls,
        // and each returns the new row as the first element of its table.
        JToken uno = Datos.Tabla(servicio.GivecrearAgenda(20261214, 930, "1h", 5, token, "Visita", "Oficina", "Primera", 1, 2))[0];
        JToken dos = Datos.Tabla(servicio.GivecrearAgendaSesion(20261214, 1130, "2h", 5, contrato, "Llamada", "Casa", "Segunda", 1, 2))[0];

        Assert.Equal("Visita", (string)uno["asunto"]);
        Assert.Equal(1130, (int)dos["hora"]);
        // Rows from both variants must appear in the token's day list in hour order, showing that
        // both land on the same contract.
        Assert.Equal(new[] { (int)uno["id"], (int)dos["id"] }, Datos.Tabla(servicio.GiveListaAgenda(token, 20261214)).Select(a => (int)a["id"]));
    }

    [Fact]
    public void ActualizarPrioridadTipo_GuardaLasEtiquetas()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int agenda = NuevaEntrada(contrato, 20261214, 900);

        // The third argument is stored as given in etiquetas, including a comma-separated list.
        Assert.Equal("alta", (string)Datos.Tabla(servicio.GiveActualizarPrioridadTipo(token, agenda, "alta"))[0]["etiquetas"]);
        Assert.Equal("baja,visita", (string)Datos.Tabla(servicio.GiveActualizarPrioridadTipoSesion(contrato, agenda, "baja,visita"))[0]["etiquetas"]);
    }

    [Fact]
    public void RespuestasAgenda_DevuelveLasRespuestasConVariablesYCaracteresTraducidos()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int agenda = NuevaEntrada(contrato, 20261214, 900);
        // The later-dated row is inserted first and holds both the #NOMBRE# placeholder and a
        // non-ASCII character.
        Datos.Insertar("insert into respuestas (idAgenda, idContrato, fecha, texto) values (@p0, @p1, '2026-12-15', 'Hola #NOMBRE#, feliz año'), (@p0, @p1, '2026-12-14', 'Primera')", agenda, contrato);

        Assert.Equal(new[] { "Primera", "Hola #NOMBRE#, feliz año" }, Datos.Tabla(servicio.GiveRespuestasAgenda(agenda, token)).Select(r => (string)r["texto"]));
        // The token variant returns the text untouched. The Sesion variant replaces #NOMBRE# with
        // the contract's nombre and writes ñ as the numeric reference &#241;. Both sort by fecha.
        Assert.Equal(new[] { "Primera", "Hola Ana, feliz a&#241;o" }, Datos.Tabla(servicio.GiveRespuestasAgendaSesion(agenda, contrato)).Select(r => (string)r["texto"]));
    }

    [Fact]
    public void Respuesta_EscribeLaRespuestaEnLaEntrada()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int agenda = NuevaEntrada(contrato, 20261214, 900);

        // The agenda id is passed as a string and the date as text, and each call returns the
        // stored row.
        JToken una = Datos.Tabla(servicio.Respuesta(token, agenda.ToString(), "2026-12-14", "De acuerdo"))[0];
        JToken otra = Datos.Tabla(servicio.RespuestaSesion(contrato, agenda.ToString(), "2026-12-15", "Hecho"))[0];

        Assert.Equal("De acuerdo", (string)una["texto"]);
        Assert.Equal(agenda, (int)otra["idagenda"]);
        Assert.Equal(new[] { "De acuerdo", "Hecho" }, Datos.Tabla(servicio.GiveRespuestasAgenda(agenda, token)).Select(r => (string)r["texto"]));
    }

    [Fact]
    public void Fases_DevuelveLasFasesEnOrden()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int agenda = NuevaEntrada(contrato, 20261214, 900);
        // Orden 2 is inserted before orden 1, so the expected order proves the result is sorted by
        // orden.
        Datos.Insertar("insert into fases (idAgenda, orden, nombre) values (@p0, 2, 'Cierre'), (@p0, 1, 'Inicio')", agenda);

        Assert.Equal(new[] { "Inicio", "Cierre" }, Datos.Tabla(servicio.GiveFases(agenda, token)).Select(f => (string)f["nombre"]));
        // The Sesion variant takes only the agenda id, with no contract.
        Assert.Equal(new[] { "Inicio", "Cierre" }, Datos.Tabla(servicio.GiveFasesSesion(agenda)).Select(f => (string)f["nombre"]));
    }

    [Fact]
    public void Participantes_DevuelveLosParticipantesDeLaEntrada()
    {
        string token = Datos.NuevaSesion(out int contrato);
        int agenda = NuevaEntrada(contrato, 20261214, 900);
        Datos.Insertar("insert into participantes (idAgenda, nombre) values (@p0, 'Luis'), (@p0, 'Nuñez')", agenda);

        Assert.Equal(new[] { "Luis", "Nuñez" }, Datos.Tabla(servicio.GiveParticipantes(token, agenda)).Select(p => (string)p["nombre"]));
        // As with the answers, only the Sesion variant encodes ñ as &#241;.
        Assert.Equal(new[] { "Luis", "Nu&#241;ez" }, Datos.Tabla(servicio.GiveParticipantesSesion(contrato, agenda)).Select(p => (string)p["nombre"]));
    }

    [Fact]
    public void DocumentacionAgenda_DevuelveLosDocumentosDeLaEntrada()
    {
        // No session is opened here, since GiveDocumentacionAgenda takes only the agenda id.
        int agenda = NuevaEntrada(Datos.NuevoContrato(Datos.NuevoUsuario()), 20261214, 900);
        Datos.Insertar("insert into documentos (idAgenda, nombre, url) values (@p0, 'Acta', '/a.pdf'), (@p0, 'Plano', '/p.pdf')", agenda);

        Assert.Equal(new[] { "Acta", "Plano" }, Datos.Tabla(servicio.GiveDocumentacionAgenda(agenda)).Select(d => (string)d["nombre"]));
    }
}
