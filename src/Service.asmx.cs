/*
 * Publishes a set of SOAP operations over ASP.NET ASMX, and each one hands its arguments plus the
 * configured connection string to a new MyClass instance and returns the string that call gives
 * back. Most operations come in pairs: one takes a string token, and its ...Sesion twin usually
 * takes an int contract number in that place, with the other arguments unchanged. Three Sesion
 * operations also build a cComunArea first, which runs a stored procedure for the contract before
 * MyClass is reached. No exception is caught here, so any failure reaches the caller as a SOAP
 * fault.
 */
using System.Configuration;
using System.Web.Services;
using _Apunte;

namespace _WebservicesIntegradoPlan
{
    /// <summary>
    /// The binding claims conformance to WS-I Basic Profile 1.1, which does not allow two
    /// operations with the same name, so each WebMethod here keeps a distinct name rather than
    /// overloading.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Service : WebService
    {
        /// <summary>
        /// This is read when the service object is constructed, before any web method runs. If the
        /// configuration has no "cadCon" entry, the indexer gives null and this initializer throws
        /// NullReferenceException, so every operation fails. The same string goes to every MyClass
        /// call and to every cComunArea built here.
        /// </summary>
        private string cadCon = ConfigurationManager.ConnectionStrings["cadCon"].ConnectionString;

        /// <summary>
        /// Login takes neither a token nor a contract, unlike most operations. Its six arguments go
        /// positionally to MyClass.Login, followed by the connection string.
        /// </summary>
        [WebMethod]
        public string Login(string parametro1, string parametro2, int parametro3, string deviceToken, string udid, string nombreDispositivo)
        {
            return new MyClass().Login(parametro1, parametro2, parametro3, deviceToken, udid, nombreDispositivo, cadCon);
        }

        /// <summary>
        /// EjecAccion and EjecAccionSesion show the pairing used throughout: the same call, with
        /// the first one's string token replaced by an int contract in the second, and each
        /// forwards to the MyClass method of the same name.
        /// </summary>
        [WebMethod]
        public string EjecAccion(string token, int idElem, int Accion)
        {
            return new MyClass().EjecAccion(token, idElem, Accion, cadCon);
        }

        [WebMethod]
        public string EjecAccionSesion(int contrato, int idElem, int Accion)
        {
            return new MyClass().EjecAccionSesion(contrato, idElem, Accion, cadCon);
        }

        [WebMethod]
        public string GiveConsultarAccion(string token, int idElem, int Accion)
        {
            return new MyClass().GiveConsultarAccion(token, idElem, Accion, cadCon);
        }

        [WebMethod]
        public string GiveConsultarAccionSesion(int contrato, int idElem, int Accion)
        {
            return new MyClass().GiveConsultarAccionSesion(contrato, idElem, Accion, cadCon);
        }

        [WebMethod]
        public string GiveResumen(string token, int idDinamico)
        {
            return new MyClass().GiveResumen(token, idDinamico, cadCon);
        }

        [WebMethod]
        public string GiveResumenSesion(int contrato, int idDinamico)
        {
            return new MyClass().GiveResumenSesion(contrato, idDinamico, cadCon);
        }

        [WebMethod]
        public string GiveLista(string token, int idLista)
        {
            return new MyClass().GiveLista(token, idLista, cadCon);
        }

        [WebMethod]
        public string GiveListaSesion(int contrato, int idLista)
        {
            return new MyClass().GiveListaSesion(contrato, idLista, cadCon);
        }

        /// <summary>
        /// idElem is a string here, unlike the int idElem of EjecAccion and GiveConsultarAccion, so
        /// the WSDL declares it as a string and no integer check happens before it is passed on.
        /// </summary>
        [WebMethod]
        public string GiveDetalle(string token, string idElem)
        {
            return new MyClass().GiveDetalle(token, idElem, cadCon);
        }

        [WebMethod]
        public string GiveDetalleSesion(int contrato, string idElem)
        {
            return new MyClass().GiveDetalleSesion(contrato, idElem, cadCon);
        }

        /// <summary>
        /// Fech here and FechIni below arrive as int and get no check or conversion; whatever int
        /// the client sends is passed on as is.
        /// </summary>
        [WebMethod]
        public string GiveListaAgenda(string token, int Fech)
        {
            return new MyClass().GiveListaAgenda(token, Fech, cadCon);
        }

        [WebMethod]
        public string GiveListaAgendaSesion(int contrato, int Fech)
        {
            return new MyClass().GiveListaAgendaSesion(contrato, Fech, cadCon);
        }

        [WebMethod]
        public string GiveInit(string token)
        {
            return new MyClass().GiveInit(token, cadCon);
        }

        [WebMethod]
        public string GiveInitSesion(int Contrato)
        {
            return new MyClass().GiveInitSesion(Contrato, cadCon);
        }

        [WebMethod]
        public string GiveAgenda(string token, int FechIni)
        {
            return new MyClass().GiveAgenda(token, FechIni, cadCon);
        }

        [WebMethod]
        public string GiveAgendaSesion(int contrato, int FechIni)
        {
            return new MyClass().GiveAgendaSesion(contrato, FechIni, cadCon);
        }

        /// <summary>
        /// GivecrearAgenda takes the token fifth rather than first, and duracionEstimada is a
        /// string while fecha and hora are ints. The arguments are forwarded positionally in the
        /// same order, with cadCon appended last.
        /// </summary>
        [WebMethod]
        public string GivecrearAgenda(int fecha, int hora, string duracionEstimada, int proyecto, string token, string asunto, string lugar, string descripcion, int tipo, int origen)
        {
            return new MyClass().GivecrearAgenda(fecha, hora, duracionEstimada, proyecto, token, asunto, lugar, descripcion, tipo, origen, cadCon);
        }

        /// <summary>
        /// The Sesion variant keeps that order and puts the int contrato where the token was.
        /// </summary>
        [WebMethod]
        public string GivecrearAgendaSesion(int fecha, int hora, string duracionEstimada, int proyecto, int contrato, string asunto, string lugar, string descripcion, int tipo, int origen)
        {
            return new MyClass().GivecrearAgendaSesion(fecha, hora, duracionEstimada, proyecto, contrato, asunto, lugar, descripcion, tipo, origen, cadCon);
        }

        /// <summary>
        /// Here agenda comes before token, the reverse of most operations.
        /// </summary>
        [WebMethod]
        public string GiveRespuestasAgenda(int agenda, string token)
        {
            return new MyClass().GiveRespuestasAgenda(agenda, token, cadCon);
        }

        [WebMethod]
        public string GiveRespuestasAgendaSesion(int agenda, int contrato)
        {
            // This variant builds a cComunArea for the contract before MyClass runs, so the
            // wsInitSesion stored procedure executes on every call. A database failure there
            // surfaces as a SOAP fault before MyClass is reached, and the contract is also passed
            // on separately.
            return new MyClass().GiveRespuestasAgendaSesion(new cComunArea(contrato, cadCon), agenda, contrato, cadCon);
        }

        [WebMethod]
        public string GiveFases(int agenda, string token)
        {
            return new MyClass().GiveFases(agenda, token, cadCon);
        }

        /// <summary>
        /// Unlike its twin GiveFases, this operation takes neither a contract nor a token, only the
        /// agenda id.
        /// </summary>
        [WebMethod]
        public string GiveFasesSesion(int agenda)
        {
            return new MyClass().GiveFasesSesion(agenda, cadCon);
        }

        [WebMethod]
        public string GiveContactosPlan(string token, string contactos)
        {
            return new MyClass().GiveContactosPlan(token, contactos, cadCon);
        }

        [WebMethod]
        public string GiveContactosPlanSesion(int contrato, string contactos)
        {
            return new MyClass().GiveContactosPlanSesion(contrato, contactos, cadCon);
        }

        /// <summary>
        /// token, agenda, fecha and texto are all strings, so reordering them here or in the
        /// MyClass call still compiles and silently sends values to the wrong parameters. The same
        /// holds for the vacation operations below.
        /// </summary>
        [WebMethod]
        public string Respuesta(string token, string agenda, string fecha, string texto)
        {
            return new MyClass().Respuesta(token, agenda, fecha, texto, cadCon);
        }

        [WebMethod]
        public string RespuestaSesion(int contrato, string agenda, string fecha, string texto)
        {
            return new MyClass().RespuestaSesion(contrato, agenda, fecha, texto, cadCon);
        }

        [WebMethod]
        public string InsertaVacacionesForaneos(string idContacto, string fechaInicio, string fechaFin, string token)
        {
            return new MyClass().InsertaVacacionesForaneos(idContacto, fechaInicio, fechaFin, token, cadCon);
        }

        [WebMethod]
        public string InsertaVacacionesForaneosSesion(string idContacto, string fechaInicio, string fechaFin, int contrato)
        {
            return new MyClass().InsertaVacacionesForaneosSesion(idContacto, fechaInicio, fechaFin, contrato, cadCon);
        }

        /// <summary>
        /// EliminarVacacionesForaneos and ConsultarVacacionesForaneos identify by telefono rather
        /// than by the idContacto that InsertaVacacionesForaneos takes.
        /// </summary>
        [WebMethod]
        public string EliminarVacacionesForaneos(string telefono, string token)
        {
            return new MyClass().EliminarVacacionesForaneos(telefono, token, cadCon);
        }

        [WebMethod]
        public string EliminarVacacionesForaneosSesion(string telefono, int contrato)
        {
            return new MyClass().EliminarVacacionesForaneosSesion(telefono, contrato, cadCon);
        }

        [WebMethod]
        public string ConsultarVacacionesForaneos(string telefono, string token)
        {
            return new MyClass().ConsultarVacacionesForaneos(telefono, token, cadCon);
        }

        [WebMethod]
        public string ConsultarVacacionesForaneosSesion(string telefono, int contrato)
        {
            return new MyClass().ConsultarVacacionesForaneosSesion(telefono, contrato, cadCon);
        }

        [WebMethod]
        public string GiveBoton(string token, int idelemento)
        {
            return new MyClass().GiveBoton(token, idelemento, cadCon);
        }

        [WebMethod]
        public string GiveBotonSesion(int contrato, int idelemento)
        {
            return new MyClass().GiveBotonSesion(contrato, idelemento, cadCon);
        }

        [WebMethod]
        public string GiveVisibilidad(string token, int idElemento)
        {
            return new MyClass().GiveVisibilidad(token, idElemento, cadCon);
        }

        [WebMethod]
        public string GiveVisibilidadSesion(int contrato, int idElemento)
        {
            return new MyClass().GiveVisibilidadSesion(contrato, idElemento, cadCon);
        }

        [WebMethod]
        public string GiveLogout(string token)
        {
            return new MyClass().GiveLogout(token, cadCon);
        }

        [WebMethod]
        public string GiveLogoutSesion(int contrato)
        {
            return new MyClass().GiveLogoutSesion(contrato, cadCon);
        }

        [WebMethod]
        public string GiveParticipantes(string token, int idElemento)
        {
            return new MyClass().GiveParticipantes(token, idElemento, cadCon);
        }

        [WebMethod]
        public string GiveParticipantesSesion(int contrato, int idElemento)
        {
            // Like GiveRespuestasAgendaSesion, this builds a cComunArea first, running
            // wsInitSesion for the contract on every call.
            return new MyClass().GiveParticipantesSesion(new cComunArea(contrato, cadCon), contrato, idElemento, cadCon);
        }

        [WebMethod]
        public string GivePestanas(string token)
        {
            return new MyClass().GivePestanas(token, cadCon);
        }

        [WebMethod]
        public string GivePestanasSesion(int contrato)
        {
            return new MyClass().GivePestanasSesion(contrato, cadCon);
        }

        [WebMethod]
        public string GiveTokenDispositivo(string token, string tokenDispositivo, string UDID)
        {
            return new MyClass().GiveTokenDispositivo(token, tokenDispositivo, UDID, cadCon);
        }

        [WebMethod]
        public string GiveTokenDispositivoSesion(int contrato, string tokenDispositivo, string UDID)
        {
            return new MyClass().GiveTokenDispositivoSesion(contrato, tokenDispositivo, UDID, cadCon);
        }

        [WebMethod]
        public string GiveNumeroNotificaciones(string token)
        {
            return new MyClass().GiveNumeroNotificaciones(token, cadCon);
        }

        [WebMethod]
        public string GiveNumeroNotificacionesSesion(int contrato)
        {
            return new MyClass().GiveNumeroNotificacionesSesion(contrato, cadCon);
        }

        [WebMethod]
        public string GiveDatos(string token, string tipoPantalla, int id)
        {
            return new MyClass().GiveDatos(token, tipoPantalla, id, cadCon);
        }

        [WebMethod]
        public string GiveDatosSesion(int contrato, string tipoPantalla, int id)
        {
            return new MyClass().GiveDatosSesion(contrato, tipoPantalla, id, cadCon);
        }

        [WebMethod]
        public string GiveActualizarPrioridadTipo(string token, int idElemento, string etiquetas)
        {
            return new MyClass().GiveActualizarPrioridadTipo(token, idElemento, etiquetas, cadCon);
        }

        [WebMethod]
        public string GiveActualizarPrioridadTipoSesion(int contrato, int idElemento, string etiquetas)
        {
            return new MyClass().GiveActualizarPrioridadTipoSesion(contrato, idElemento, etiquetas, cadCon);
        }

        /// <summary>
        /// GiveComprobarVersion, GiveDocumentacionAgenda and GiveBuscadorClientes take no token and
        /// have no paired variant.
        /// </summary>
        [WebMethod]
        public string GiveComprobarVersion(string versionyBuild)
        {
            return new MyClass().GiveComprobarVersion(versionyBuild, cadCon);
        }

        [WebMethod]
        public string GiveDocumentacionAgenda(int idElemento)
        {
            return new MyClass().GiveDocumentacionAgenda(idElemento, cadCon);
        }

        [WebMethod]
        public string GiveBuscadorClientes(int idContrato)
        {
            return new MyClass().GiveBuscadorClientes(idContrato, cadCon);
        }

        /// <summary>
        /// GiveObtenerTablaDatos has no token twin. It builds a cComunArea (one wsInitSesion call),
        /// then passes idElemento and datosXML as strings, both unchecked here, plus the contract
        /// again.
        /// </summary>
        [WebMethod]
        public string GiveObtenerTablaDatos(string idElemento, string datosXML, int contrato)
        {
            return new MyClass().GiveObtenerTablaDatos(new cComunArea(contrato, cadCon), idElemento, datosXML, contrato, cadCon);
        }
    }
}
