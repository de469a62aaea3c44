-- Blank SQLite family file that GedToSqlite copies (empty.sqlite): the layout FdbToSqlite writes
-- (text and integer columns, OrderX and ReferencesX, the key first), with the tables and columns
-- that the row classes, Database and the converters use. Row 1 of tblLR, tblCP, tblTR, tblST and
-- tblSR stands for "none" or "default"; tblIR and tblMR hold their anchor rows (IDIR 0, IDMR 0).
CREATE TABLE tblHR (Item text, Setting text);
CREATE TABLE tblIR (ID integer PRIMARY KEY AUTOINCREMENT, IDIR integer, FSID text, Surname text, SoundsLike text,
  GivenName text, Prefix text, Title text, Gender integer, BirthSD integer, BirthD text, IDLRBirth integer,
  ChrisSD integer, ChrisD text, IDLRChris integer, DeathSD integer, DeathD text, IDLRDeath integer,
  BuriedSD integer, BuriedD text, IDLRBuried integer, Cremated integer, IDARBirth integer, IDARChris integer,
  IDARDeath integer, IDARBuried integer, BirthNote text, ChrisNote text, DeathNote text, BuriedNote text,
  BaptismNote text, EndowNote text, Living integer, BaptismSD integer, BaptismD text, BaptismKind integer,
  IDTRBaptism integer, LDSB integer, EndowSD integer, EndowD text, IDTREndow integer, LDSE integer,
  ConfirmationSD integer, ConfirmationD text, IDTRConfirmation integer, ConfirmationNote text,
  InitiatorySD integer, InitiatoryD text, IDTRInitiatory integer, InitiatoryNote text, IDMRPref integer,
  IDMRParents integer, IDAR integer, UserRef text, AncestralRef text, Notes text, ReferencesX text,
  Medical text, DeathCause text, PPCheck integer, Added integer, AddedTime text, Updated integer,
  UpdatedTime text, IntelliShare text, NeverMarried integer, PPExclude text, Private integer);
CREATE INDEX tblIR_IDIR_X ON tblIR(IDIR);
CREATE TABLE tblMR (ID integer PRIMARY KEY AUTOINCREMENT, IDMR integer, IDIRHusb integer, HusbOrder integer,
  HusbPrefMar integer, HusbSurname text, HusbGivenName text, HusbMarrSurname text, HusbBirthSD integer,
  IDIRWife integer, WifeOrder integer, WifePrefMar integer, WifeSurname text, WifeGivenName text,
  WifeMarrSurname text, WifeBirthSD integer, MarriedNameRule integer, IDMS integer, MarD text, MarSD integer,
  MarEndD text, MarEndSD integer, IDLRMar integer, SealSD integer, SealD text, IDTRSeal integer,
  NoChildren integer, NotMarried integer, Notes text, Added integer, AddedTime text, Updated integer,
  UpdatedTime text, IDAR integer, Private integer);
CREATE INDEX tblMR_IDMR_X ON tblMR(IDMR);
CREATE TABLE tblCR (IDCR integer PRIMARY KEY AUTOINCREMENT, IDMR integer, IDIR integer, OrderX integer,
  PrefChild integer, IDCS integer, IDCPDad integer, IDCPMom integer, CPDadPrivate integer, CPMomPrivate integer,
  ParSealSD integer, ParSealD text, IDTRParSeal integer, LDSP integer);
CREATE TABLE tblNX (IDNX integer PRIMARY KEY AUTOINCREMENT, IDNR integer, IDIR integer, Surname text,
  SoundsLike text, GivenName text, Prefix text, Title text, OrderX integer);
CREATE TABLE tblNR (IDNR integer PRIMARY KEY AUTOINCREMENT, Surname text);
CREATE TABLE tblET (IDET integer PRIMARY KEY AUTOINCREMENT, EventType text, ShowDate integer,
  ShowDescription integer, ShowPlace integer);
CREATE TABLE tblER (IDER integer PRIMARY KEY AUTOINCREMENT, IDIR integer, IDType integer, IDET integer,
  OrderX integer, EventSD integer, EventD text, IDLREvent integer, Desc text, IDAR integer, Description text);
CREATE TABLE tblLR (IDLR integer PRIMARY KEY AUTOINCREMENT, Location text, Latitude text, Longitude text);
CREATE TABLE tblAR (IDAR integer PRIMARY KEY AUTOINCREMENT, Kind integer, Style integer, AddrName text,
  AddrSort text, Address1 text, Address2 text, City text, State text, ZipCode text, Country text,
  Latitude text, Longitude text, Phone1 text, Phone2 text, Email text, HomePage text, AddrNotes text,
  Private integer);
CREATE TABLE tblSR (IDSR integer PRIMARY KEY AUTOINCREMENT, IDST integer, SrcName text, SrcTitle text,
  SrcAuthor text, SrcPubl text, SrcText text, SrcNote text, SrcCallNum text, IDAR integer, EnteredSD integer,
  EnteredD text, FilingRef text, Verified integer, Published integer, SrcMPub text, SrcRollNum text);
CREATE TABLE tblSX (IDSX integer PRIMARY KEY AUTOINCREMENT, IDSR integer, IDIME integer, Type integer,
  SrcDetail text, SrcDetText text, SrcDetNote text, SrcSurety integer, EnteredD text, EnteredSD integer,
  FilingRef text, OrderX integer, Verified integer);
CREATE TABLE tblST (IDST integer PRIMARY KEY AUTOINCREMENT, SrcType text);
CREATE TABLE tblBR (IDBR integer PRIMARY KEY AUTOINCREMENT, IDIR integer, IDType integer, PicType integer,
  PicOrder integer, PicName text, PicNameURL text, IDBPPic integer, PicCaption text, PicDate text,
  PicDesc text, PicSoundName text, PicSoundNameURL text, IDBPSound integer, PicPref integer, Image text,
  Thumbnail text, ImageId integer);
CREATE TABLE Images (ImageId integer PRIMARY KEY AUTOINCREMENT, Image blob, Thumbnail blob);
CREATE TABLE tblMS (IDMS integer PRIMARY KEY AUTOINCREMENT, MarStatus text);
CREATE TABLE tblCP (IDCP integer PRIMARY KEY AUTOINCREMENT, CPRelation text);
CREATE TABLE tblTR (IDTR integer PRIMARY KEY AUTOINCREMENT, Temple text);
CREATE TABLE tblHB (IDHB integer PRIMARY KEY AUTOINCREMENT);
CREATE TABLE tblHL (IDHL integer PRIMARY KEY AUTOINCREMENT);
CREATE TABLE tblTD (IDTD integer PRIMARY KEY AUTOINCREMENT);
INSERT INTO tblIR (ID, IDIR, IDAR) VALUES (1, 0, 1);
INSERT INTO tblMR (ID, IDMR, IDIRHusb, IDIRWife, IDTRSeal) VALUES (1, 0, 0, 0, 1);
INSERT INTO tblLR (IDLR, Location, Latitude, Longitude) VALUES (1, '', '0', '0');
INSERT INTO tblCP (IDCP, CPRelation) VALUES (1, '');
INSERT INTO tblTR (IDTR, Temple) VALUES (1, '');
INSERT INTO tblST (IDST, SrcType) VALUES (1, '');
INSERT INTO tblSR (IDSR, IDST, SrcName) VALUES (1, 1, '');
