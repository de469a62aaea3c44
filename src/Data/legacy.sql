-- The blank Legacy family file (new6-0.fdb ... new9-0.fdb), in the form of the Jet stand-in
-- (stubs/OleDb): an SQLite database whose columns carry Access type names, which the stand-in
-- maps back to .NET types: LONG and INTEGER int, BYTE byte, DOUBLE double, TEXT and LONGTEXT
-- (Access's other name for MEMO, used here because SQLite gives it text affinity) string.
-- INTEGER PRIMARY KEY is an AutoNumber key. "Order" and "References" are the raw column names
-- that FdbToSqlite renames OrderX and ReferencesX. The files hold no rows.

CREATE TABLE tblAR (IDAR INTEGER PRIMARY KEY, Kind BYTE, Style BYTE, AddrName TEXT, AddrSort TEXT,
    Address1 TEXT, Address2 TEXT, City TEXT, State TEXT, ZipCode TEXT, Country TEXT,
    Latitude DOUBLE, Longitude DOUBLE, Phone1 TEXT, Phone2 TEXT, Email TEXT, HomePage TEXT,
    AddrNotes LONGTEXT, Private BYTE);

CREATE TABLE tblBP (IDBP INTEGER PRIMARY KEY, PicPath TEXT);

CREATE TABLE tblBR (IDBR INTEGER PRIMARY KEY, IDIR LONG, IDType BYTE, PicType BYTE, PicOrder LONG,
    PicName TEXT, PicNameURL TEXT, IDBPPic LONG, PicCaption TEXT, PicDate TEXT, PicDesc LONGTEXT,
    PicSoundName TEXT, PicSoundNameURL TEXT, IDBPSound LONG, PicPref BYTE);
CREATE INDEX tblBR_IDIR ON tblBR (IDIR);

CREATE TABLE tblCP (IDCP INTEGER PRIMARY KEY, CPRelation TEXT);

CREATE TABLE tblCR (IDCR INTEGER PRIMARY KEY, IDMR LONG, IDIR LONG, [Order] LONG, PrefChild BYTE,
    IDCS LONG, IDCPDad LONG, IDCPMom LONG, CPDadPrivate BYTE, CPMomPrivate BYTE, ParSealSD LONG,
    ParSealD TEXT, IDTRParSeal LONG, LDSP BYTE);
CREATE INDEX tblCR_IDMR ON tblCR (IDMR);
CREATE INDEX tblCR_IDIR ON tblCR (IDIR);

CREATE TABLE tblER (IDER INTEGER PRIMARY KEY, IDIR LONG, IDType LONG, IDET LONG, [Order] LONG,
    EventSD LONG, EventD TEXT, IDLREvent LONG, [Desc] LONGTEXT, IDAR LONG, Description TEXT);
CREATE INDEX tblER_IDIR ON tblER (IDIR);

CREATE TABLE tblET (IDET INTEGER PRIMARY KEY, EventType TEXT, ShowDate LONG, ShowDescription LONG,
    ShowPlace LONG);

CREATE TABLE tblHR (Item TEXT, Setting LONGTEXT);

-- tblIR and tblMR are keyed by ID; their row with IDIR (or IDMR) 0 keeps the next number to give.
CREATE TABLE tblIR (ID INTEGER PRIMARY KEY, IDIR LONG, FSID TEXT DEFAULT '',
    Surname TEXT DEFAULT '', SoundsLike TEXT DEFAULT '', GivenName TEXT DEFAULT '',
    Prefix TEXT DEFAULT '', Title TEXT DEFAULT '', Gender BYTE DEFAULT 0,
    BirthSD LONG DEFAULT 0, BirthD TEXT DEFAULT '', IDLRBirth LONG DEFAULT 0,
    ChrisSD LONG DEFAULT 0, ChrisD TEXT DEFAULT '', IDLRChris LONG DEFAULT 0,
    DeathSD LONG DEFAULT 0, DeathD TEXT DEFAULT '', IDLRDeath LONG DEFAULT 0,
    BuriedSD LONG DEFAULT 0, BuriedD TEXT DEFAULT '', IDLRBuried LONG DEFAULT 0,
    Cremated LONG DEFAULT 0, IDARBirth LONG DEFAULT 0, IDARChris LONG DEFAULT 0,
    IDARDeath LONG DEFAULT 0, IDARBuried LONG DEFAULT 0, BirthNote LONGTEXT DEFAULT '',
    ChrisNote LONGTEXT DEFAULT '', DeathNote LONGTEXT DEFAULT '', BuriedNote LONGTEXT DEFAULT '',
    BaptismNote LONGTEXT DEFAULT '', EndowNote LONGTEXT DEFAULT '', Living BYTE DEFAULT 0,
    BaptismSD LONG DEFAULT 0, BaptismD TEXT DEFAULT '', BaptismKind BYTE DEFAULT 0,
    IDTRBaptism LONG DEFAULT 0, LDSB BYTE DEFAULT 0, EndowSD LONG DEFAULT 0,
    EndowD TEXT DEFAULT '', IDTREndow LONG DEFAULT 0, LDSE BYTE DEFAULT 0,
    ConfirmationSD LONG DEFAULT 0, ConfirmationD TEXT DEFAULT '', IDTRConfirmation LONG DEFAULT 0,
    ConfirmationNote LONGTEXT DEFAULT '', InitiatorySD LONG DEFAULT 0, InitiatoryD TEXT DEFAULT '',
    IDTRInitiatory LONG DEFAULT 0, InitiatoryNote LONGTEXT DEFAULT '', IDMRPref LONG DEFAULT 0,
    IDMRParents LONG DEFAULT 0, IDAR LONG DEFAULT 0, UserRef TEXT DEFAULT '',
    AncestralRef TEXT DEFAULT '', Notes LONGTEXT DEFAULT '', [References] LONGTEXT DEFAULT '',
    Medical LONGTEXT DEFAULT '', DeathCause TEXT DEFAULT '', PPCheck BYTE DEFAULT 0,
    Added LONG DEFAULT 0, AddedTime TEXT DEFAULT '', Updated LONG DEFAULT 0,
    UpdatedTime TEXT DEFAULT '', IntelliShare TEXT DEFAULT '', NeverMarried BYTE DEFAULT 0,
    PPExclude TEXT DEFAULT '', Private BYTE DEFAULT 0);
CREATE INDEX tblIR_IDIR ON tblIR (IDIR);

CREATE TABLE tblLR (IDLR INTEGER PRIMARY KEY, Location TEXT, Latitude DOUBLE, Longitude DOUBLE);

CREATE TABLE tblMR (ID INTEGER PRIMARY KEY, IDMR LONG, IDIRHusb LONG, HusbOrder LONG,
    HusbPrefMar BYTE, HusbSurname TEXT, HusbGivenName TEXT, HusbMarrSurname TEXT, HusbBirthSD LONG,
    IDIRWife LONG, WifeOrder LONG, WifePrefMar BYTE, WifeSurname TEXT, WifeGivenName TEXT,
    WifeMarrSurname TEXT, WifeBirthSD LONG, MarriedNameRule LONG, IDMS LONG, MarD TEXT, MarSD LONG,
    MarEndD TEXT, MarEndSD LONG, IDLRMar LONG, SealSD LONG, SealD TEXT, IDTRSeal LONG,
    NoChildren LONG, NotMarried LONG, Notes LONGTEXT, Added LONG, AddedTime TEXT, Updated LONG,
    UpdatedTime TEXT, IDAR LONG, Private BYTE);
CREATE INDEX tblMR_IDMR ON tblMR (IDMR);
CREATE INDEX tblMR_IDIRHusb ON tblMR (IDIRHusb);
CREATE INDEX tblMR_IDIRWife ON tblMR (IDIRWife);

CREATE TABLE tblMS (IDMS INTEGER PRIMARY KEY, MarStatus TEXT);

CREATE TABLE tblNR (IDNR INTEGER PRIMARY KEY, Surname TEXT);

CREATE TABLE tblNX (IDNX INTEGER PRIMARY KEY, IDNR LONG, IDIR LONG, Surname TEXT, SoundsLike TEXT,
    GivenName TEXT, Prefix TEXT, Title TEXT, [Order] LONG);
CREATE INDEX tblNX_IDIR ON tblNX (IDIR);

CREATE TABLE tblSR (IDSR INTEGER PRIMARY KEY, IDST LONG, SrcName TEXT, SrcTitle LONGTEXT,
    SrcAuthor TEXT, SrcPubl LONGTEXT, SrcText LONGTEXT, SrcNote LONGTEXT, SrcCallNum TEXT, IDAR LONG,
    EnteredSD LONG, EnteredD TEXT, FilingRef TEXT, Verified BYTE, Published BYTE, SrcMPub TEXT,
    SrcRollNum TEXT);

CREATE TABLE tblST (IDST INTEGER PRIMARY KEY, SrcType TEXT);

CREATE TABLE tblSX (IDSX INTEGER PRIMARY KEY, IDSR LONG, IDIME LONG, Type BYTE, SrcDetail TEXT,
    SrcDetText LONGTEXT, SrcDetNote LONGTEXT, SrcSurety BYTE, EnteredD TEXT, EnteredSD LONG,
    FilingRef TEXT, [Order] LONG, Verified BYTE);
CREATE INDEX tblSX_IDSR ON tblSX (IDSR);
CREATE INDEX tblSX_IDIME ON tblSX (IDIME);

CREATE TABLE tblTR (IDTR INTEGER PRIMARY KEY, Temple TEXT);

-- The code names the tables below but, of their columns, only the keys IDHB, IDHL and IDTD; so
-- each holds one ID column: a primary key in the first three, a plain column in the others,
-- which FdbToSqlite copies without a key.
CREATE TABLE tblHB (IDHB INTEGER PRIMARY KEY);
CREATE TABLE tblHL (IDHL INTEGER PRIMARY KEY);
CREATE TABLE tblTD (IDTD INTEGER PRIMARY KEY);
CREATE TABLE tblDM (IDDM LONG);
CREATE TABLE tblFS (IDFS LONG);
CREATE TABLE tblFX (IDFX LONG);
CREATE TABLE tblIV (IDIV LONG);
CREATE TABLE tblXI (IDXI LONG);
CREATE TABLE tblXM (IDXM LONG);
