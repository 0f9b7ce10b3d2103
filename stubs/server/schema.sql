-- Stand-in for the app's web service: its data, created at each start.
CREATE TABLE IF NOT EXISTS appuser (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	email TEXT,
	nombre TEXT,
	fechaNac TEXT,
	password TEXT,
	telefono INTEGER,
	genero INTEGER,
	puntos INTEGER DEFAULT 0,
	verificado INTEGER DEFAULT 0,
	fecha_registro TEXT DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE IF NOT EXISTS post (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	titulo TEXT,
	mensaje TEXT,
	info TEXT,
	linkFb TEXT,
	linkWeb TEXT,
	linkImg TEXT
);
-- idTipo 4: a purchase code that a member claims; idTipo 5: a redemption that the store asks of a member.
CREATE TABLE IF NOT EXISTS accion (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	idTipo INTEGER,
	idAppUser INTEGER,
	puntos INTEGER,
	confirmada INTEGER DEFAULT 0
);
-- A fresh code D-DDDD at each read; the mail that would carry it is not rebuilt.
CREATE VIEW IF NOT EXISTS remember AS
	SELECT id, email, abs(random() % 10) || '-' || substr('000' || abs(random() % 10000), -4) AS codigo, '1' AS estado FROM appuser;
CREATE VIEW IF NOT EXISTS verification AS SELECT * FROM remember;
CREATE TRIGGER IF NOT EXISTS accion_compra AFTER UPDATE OF idAppUser ON accion
	WHEN NEW.idTipo = 4 AND OLD.idAppUser IS NULL AND NEW.idAppUser IS NOT NULL
	BEGIN UPDATE appuser SET puntos = puntos + NEW.puntos WHERE id = NEW.idAppUser; END;
CREATE TRIGGER IF NOT EXISTS accion_canje AFTER UPDATE OF confirmada ON accion
	WHEN NEW.idTipo = 5 AND NEW.confirmada = 1 AND OLD.confirmada <> 1
	BEGIN UPDATE appuser SET puntos = puntos - NEW.puntos WHERE id = NEW.idAppUser; END;
