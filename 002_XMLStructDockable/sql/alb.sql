-- Flurstückssuche (dwALBSuchenNAS): Auswahllisten, Flurstücke und ihre Eigentümer (ALKIS).
-- flurstueck.flstid ist der Wert des Feldes FLSTID der Flurstücksebene (FLSTLayer) in der Karte.
CREATE TABLE gemarkung (
    schluessel integer PRIMARY KEY,
    name varchar(255) NOT NULL
);

CREATE TABLE gemeinde (
    nummer integer PRIMARY KEY,
    name varchar(255) NOT NULL
);

CREATE TABLE strasse (
    nr varchar(20) PRIMARY KEY,
    name varchar(255) NOT NULL
);

CREATE TABLE eigentuemerart (
    art varchar(10) PRIMARY KEY,
    bezeichnung varchar(255) NOT NULL
);

CREATE TABLE flurstueck (
    flstid varchar(30) PRIMARY KEY,
    gemarkung integer NOT NULL REFERENCES gemarkung (schluessel),
    gemeinde integer NOT NULL REFERENCES gemeinde (nummer),
    flur integer NOT NULL,
    zaehler integer NOT NULL,
    nenner integer,
    strasse varchar(20) REFERENCES strasse (nr),
    hausnr varchar(20),
    flaeche double precision,
    nutzung varchar(255)
);

CREATE TABLE eigentuemer (
    flstid varchar(30) NOT NULL REFERENCES flurstueck (flstid),
    art varchar(10) REFERENCES eigentuemerart (art),
    name varchar(255) NOT NULL,
    anschrift varchar(255),
    anteil varchar(20)
);
