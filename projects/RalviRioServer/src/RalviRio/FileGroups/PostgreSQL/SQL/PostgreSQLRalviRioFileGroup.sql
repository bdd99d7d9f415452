/* The database of a PostgreSQL file group (version PG16): global properties, folders, messages, their MIME entities,
   the search indexes and the message content kept in the database (large objects) when the store has no content path.
   Names are unquoted (folded to lower case) as PostgresFileGroup's statements name them; the sequences are the ones
   PostgresDatabase.CreateID names (TABLE_COLUMN_GEN). */

CREATE TABLE GlobalProperty (
  GlobalPropertyID VARCHAR(64) NOT NULL PRIMARY KEY,
  Value TEXT
);

CREATE TABLE Folder (
  FolderID BIGINT NOT NULL PRIMARY KEY,
  Name VARCHAR(1024) NOT NULL
);
CREATE SEQUENCE FOLDER_FOLDERID_GEN;

CREATE TABLE FolderCmb (
  FolderCmbID BIGINT NOT NULL PRIMARY KEY,
  FromFolderID BIGINT NOT NULL,
  ToFolderID BIGINT NOT NULL,
  FolderCount INTEGER NOT NULL,
  Folders BYTEA
);
CREATE SEQUENCE FOLDERCMB_FOLDERCMBID_GEN;

CREATE TABLE Mail (
  MailID BIGINT NOT NULL PRIMARY KEY,
  FolderID BIGINT NOT NULL,
  MessageID VARCHAR(200),
  HeaderHash CHAR(40),
  Date TIMESTAMP,
  Flags INTEGER DEFAULT 0 NOT NULL,
  ArcDate TIMESTAMP,
  Size BIGINT,
  RRContainer BIGINT,
  RREntry INTEGER,
  DisplaySubject VARCHAR(1024),
  DisplayFromOrTo VARCHAR(1024)
);
CREATE INDEX Mail_FolderID ON Mail (FolderID);
CREATE INDEX Mail_MessageID ON Mail (MessageID);
CREATE SEQUENCE MAIL_MAILID_GEN;

CREATE TABLE MimeEntity (
  MimeEntityID BIGINT NOT NULL PRIMARY KEY,
  MailID BIGINT NOT NULL,
  ParentMimeEntityID BIGINT,
  "position" INTEGER NOT NULL,
  HeaderString TEXT,
  HeaderContainer BIGINT,
  HeaderEntry INTEGER,
  HeaderHash VARCHAR(64),
  ContentContainer BIGINT,
  ContentEntry INTEGER,
  ContentIsDecoded SMALLINT,
  ContentHash CHAR(40)
);
CREATE INDEX MimeEntity_MailID ON MimeEntity (MailID);
CREATE INDEX MimeEntity_ContentHash ON MimeEntity (ContentHash);
CREATE SEQUENCE MIMEENTITY_MIMEENTITYID_GEN;

CREATE TABLE SearchIndex (
  SearchIndexID INTEGER NOT NULL PRIMARY KEY,
  Name VARCHAR(1024) NOT NULL,
  NeedsRebuild SMALLINT DEFAULT 0 NOT NULL,
  "version" SMALLINT NOT NULL
);
CREATE SEQUENCE SEARCHINDEX_SEARCHINDEXID_GEN;

CREATE TABLE Content (
  ContentId BIGINT NOT NULL PRIMARY KEY,
  Content INTEGER NOT NULL,
  Compressed BOOLEAN NOT NULL,
  "encrypted" BOOLEAN NOT NULL,
  OriginalLength BIGINT NOT NULL,
  ContentContainer BIGINT NOT NULL,
  ContentEntry INTEGER NOT NULL
);
CREATE SEQUENCE CONTENT_CONTENTID_GEN;

INSERT INTO GlobalProperty (GlobalPropertyID, Value) VALUES ('dbversion', 'PG16');
