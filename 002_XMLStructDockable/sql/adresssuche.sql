-- Adresssuche (dwAdresssuche): Orte, ihre Straßen und deren Hausnummern.
-- Ausdehnungen und Koordinaten in den Kartenkoordinaten des Dokuments.
CREATE TABLE orte (
    id bigint PRIMARY KEY,
    name varchar(255) NOT NULL,
    minx double precision NOT NULL,
    miny double precision NOT NULL,
    maxx double precision NOT NULL,
    maxy double precision NOT NULL
);

CREATE TABLE strassen (
    id varchar(50) PRIMARY KEY,
    ort_id bigint NOT NULL REFERENCES orte (id),
    name varchar(255) NOT NULL,
    minx double precision NOT NULL,
    miny double precision NOT NULL,
    maxx double precision NOT NULL,
    maxy double precision NOT NULL
);

CREATE TABLE hausnummern (
    adr_id varchar(50) PRIMARY KEY,
    strasse_id varchar(50) NOT NULL REFERENCES strassen (id),
    hausnr varchar(20) NOT NULL,
    x double precision NOT NULL,
    y double precision NOT NULL
);
