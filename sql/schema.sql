-- The back end's database on MariaDB: the tables and the procedures that src/MyClass.cs calls.
-- Re-runnable: mariadb < sql/schema.sql
CREATE DATABASE IF NOT EXISTS plan;
CREATE USER IF NOT EXISTS 'plan'@'localhost' IDENTIFIED BY 'plan';
GRANT ALL ON plan.* TO 'plan'@'localhost';
USE plan;

-- Columns are always named with their table's alias inside the procedures: an unqualified name is
-- the procedure's parameter of that name.

CREATE TABLE IF NOT EXISTS contratos (
    id INT AUTO_INCREMENT PRIMARY KEY,
    usuario VARCHAR(16) NOT NULL UNIQUE,
    password VARCHAR(8) NOT NULL,
    nombre VARCHAR(100),
    telefono VARCHAR(20)
);

CREATE TABLE IF NOT EXISTS sesiones (
    token VARCHAR(64) PRIMARY KEY,
    idContrato INT NOT NULL,
    tokenDispositivo VARCHAR(255),
    udid VARCHAR(100),
    nombreDispositivo VARCHAR(100)
);

CREATE TABLE IF NOT EXISTS pestanas (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idContrato INT NOT NULL,
    orden INT NOT NULL,
    nombre VARCHAR(100)
);

CREATE TABLE IF NOT EXISTS notificaciones (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idContrato INT NOT NULL,
    texto VARCHAR(500),
    leida INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS versionApp (
    id INT PRIMARY KEY,
    version VARCHAR(20) NOT NULL
);

-- A list (and the dynamic view of wsResumen) is the set of the contract's elements with that idLista.
CREATE TABLE IF NOT EXISTS elementos (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idContrato INT NOT NULL,
    idLista INT NOT NULL,
    nombre VARCHAR(200),
    estado VARCHAR(50),
    detalle TEXT
);

-- An action sets the element's state to its estado.
CREATE TABLE IF NOT EXISTS acciones (
    id INT AUTO_INCREMENT PRIMARY KEY,
    nombre VARCHAR(100),
    estado VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS botones (
    idElemento INT NOT NULL,
    idAccion INT NOT NULL,
    PRIMARY KEY (idElemento, idAccion)
);

CREATE TABLE IF NOT EXISTS accionesEjecutadas (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idElemento INT NOT NULL,
    idAccion INT NOT NULL,
    fecha DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS visibilidad (
    idElemento INT NOT NULL,
    parte VARCHAR(100) NOT NULL,
    visible INT NOT NULL,
    PRIMARY KEY (idElemento, parte)
);

-- fecha as yyyymmdd, hora as hhmm.
CREATE TABLE IF NOT EXISTS agenda (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idContrato INT NOT NULL,
    fecha INT NOT NULL,
    hora INT,
    duracionEstimada VARCHAR(20),
    proyecto INT,
    asunto VARCHAR(200),
    lugar VARCHAR(200),
    descripcion TEXT,
    tipo INT,
    origen INT,
    etiquetas VARCHAR(200)
);

CREATE TABLE IF NOT EXISTS participantes (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idAgenda INT NOT NULL,
    nombre VARCHAR(100)
);

-- fecha as 'yyyy-mm-dd'.
CREATE TABLE IF NOT EXISTS respuestas (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idAgenda INT NOT NULL,
    idContrato INT NOT NULL,
    fecha DATE,
    texto TEXT
);

CREATE TABLE IF NOT EXISTS fases (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idAgenda INT NOT NULL,
    orden INT NOT NULL,
    nombre VARCHAR(100)
);

CREATE TABLE IF NOT EXISTS documentos (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idAgenda INT NOT NULL,
    nombre VARCHAR(200),
    url VARCHAR(500)
);

-- Holidays of outside contacts (known by phone) that a contract records.
CREATE TABLE IF NOT EXISTS vacacionesForaneos (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idContrato INT NOT NULL,
    telefono VARCHAR(20) NOT NULL,
    fechaInicio DATE,
    fechaFin DATE
);

CREATE TABLE IF NOT EXISTS clientes (
    id INT AUTO_INCREMENT PRIMARY KEY,
    idContrato INT NOT NULL,
    nombre VARCHAR(200),
    telefono VARCHAR(20)
);

-- The procedures that GiveObtenerTablaDatos may call by id.
CREATE TABLE IF NOT EXISTS SYS_PROCEDIMIENTOSWEBSERVICE (
    id INT AUTO_INCREMENT PRIMARY KEY,
    nombre VARCHAR(128) NOT NULL
);

DELIMITER //

CREATE OR REPLACE FUNCTION contratoDeToken(token VARCHAR(64)) RETURNS INT READS SQL DATA
RETURN (SELECT s.idContrato FROM sesiones s WHERE s.token = token)//

CREATE OR REPLACE PROCEDURE wsLogin(usuario VARCHAR(16), password VARCHAR(8), devolverComoToken INT,
    appleToken VARCHAR(255), udid VARCHAR(100), nombreDispositivo VARCHAR(100))
BEGIN
    DECLARE contrato INT;
    DECLARE nuevoToken VARCHAR(64);
    SELECT k.id INTO contrato FROM contratos k WHERE k.usuario = usuario AND k.password = password;
    IF contrato IS NULL THEN
        SELECT 'Login incorrecto' AS resultado;
    ELSEIF devolverComoToken = 1 THEN
        SET nuevoToken = LOWER(HEX(RANDOM_BYTES(32)));
        INSERT INTO sesiones (token, idContrato, tokenDispositivo, udid, nombreDispositivo)
            VALUES (nuevoToken, contrato, appleToken, udid, nombreDispositivo);
        SELECT 'OK' AS resultado, nuevoToken AS token, k.id AS idContrato, k.nombre FROM contratos k WHERE k.id = contrato;
    ELSE
        SELECT 'OK' AS resultado, k.id AS idContrato, k.nombre FROM contratos k WHERE k.id = contrato;
    END IF;
END//

CREATE OR REPLACE PROCEDURE wsLogout(token VARCHAR(64), idContrato INT)
BEGIN
    DELETE FROM sesiones WHERE sesiones.token = token OR sesiones.idContrato = idContrato;
    SELECT ROW_COUNT() AS cerradas;
END//

CREATE OR REPLACE PROCEDURE wsTokenDispositivoSesion(idContrato INT, tokenDispositivo VARCHAR(255), udid VARCHAR(100))
BEGIN
    UPDATE sesiones SET sesiones.tokenDispositivo = tokenDispositivo
        WHERE sesiones.idContrato = idContrato AND sesiones.udid = udid;
    SELECT s.udid, s.nombreDispositivo, s.tokenDispositivo FROM sesiones s
        WHERE s.idContrato = idContrato AND s.udid = udid;
END//

CREATE OR REPLACE PROCEDURE wsTokenDispositivo(token VARCHAR(64), tokenDispositivo VARCHAR(255), udid VARCHAR(100))
    CALL wsTokenDispositivoSesion(contratoDeToken(token), tokenDispositivo, udid)//

CREATE OR REPLACE PROCEDURE wsInitSesion(idContrato INT)
    SELECT k.id AS idContrato, k.usuario, k.nombre, k.telefono FROM contratos k WHERE k.id = idContrato//

CREATE OR REPLACE PROCEDURE wsInit(token VARCHAR(64))
    CALL wsInitSesion(contratoDeToken(token))//

CREATE OR REPLACE PROCEDURE wsPestanasSesion(idContrato INT)
    SELECT p.id, p.nombre, p.orden FROM pestanas p WHERE p.idContrato = idContrato ORDER BY p.orden//

CREATE OR REPLACE PROCEDURE wsPestanas(token VARCHAR(64))
    CALL wsPestanasSesion(contratoDeToken(token))//

CREATE OR REPLACE PROCEDURE wsNumeroNotificacionesSesion(idContrato INT)
    SELECT COUNT(*) AS numero FROM notificaciones n WHERE n.idContrato = idContrato AND n.leida = 0//

CREATE OR REPLACE PROCEDURE wsNumeroNotificaciones(token VARCHAR(64))
    CALL wsNumeroNotificacionesSesion(contratoDeToken(token))//

CREATE OR REPLACE PROCEDURE wsConsultarVersion(versionyBuild VARCHAR(20))
    SELECT v.version, v.version = versionyBuild AS actualizada FROM versionApp v//

CREATE OR REPLACE PROCEDURE wsListaSesion(idContrato INT, idlista INT)
    SELECT e.id, e.nombre, e.estado FROM elementos e
        WHERE e.idContrato = idContrato AND e.idLista = idlista ORDER BY e.id//

CREATE OR REPLACE PROCEDURE wsLista(token VARCHAR(64), idlista INT)
    CALL wsListaSesion(contratoDeToken(token), idlista)//

CREATE OR REPLACE PROCEDURE wsResumenSesion(idContrato INT, idDinamico INT)
    SELECT e.estado, COUNT(*) AS cuantos FROM elementos e
        WHERE e.idContrato = idContrato AND e.idLista = idDinamico GROUP BY e.estado ORDER BY e.estado//

CREATE OR REPLACE PROCEDURE wsResumen(token VARCHAR(64), idDinamico INT)
    CALL wsResumenSesion(contratoDeToken(token), idDinamico)//

CREATE OR REPLACE PROCEDURE wsDetalleSesion(idContrato INT, idElemento INT)
    SELECT e.detalle FROM elementos e WHERE e.id = idElemento AND e.idContrato = idContrato//

CREATE OR REPLACE PROCEDURE wsDetalle(token VARCHAR(64), idElemento INT)
    CALL wsDetalleSesion(contratoDeToken(token), idElemento)//

CREATE OR REPLACE PROCEDURE wsAccionSesion(idContrato INT, idElemento INT, Accion INT)
BEGIN
    INSERT INTO accionesEjecutadas (idElemento, idAccion, fecha)
        SELECT e.id, a.id, NOW() FROM elementos e JOIN acciones a ON a.id = Accion
        WHERE e.id = idElemento AND e.idContrato = idContrato;
    UPDATE elementos e JOIN acciones a ON a.id = Accion SET e.estado = a.estado
        WHERE e.id = idElemento AND e.idContrato = idContrato;
    SELECT e.id, e.estado FROM elementos e WHERE e.id = idElemento AND e.idContrato = idContrato;
END//

CREATE OR REPLACE PROCEDURE wsAccion(token VARCHAR(64), idElemento INT, Accion INT)
    CALL wsAccionSesion(contratoDeToken(token), idElemento, Accion)//

CREATE OR REPLACE PROCEDURE wsAccionEstadoSesion(idContrato INT, idElemento INT, Accion INT)
    SELECT COUNT(x.id) > 0 AS ejecutada, MAX(x.fecha) AS fecha FROM accionesEjecutadas x
        JOIN elementos e ON e.id = x.idElemento
        WHERE x.idElemento = idElemento AND x.idAccion = Accion AND e.idContrato = idContrato//

CREATE OR REPLACE PROCEDURE wsAccionEstado(token VARCHAR(64), idElemento INT, Accion INT)
    CALL wsAccionEstadoSesion(contratoDeToken(token), idElemento, Accion)//

CREATE OR REPLACE PROCEDURE wsBotonSesion(idContrato INT, idElemento INT)
    SELECT a.id AS accion, a.nombre FROM botones b
        JOIN acciones a ON a.id = b.idAccion JOIN elementos e ON e.id = b.idElemento
        WHERE b.idElemento = idElemento AND e.idContrato = idContrato ORDER BY a.id//

CREATE OR REPLACE PROCEDURE wsBoton(token VARCHAR(64), idElemento INT)
    CALL wsBotonSesion(contratoDeToken(token), idElemento)//

CREATE OR REPLACE PROCEDURE wsVisibilidadSesion(idContrato INT, idElemento INT)
    SELECT v.parte, v.visible FROM visibilidad v JOIN elementos e ON e.id = v.idElemento
        WHERE v.idElemento = idElemento AND e.idContrato = idContrato ORDER BY v.parte//

CREATE OR REPLACE PROCEDURE wsVisibilidad(token VARCHAR(64), idElemento INT)
    CALL wsVisibilidadSesion(contratoDeToken(token), idElemento)//

-- The screens: 'agenda' (the entry, then its participants); any other, an element (the element, then its buttons).
CREATE OR REPLACE PROCEDURE wsDatosSesion(idContrato INT, tipoPantalla VARCHAR(50), id INT)
BEGIN
    IF tipoPantalla = 'agenda' THEN
        SELECT a.id, a.fecha, a.hora, a.asunto, a.lugar, a.descripcion FROM agenda a
            WHERE a.id = id AND a.idContrato = idContrato;
        SELECT p.id, p.nombre FROM participantes p JOIN agenda a ON a.id = p.idAgenda
            WHERE p.idAgenda = id AND a.idContrato = idContrato ORDER BY p.id;
    ELSE
        SELECT e.id, e.nombre, e.estado FROM elementos e WHERE e.id = id AND e.idContrato = idContrato;
        CALL wsBotonSesion(idContrato, id);
    END IF;
END//

CREATE OR REPLACE PROCEDURE wsDatos(token VARCHAR(64), tipoPantalla VARCHAR(50), id INT)
    CALL wsDatosSesion(contratoDeToken(token), tipoPantalla, id)//

CREATE OR REPLACE PROCEDURE wsAgendaListaSesion(idContrato INT, fecha INT)
    SELECT a.id, a.fecha, a.hora, a.duracionEstimada, a.asunto, a.lugar, a.descripcion, a.tipo, a.origen, a.etiquetas
        FROM agenda a WHERE a.idContrato = idContrato AND a.fecha = fecha ORDER BY a.hora, a.id//

CREATE OR REPLACE PROCEDURE wsAgendaLista(token VARCHAR(64), fecha INT)
    CALL wsAgendaListaSesion(contratoDeToken(token), fecha)//

CREATE OR REPLACE PROCEDURE wsAgendaSesion(idContrato INT, Finicio INT)
    SELECT a.id, a.fecha, a.hora, a.duracionEstimada, a.asunto, a.lugar, a.descripcion, a.tipo, a.origen, a.etiquetas
        FROM agenda a WHERE a.idContrato = idContrato AND a.fecha >= Finicio ORDER BY a.fecha, a.hora, a.id//

CREATE OR REPLACE PROCEDURE wsAgenda(token VARCHAR(64), Finicio INT)
    CALL wsAgendaSesion(contratoDeToken(token), Finicio)//

CREATE OR REPLACE PROCEDURE wsCrearAgendaSesion(fecha INT, hora INT, duracionestimada VARCHAR(20), proyecto INT,
    idContrato INT, asunto VARCHAR(200), lugar VARCHAR(200), descripcion TEXT, tipo INT, origen INT)
BEGIN
    INSERT INTO agenda (idContrato, fecha, hora, duracionEstimada, proyecto, asunto, lugar, descripcion, tipo, origen)
        SELECT k.id, fecha, hora, duracionestimada, proyecto, asunto, lugar, descripcion, tipo, origen
        FROM contratos k WHERE k.id = idContrato;
    SELECT a.id, a.fecha, a.hora, a.duracionEstimada, a.proyecto, a.asunto, a.lugar, a.descripcion, a.tipo, a.origen
        FROM agenda a WHERE a.id = LAST_INSERT_ID() AND a.idContrato = idContrato;
END//

CREATE OR REPLACE PROCEDURE wsCrearAgenda(fecha INT, hora INT, duracionestimada VARCHAR(20), proyecto INT,
    token VARCHAR(64), asunto VARCHAR(200), lugar VARCHAR(200), descripcion TEXT, tipo INT, origen INT)
    CALL wsCrearAgendaSesion(fecha, hora, duracionestimada, proyecto, contratoDeToken(token), asunto, lugar, descripcion, tipo, origen)//

CREATE OR REPLACE PROCEDURE wsActualizarPrioridadTipoSesion(idContrato INT, agenda INT, etiquetas VARCHAR(200))
BEGIN
    UPDATE agenda a SET a.etiquetas = etiquetas WHERE a.id = agenda AND a.idContrato = idContrato;
    SELECT a.id, a.asunto, a.etiquetas FROM agenda a WHERE a.id = agenda AND a.idContrato = idContrato;
END//

CREATE OR REPLACE PROCEDURE wsActualizarPrioridadTipo(token VARCHAR(64), agenda INT, etiquetas VARCHAR(200))
    CALL wsActualizarPrioridadTipoSesion(contratoDeToken(token), agenda, etiquetas)//

CREATE OR REPLACE PROCEDURE wsrespuestasAgendaSesion(agenda INT, idContrato INT)
    SELECT r.id, r.fecha, r.texto, k.nombre AS autor FROM respuestas r
        JOIN agenda a ON a.id = r.idAgenda JOIN contratos k ON k.id = r.idContrato
        WHERE r.idAgenda = agenda AND a.idContrato = idContrato ORDER BY r.fecha, r.id//

CREATE OR REPLACE PROCEDURE wsrespuestasAgenda(agenda INT, token VARCHAR(64))
    CALL wsrespuestasAgendaSesion(agenda, contratoDeToken(token))//

CREATE OR REPLACE PROCEDURE wsRespuestaSesion(Agenda INT, fecha VARCHAR(10), texto TEXT, idContrato INT)
BEGIN
    INSERT INTO respuestas (idAgenda, idContrato, fecha, texto)
        SELECT a.id, a.idContrato, fecha, texto FROM agenda a WHERE a.id = Agenda AND a.idContrato = idContrato;
    SELECT r.id, r.idAgenda, r.fecha, r.texto FROM respuestas r WHERE r.id = LAST_INSERT_ID() AND r.idContrato = idContrato;
END//

CREATE OR REPLACE PROCEDURE wsRespuesta(Agenda INT, fecha VARCHAR(10), texto TEXT, token VARCHAR(64))
    CALL wsRespuestaSesion(Agenda, fecha, texto, contratoDeToken(token))//

CREATE OR REPLACE PROCEDURE wsFasesSesion(agenda INT)
    SELECT f.id, f.nombre, f.orden FROM fases f WHERE f.idAgenda = agenda ORDER BY f.orden//

CREATE OR REPLACE PROCEDURE wsFases(agenda INT, token VARCHAR(64))
    SELECT f.id, f.nombre, f.orden FROM fases f JOIN agenda a ON a.id = f.idAgenda
        WHERE f.idAgenda = agenda AND a.idContrato = contratoDeToken(token) ORDER BY f.orden//

CREATE OR REPLACE PROCEDURE wsParticipantesSesion(agenda INT)
    SELECT p.id, p.nombre FROM participantes p WHERE p.idAgenda = agenda ORDER BY p.id//

CREATE OR REPLACE PROCEDURE wsParticipantes(token VARCHAR(64), agenda INT)
    SELECT p.id, p.nombre FROM participantes p JOIN agenda a ON a.id = p.idAgenda
        WHERE p.idAgenda = agenda AND a.idContrato = contratoDeToken(token) ORDER BY p.id//

CREATE OR REPLACE PROCEDURE wsDocumentacionAgenda(Agenda INT)
    SELECT d.id, d.nombre, d.url FROM documentos d WHERE d.idAgenda = Agenda ORDER BY d.id//

-- contactosJSON: [{"nombre":"Ana","telefono":"600111222"}, ...]
CREATE OR REPLACE PROCEDURE wsContactosPlanSesion(idContrato INT, contactosJSON TEXT)
    SELECT j.nombre, j.telefono, k.id AS idContrato
        FROM JSON_TABLE(contactosJSON, '$[*]' COLUMNS (nombre VARCHAR(100) PATH '$.nombre', telefono VARCHAR(20) PATH '$.telefono')) j
        JOIN contratos k ON k.telefono = j.telefono JOIN contratos yo ON yo.id = idContrato//

CREATE OR REPLACE PROCEDURE wsContactosPlan(token VARCHAR(64), contactosJSON TEXT)
    CALL wsContactosPlanSesion(contratoDeToken(token), contactosJSON)//

CREATE OR REPLACE PROCEDURE wsVacacionesForaneosSesion(telefono VARCHAR(20), fechaInicio VARCHAR(10), fechaFin VARCHAR(10), idContrato INT)
BEGIN
    INSERT INTO vacacionesForaneos (idContrato, telefono, fechaInicio, fechaFin)
        SELECT k.id, telefono, fechaInicio, fechaFin FROM contratos k WHERE k.id = idContrato;
    SELECT v.id, v.telefono, v.fechaInicio, v.fechaFin FROM vacacionesForaneos v
        WHERE v.id = LAST_INSERT_ID() AND v.idContrato = idContrato;
END//

CREATE OR REPLACE PROCEDURE wsVacacionesForaneos(telefono VARCHAR(20), fechaInicio VARCHAR(10), fechaFin VARCHAR(10), token VARCHAR(64))
    CALL wsVacacionesForaneosSesion(telefono, fechaInicio, fechaFin, contratoDeToken(token))//

CREATE OR REPLACE PROCEDURE wsEliminarVacacionesForaneosSesion(telefono VARCHAR(20), idContrato INT)
BEGIN
    DELETE FROM vacacionesForaneos
        WHERE vacacionesForaneos.telefono = telefono AND vacacionesForaneos.idContrato = idContrato;
    SELECT ROW_COUNT() AS eliminadas;
END//

CREATE OR REPLACE PROCEDURE wsEliminarVacacionesForaneos(telefono VARCHAR(20), token VARCHAR(64))
    CALL wsEliminarVacacionesForaneosSesion(telefono, contratoDeToken(token))//

CREATE OR REPLACE PROCEDURE wsConsultarVacacionesForaneosSesion(telefono VARCHAR(20), idContrato INT)
    SELECT v.id, v.telefono, v.fechaInicio, v.fechaFin FROM vacacionesForaneos v
        WHERE v.telefono = telefono AND v.idContrato = idContrato ORDER BY v.fechaInicio, v.id//

CREATE OR REPLACE PROCEDURE wsConsultarVacacionesForaneos(telefono VARCHAR(20), token VARCHAR(64))
    CALL wsConsultarVacacionesForaneosSesion(telefono, contratoDeToken(token))//

CREATE OR REPLACE PROCEDURE wsBuscadorClientes(idContrato INT)
    SELECT c.id, c.nombre, c.telefono FROM clientes c WHERE c.idContrato = idContrato ORDER BY c.nombre, c.id//

DELIMITER ;
