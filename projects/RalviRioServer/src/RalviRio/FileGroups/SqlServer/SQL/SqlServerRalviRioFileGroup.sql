/* The database of a SQL Server file group (version MS16), run as one batch: global properties, folders, messages, their
   MIME entities, the search indexes and the message content kept in the database when the store has no content path.
   The IDs are identity columns (SqlServerFileGroup reads them back with @@IDENTITY). */

CREATE TABLE GlobalProperty (
  GlobalPropertyID VARCHAR(64) NOT NULL PRIMARY KEY,
  VALUE NVARCHAR(MAX)
);

CREATE TABLE Folder (
  FolderID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Name NVARCHAR(1024) NOT NULL
);

CREATE TABLE FolderCmb (
  FolderCmbID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  FromFolderID BIGINT NOT NULL,
  ToFolderID BIGINT NOT NULL,
  FolderCount INT NOT NULL,
  Folders VARBINARY(MAX)
);

CREATE TABLE Mail (
  MailID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  FolderID BIGINT NOT NULL,
  MessageID VARCHAR(200),
  HeaderHash CHAR(40),
  "DATE" DATETIME,
  Flags INT NOT NULL DEFAULT 0,
  ArcDate DATETIME,
  "SIZE" BIGINT,
  RRContainer BIGINT,
  RREntry INT,
  DisplaySubject NVARCHAR(1024),
  DisplayFromOrTo NVARCHAR(1024)
);
CREATE INDEX Mail_FolderID ON Mail (FolderID);
CREATE INDEX Mail_MessageID ON Mail (MessageID);

CREATE TABLE MimeEntity (
  MimeEntityID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  MailID BIGINT NOT NULL,
  ParentMimeEntityID BIGINT,
  "POSITION" INT NOT NULL,
  HeaderString NVARCHAR(MAX),
  HeaderContainer BIGINT,
  HeaderEntry INT,
  HeaderHash VARCHAR(64),
  ContentContainer BIGINT,
  ContentEntry INT,
  ContentIsDecoded SMALLINT,
  ContentHash CHAR(40)
);
CREATE INDEX MimeEntity_MailID ON MimeEntity (MailID);
CREATE INDEX MimeEntity_ContentHash ON MimeEntity (ContentHash);

CREATE TABLE SearchIndex (
  SearchIndexID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Name NVARCHAR(1024) NOT NULL,
  NeedsRebuild SMALLINT NOT NULL DEFAULT 0,
  Version SMALLINT NOT NULL
);

CREATE TABLE Content (
  ContentID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Content VARBINARY(MAX),
  Compressed BIT NOT NULL,
  Encrypted BIT NOT NULL,
  OriginalLength BIGINT NOT NULL
);

INSERT INTO GlobalProperty (GlobalPropertyID, VALUE) VALUES ('dbversion', 'MS16');
