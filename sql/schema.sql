-- The back end's database on MariaDB: the tables and the procedures that src/MyClass.cs calls
-- (see shared/procedures.md). Re-runnable: mariadb < sql/schema.sql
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

DELIMITER ;
