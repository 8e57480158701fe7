-- Veröffentlichung der Fachbereiche für den Web-Client (ArcGISFunc.FB2AGS): Dienste, Themen, ihre Layer
-- und das Menü (JSON) je Fachbereich. Die Zeilen schreibt FB2AGS; thema.idx und lfn_fachbereich vergibt die DB.
CREATE TABLE agservices (
    name text PRIMARY KEY,
    type text,              -- wms, ags_tiled, ags_dynamic
    link text,
    opacity double precision,
    defquery text
);

CREATE TABLE thema (
    idx serial PRIMARY KEY,
    thema text,             -- Dienstname (ServiceName)
    service text,
    name text,              -- "0", die WMS-Layer oder "0,1,..."
    title text,
    metadata text
);

CREATE TABLE layers (
    thema text,
    idx integer,
    title text,
    fieldinfos text,        -- [{"name":...,"alias":...}]
    maptips text            -- ${FELD}-Vorlage
);

CREATE TABLE fachbereich (
    lfn_fachbereich serial PRIMARY KEY,
    name text,
    json json
);
