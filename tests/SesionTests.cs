/*
 * Exercises Service's session and contract-level calls: Login, session closing, push token
 * storage, profile, tabs, unread notification count and the app version check. Tests create their
 * own contracts through Datos and compare token-based calls with their Sesion counterparts, which
 * take the contract id. The version test first overwrites the versionApp row with id 1 so that the
 * stored version is known.
 */
using System.Linq;
using _WebservicesIntegradoPlan;
using Newtonsoft.Json.Linq;
using Xunit;

public class SesionTests
{
    Service servicio = new Service();

    [Fact]
    public void Login_AbreSesionConTokenOSoloDevuelveElContrato()
    {
        string usuario = Datos.NuevoUsuario();
        int contrato = Datos.NuevoContrato(usuario);

        // The fourth argument chooses whether a session is opened: 1 returns a token, while 0
        // returns only the contract.
        JToken conToken = Datos.Tabla(servicio.Login(usuario, "clave1", 1, "apple", "udid-1", "iPhone"), "Table")[0];
        JToken sinToken = Datos.Tabla(servicio.Login(usuario, "clave1", 0, "apple", "udid-1", "iPhone"), "Table")[0];

        Assert.Equal(contrato, (int)conToken["idContrato"]);
        // A successful token is 64 characters long.
        Assert.Equal(64, ((string)conToken["token"]).Length);
        Assert.Equal(contrato, (int)sinToken["idContrato"]);
        Assert.Null(sinToken["token"]);
    }

    [Fact]
    public void Login_ConPasswordErronea_NoDaToken()
    {
        string usuario = Datos.NuevoUsuario();
        Datos.NuevoContrato(usuario);

        // A wrong password gives a row with a resultado text and no token field.
        JToken fila = Datos.Tabla(servicio.Login(usuario, "otra", 1, "apple", "udid-1", "iPhone"), "Table")[0];

        Assert.Equal("Login incorrecto", (string)fila["resultado"]);
        Assert.Null(fila["token"]);
    }

    [Fact]
    public void Logout_CierraLaSesionOTodasLasDelContrato()
    {
        string usuario = Datos.NuevoUsuario();
        int contrato = Datos.NuevoContrato(usuario);
        // Three sessions on one contract, told apart by udid.
        string uno = Datos.Entrar(usuario), dos = Datos.Entrar(usuario, "udid-2");
        Datos.Entrar(usuario, "udid-3");

        // Logout by token closes just that session, after which its token no longer resolves in
        // GiveInit.
        Assert.Equal(1, (int)Datos.Tabla(servicio.GiveLogout(uno))[0]["cerradas"]);
        Assert.Empty(Datos.Tabla(servicio.GiveInit(uno)));
        // Closing by contract counts only the two sessions still open, since the first was already
        // closed.
        Assert.Equal(2, (int)Datos.Tabla(servicio.GiveLogoutSesion(contrato))[0]["cerradas"]);
        Assert.Empty(Datos.Tabla(servicio.GiveInit(dos)));
    }

    [Fact]
    public void TokenDispositivo_GuardaElTokenEnLaSesionDeEseUdid()
    {
        string token = Datos.NuevaSesion(out int contrato, "udid-9");

        // The push token is stored on the session whose udid matches, and an unmatched udid gives
        // an empty table.
        Assert.Equal("push-1", (string)Datos.Tabla(servicio.GiveTokenDispositivo(token, "push-1", "udid-9"))[0]["tokendispositivo"]);
        Assert.Equal("push-2", (string)Datos.Tabla(servicio.GiveTokenDispositivoSesion(contrato, "push-2", "udid-9"))[0]["tokendispositivo"]);
        Assert.Empty(Datos.Tabla(servicio.GiveTokenDispositivoSesion(contrato, "push-3", "otro-udid")));
    }

    [Fact]
    public void Init_DevuelveElPerfilDelContrato()
    {
        string token = Datos.NuevaSesion(out int contrato);

        JToken perfil = Datos.Tabla(servicio.GiveInit(token))[0];

        Assert.Equal(contrato, (int)perfil["idcontrato"]);
        Assert.Equal("Ana", (string)perfil["nombre"]);
        Assert.Equal("600111222", (string)perfil["telefono"]);
        // The Sesion variant must serialize to exactly the same JSON text.
        Assert.Equal(perfil.ToString(), Datos.Tabla(servicio.GiveInitSesion(contrato))[0].ToString());
    }

    [Fact]
    public void TokenDesconocido_NoTieneFilas()
    {
        // An unknown token gives an empty table rather than an error.
        Assert.Empty(Datos.Tabla(servicio.GiveInit("no-existe")));
        Assert.Empty(Datos.Tabla(servicio.GivePestanas("no-existe")));
    }

    [Fact]
    public void Pestanas_DevuelveLasDelContratoEnOrden()
    {
        string token = Datos.NuevaSesion(out int contrato);
        // The orden values are inserted in reverse, so the result must be sorted by orden.
        Datos.Insertar("insert into pestanas (idContrato, orden, nombre) values (@p0, 2, 'Agenda'), (@p0, 1, 'Inicio')", contrato);

        Assert.Equal(new[] { "Inicio", "Agenda" }, Datos.Tabla(servicio.GivePestanas(token)).Select(p => (string)p["nombre"]));
        Assert.Equal(new[] { "Inicio", "Agenda" }, Datos.Tabla(servicio.GivePestanasSesion(contrato)).Select(p => (string)p["nombre"]));
    }

    [Fact]
    public void NumeroNotificaciones_CuentaLasNoLeidas()
    {
        string token = Datos.NuevaSesion(out int contrato);
        // Two of the three rows have leida 0, so the count is 2.
        Datos.Insertar("insert into notificaciones (idContrato, texto, leida) values (@p0, 'a', 0), (@p0, 'b', 1), (@p0, 'c', 0)", contrato);

        Assert.Equal(2, (int)Datos.Tabla(servicio.GiveNumeroNotificaciones(token))[0]["numero"]);
        Assert.Equal(2, (int)Datos.Tabla(servicio.GiveNumeroNotificacionesSesion(contrato))[0]["numero"]);
    }

    [Fact]
    public void ComprobarVersion_DiceSiEstaAlDia()
    {
        // Replace into overwrites row id 1 whether or not it exists. The check compares the sent
        // string with the stored one, so "2.1" counts as current and "2.0" does not.
        Datos.Insertar("replace into versionApp (id, version) values (1, @p0)", "2.1");

        JToken actual = Datos.Tabla(servicio.GiveComprobarVersion("2.1"))[0];
        JToken antigua = Datos.Tabla(servicio.GiveComprobarVersion("2.0"))[0];

        Assert.Equal("2.1", (string)actual["version"]);
        Assert.Equal(1, (int)actual["actualizada"]);
        Assert.Equal(0, (int)antigua["actualizada"]);
    }
}
