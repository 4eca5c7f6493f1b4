-- The database shipped with Evbetro (StreamingAssets/dati.db, built from this file with sqlite3).
-- Columns of the backed-up tables are in the order of GUIManager.DBToJson's SELECTs: a restore inserts by position.

CREATE TABLE ConfigEvbetroUCI (ID INTEGER PRIMARY KEY, ID_Lingua INTEGER, UM INTEGER);
CREATE TABLE Lingue (ID INTEGER PRIMARY KEY, lingua TEXT);
CREATE TABLE Subacquei (ID INTEGER PRIMARY KEY, nome TEXT, cognome TEXT, Dan_ID TEXT, Dan_Password TEXT);
CREATE TABLE Device (ID INTEGER PRIMARY KEY, model_type INTEGER, fw_version TEXT, serial_number TEXT, name TEXT,
    ultima_sincronizzazione TEXT, NomeSub TEXT, Dan_ID TEXT, Dan_Password TEXT);
CREATE TABLE nazioni (ID INTEGER PRIMARY KEY, Nazione TEXT, Continente TEXT);
CREATE TABLE Localita (ID INTEGER PRIMARY KEY, ID_Nazione INTEGER, nome_localita TEXT);
CREATE TABLE Siti (ID INTEGER PRIMARY KEY, ID_Localita INTEGER, nome_sito TEXT, latitudine TEXT, longitudine TEXT);

CREATE TABLE FreeDive (ID INTEGER PRIMARY KEY, ProgressiveNumber INTEGER, DiveType INTEGER, DiveStart TEXT,
    DiveLenghtTicks INTEGER, Weather INTEGER, AirTemperature DOUBLE, Current INTEGER, Visibility INTEGER, Note TEXT,
    ID_Subacqueo INTEGER, ID_Sito INTEGER, ID_Device TEXT, NomeSub TEXT, TotalElapsedSeconds INTEGER);
CREATE TABLE GaugeDive (ID INTEGER PRIMARY KEY, ProgressiveNumber INTEGER, DiveType INTEGER, DiveStart TEXT,
    DiveLenghtTicks INTEGER, Weather INTEGER, AirTemperature DOUBLE, Current INTEGER, Visibility INTEGER, Note TEXT,
    ID_Subacqueo INTEGER, ID_Sito INTEGER, ID_Device TEXT, NomeSub TEXT, TotalElapsedSeconds INTEGER);
CREATE TABLE ScubaDive (ID INTEGER PRIMARY KEY, ProgressiveNumber INTEGER, DiveType INTEGER, DiveStart TEXT,
    DiveLenghtTicks INTEGER, Weather INTEGER, AirTemperature DOUBLE, Current INTEGER, Visibility INTEGER,
    CNSStart INTEGER, Rgbm_Enne INTEGER, LvlAltitudine INTEGER, LvlSafetyFactor INTEGER, DeepStopEnabled INTEGER,
    MixPercOssigenoSerialize TEXT, MixPPO2MaxSerialize TEXT, SurfaceTimeTicks INTEGER, PMaxPrecedente INTEGER,
    PTissueStartSerialize TEXT, Note TEXT, ID_Subacqueo INTEGER, ID_Sito INTEGER, ID_Device TEXT, NomeSub TEXT,
    TotalElapsedSeconds INTEGER, StopMode INTEGER, DecoStopViolation INTEGER, DecoStopTempViolation INTEGER,
    StartSpeedFactorAlarmStatus INTEGER);

CREATE TABLE FreeProfilePoint (ID INTEGER PRIMARY KEY, ID_FreeDive INTEGER, Sequence INTEGER, Depth DOUBLE,
    Temperature DOUBLE, TimeTicks INTEGER, ElapsedSeconds INTEGER);
CREATE TABLE GaugeProfilePoint (ID INTEGER PRIMARY KEY, ID_GaugeDive INTEGER, Sequence INTEGER, Depth DOUBLE,
    Temperature DOUBLE, TimeTicks INTEGER, ElapsedSeconds INTEGER);
CREATE TABLE ScubaProfilePoint (ID INTEGER PRIMARY KEY, ID_ScubaDive INTEGER, Sequence INTEGER, Depth DOUBLE,
    Temperature DOUBLE, TimeTicks INTEGER, GasInUse INTEGER, ElapsedSeconds INTEGER);
CREATE INDEX IX_FreeProfilePoint_Dive ON FreeProfilePoint (ID_FreeDive);
CREATE INDEX IX_GaugeProfilePoint_Dive ON GaugeProfilePoint (ID_GaugeDive);
CREATE INDEX IX_ScubaProfilePoint_Dive ON ScubaProfilePoint (ID_ScubaDive);

-- The stored Weather/Visibility/Current value is both the dropdown index and the ID, so IDs start at 0.
-- One text column per language, named by the first word of the localization's language name.
CREATE TABLE WeatherCondition (ID INTEGER PRIMARY KEY, Italian TEXT, English TEXT, French TEXT, German TEXT, Spanish TEXT);
CREATE TABLE VisibilityCondition (ID INTEGER PRIMARY KEY, Italian TEXT, English TEXT, French TEXT, German TEXT, Spanish TEXT);
CREATE TABLE CurrentCondition (ID INTEGER PRIMARY KEY, Italian TEXT, English TEXT, French TEXT, German TEXT, Spanish TEXT);

INSERT INTO ConfigEvbetroUCI VALUES (1, 2, 0);

INSERT INTO Lingue VALUES (1, 'Italiano'), (2, 'English'), (3, 'Français'), (4, 'Deutsch'), (5, 'Español');

-- Defaults with ID 0, kept by a restore. The site tables skip their first row, so the default site sorts first.
INSERT INTO Subacquei VALUES (0, 'Subacqueo', '', '', '');
INSERT INTO Localita VALUES (0, 0, '---');
INSERT INTO Siti VALUES (0, 0, '---', '', '');

INSERT INTO nazioni VALUES
    (1, 'Italia', 'Europa'), (2, 'Francia', 'Europa'), (3, 'Spagna', 'Europa'), (4, 'Germania', 'Europa'),
    (5, 'Croazia', 'Europa'), (6, 'Grecia', 'Europa'), (7, 'Malta', 'Europa'), (8, 'Egitto', 'Africa'),
    (9, 'Maldive', 'Asia'), (10, 'Indonesia', 'Asia'), (11, 'Stati Uniti', 'America'), (12, 'Australia', 'Oceania');

INSERT INTO WeatherCondition VALUES
    (0, 'Non specificato', 'Not specified', 'Non précisé', 'Nicht angegeben', 'No especificado'),
    (1, 'Sereno', 'Clear', 'Dégagé', 'Klar', 'Despejado'),
    (2, 'Poco nuvoloso', 'Partly cloudy', 'Peu nuageux', 'Leicht bewölkt', 'Poco nuboso'),
    (3, 'Nuvoloso', 'Cloudy', 'Nuageux', 'Bewölkt', 'Nublado'),
    (4, 'Pioggia', 'Rain', 'Pluie', 'Regen', 'Lluvia'),
    (5, 'Vento forte', 'Windy', 'Venteux', 'Windig', 'Ventoso');
INSERT INTO VisibilityCondition VALUES
    (0, 'Non specificata', 'Not specified', 'Non précisée', 'Nicht angegeben', 'No especificada'),
    (1, 'Scarsa', 'Poor', 'Faible', 'Schlecht', 'Escasa'),
    (2, 'Discreta', 'Fair', 'Moyenne', 'Mäßig', 'Regular'),
    (3, 'Buona', 'Good', 'Bonne', 'Gut', 'Buena'),
    (4, 'Ottima', 'Excellent', 'Excellente', 'Ausgezeichnet', 'Excelente');
INSERT INTO CurrentCondition VALUES
    (0, 'Non specificata', 'Not specified', 'Non précisé', 'Nicht angegeben', 'No especificada'),
    (1, 'Assente', 'None', 'Nulle', 'Keine', 'Sin corriente'),
    (2, 'Debole', 'Weak', 'Faible', 'Schwach', 'Débil'),
    (3, 'Moderata', 'Moderate', 'Modérée', 'Mäßig', 'Moderada'),
    (4, 'Forte', 'Strong', 'Forte', 'Stark', 'Fuerte');
