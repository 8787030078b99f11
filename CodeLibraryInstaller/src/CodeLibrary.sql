-- The library database that the installer restores: its embedded backup CodeLibrary.db (resource
-- IxdaNix.CodeLibrary.db). A database of the SQL Server stand-in (stubs/SqlServer) is a SQLite file, and a
-- backup of it is a copy of that file, so CodeLibrary.db is built from this script with the sqlite3 shell:
--   cd CodeLibraryInstaller/src && rm -f CodeLibrary.db && sqlite3 CodeLibrary.db < CodeLibrary.sql
-- It holds the stand-in's table of objects, the tables, stored procedures and version of the add-in's
-- UpdateLibrary.sql (so a new library is at the current version), and the languages.
PRAGMA page_size = 1024;
CREATE TABLE SysObjects (id INTEGER PRIMARY KEY, name varchar(128) NOT NULL, type char(2) NOT NULL, body text NULL);
INSERT INTO SysObjects (name, type) VALUES ('SysObjects', 'S');
.read ../../IxdaNix/src/DefaultPlugins/CodeLibrary/UpdateLibrary.sql
INSERT OR IGNORE INTO Language (LanguageID, Name, INIFile, Extension) VALUES ('95783c5a-07b1-4175-b789-7c09d4573889', 'C#', 'CSharp.ini', '.cs');
INSERT INTO Language (LanguageID, Name, INIFile, Extension) VALUES ('154dde60-1fe8-48e0-8cd5-68a4421afd91', 'VB.NET', 'VBNet.ini', '.vb');
VACUUM;
