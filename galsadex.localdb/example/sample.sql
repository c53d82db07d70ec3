-- A sample database for the example: the six tables the library exports, each with a
-- dateupdated column (SQLite, read through the Jet OLE DB stand-in).
CREATE TABLE UP18POHeader (poheaderid TEXT, vendorid TEXT, dateupdated DATETIME, status INTEGER);
CREATE TABLE UP18PODetail (podetailid TEXT, poheaderid TEXT, productid TEXT, dateupdated DATETIME, qty REAL);
CREATE TABLE UP18ROHeader (roheaderid TEXT, customer TEXT, dateupdated DATETIME, total NUMERIC);
CREATE TABLE UP18RODetail (rodetailid TEXT, roheaderid TEXT, productid TEXT, dateupdated DATETIME, qty REAL);
CREATE TABLE UP18Product (productid TEXT, productname TEXT, dateupdated DATETIME, price NUMERIC);
CREATE TABLE Up18Technician (technicianid TEXT, name TEXT, dateupdated DATETIME, active INTEGER);

INSERT INTO UP18POHeader VALUES ('H1', 'V1', '2026-01-05 10:00:00', 1);
INSERT INTO UP18PODetail VALUES ('D1', 'H1', 'P1', '2026-01-05 10:00:00', 4);
INSERT INTO UP18ROHeader VALUES ('R1', 'Smith & Sons', '2026-01-06 09:30:00', 125.5);
INSERT INTO UP18RODetail VALUES ('RD1', 'R1', 'P1', '2026-01-06 09:30:00', 2);
INSERT INTO UP18Product VALUES ('P1', 'Red paint', '2026-01-02 08:00:00', 19.99), ('P2', 'Filler', '2026-01-03 08:00:00', 7.5);
INSERT INTO Up18Technician VALUES ('T1', 'Ann', '2026-01-01 07:00:00', 1);
