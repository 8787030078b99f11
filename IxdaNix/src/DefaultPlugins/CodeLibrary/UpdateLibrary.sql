-- Brings a CodeLibrary database to the current version (EBF4944C-4815-4a26-BE50-843E4C2175EC), keeping the data
-- it holds. Run by CodeLibraryPlugin.PerformUpdate through SqlObjects.SqlHelper, whose SQL Server stand-in
-- (stubs/SqlServer) keeps a database in SQLite: a stored procedure is a row of SysObjects (type 'P') holding
-- its SQLite text, with @-parameters, whose last SELECT gives its rows. Guids are kept as lower-case text.
-- CodeLibraryInstaller/src/CodeLibrary.sql builds the installer's CodeLibrary.db with this script.

-- Tables that are missing are made; tables that exist are left as they are.
CREATE TABLE IF NOT EXISTS Category (
	CategoryID uniqueidentifier COLLATE NOCASE NOT NULL PRIMARY KEY,
	Parent uniqueidentifier COLLATE NOCASE NULL,
	Name varchar(255) NOT NULL,
	Notes image NULL);
CREATE TABLE IF NOT EXISTS Item (
	ItemID uniqueidentifier COLLATE NOCASE NOT NULL PRIMARY KEY,
	CategoryID uniqueidentifier COLLATE NOCASE NOT NULL,
	Name varchar(255) NOT NULL,
	Notes image NULL);
CREATE TABLE IF NOT EXISTS ItemCode (
	ItemID uniqueidentifier COLLATE NOCASE NOT NULL,
	LanguageID uniqueidentifier COLLATE NOCASE NOT NULL,
	Keyword varchar(50) COLLATE NOCASE NULL,
	Code image NULL,
	PRIMARY KEY (ItemID, LanguageID));
CREATE TABLE IF NOT EXISTS Language (
	LanguageID uniqueidentifier COLLATE NOCASE NOT NULL PRIMARY KEY,
	Name varchar(50) NOT NULL,
	INIFile varchar(255) NOT NULL,
	Extension varchar(10) NOT NULL);
CREATE TABLE IF NOT EXISTS Version (
	VersionID uniqueidentifier COLLATE NOCASE NOT NULL);
CREATE INDEX IF NOT EXISTS IX_Category_Parent ON Category (Parent);
CREATE INDEX IF NOT EXISTS IX_Item_CategoryID ON Item (CategoryID);
CREATE INDEX IF NOT EXISTS IX_ItemCode_Keyword ON ItemCode (Keyword);

-- A library without languages gets C#.
INSERT INTO Language (LanguageID, Name, INIFile, Extension)
	SELECT '95783c5a-07b1-4175-b789-7c09d4573889', 'C#', 'CSharp.ini', '.cs'
	WHERE NOT EXISTS (SELECT * FROM Language);

-- The procedures are replaced by the current ones.
DELETE FROM SysObjects WHERE type = 'P' AND name IN ('GetLanguages', 'InsertLanguage',
	'GetCategories', 'AddCategory', 'UpdateCategory', 'DeleteCategory',
	'GetItems', 'AddItem', 'UpdateItem', 'DeleteItem',
	'GetItemCode', 'AddItemCode', 'UpdateItemCode', 'GetItemCodeKeyword');

-- Languages in the order of the code editor tabs; GetItemCode gives its rows in the same order.
INSERT INTO SysObjects (name, type, body) VALUES ('GetLanguages', 'P',
'SELECT LanguageID, Name, INIFile, Extension FROM Language ORDER BY Name, LanguageID');
INSERT INTO SysObjects (name, type, body) VALUES ('InsertLanguage', 'P',
'INSERT INTO Language (LanguageID, Name, INIFile, Extension) VALUES (@LanguageID, @Name, @INIFile, @Extension)');

-- @Parent NULL gives the top level.
INSERT INTO SysObjects (name, type, body) VALUES ('GetCategories', 'P',
'SELECT CategoryID, Parent, Name, Notes FROM Category
WHERE Parent = @Parent OR (Parent IS NULL AND @Parent IS NULL) ORDER BY Name');
INSERT INTO SysObjects (name, type, body) VALUES ('AddCategory', 'P',
'INSERT INTO Category (CategoryID, Parent, Name, Notes) VALUES (@CategoryID, @Parent, @Name, @Notes)');
INSERT INTO SysObjects (name, type, body) VALUES ('UpdateCategory', 'P',
'UPDATE Category SET Name = @Name, Notes = @Notes WHERE CategoryID = @CategoryID');
INSERT INTO SysObjects (name, type, body) VALUES ('DeleteCategory', 'P',
'DELETE FROM Category WHERE CategoryID = @CategoryID');

INSERT INTO SysObjects (name, type, body) VALUES ('GetItems', 'P',
'SELECT ItemID, CategoryID, Name, Notes FROM Item WHERE CategoryID = @Category ORDER BY Name');
INSERT INTO SysObjects (name, type, body) VALUES ('AddItem', 'P',
'INSERT INTO Item (ItemID, CategoryID, Name, Notes) VALUES (@ItemID, @Parent, @Name, @Notes)');
INSERT INTO SysObjects (name, type, body) VALUES ('UpdateItem', 'P',
'UPDATE Item SET Name = @Name, Notes = @Notes WHERE ItemID = @ItemID');
INSERT INTO SysObjects (name, type, body) VALUES ('DeleteItem', 'P',
'DELETE FROM ItemCode WHERE ItemID = @ItemID;
DELETE FROM Item WHERE ItemID = @ItemID');

-- One row per language, in GetLanguages' order, whether the item has code in it or not.
INSERT INTO SysObjects (name, type, body) VALUES ('GetItemCode', 'P',
'SELECT Item.ItemID AS ItemID, Language.LanguageID AS LanguageID, COALESCE(ItemCode.Keyword, '''') AS Keyword, ItemCode.Code AS Code
FROM Item CROSS JOIN Language
LEFT JOIN ItemCode ON ItemCode.ItemID = Item.ItemID AND ItemCode.LanguageID = Language.LanguageID
WHERE Item.ItemID = @Item ORDER BY Language.Name, Language.LanguageID');
INSERT INTO SysObjects (name, type, body) VALUES ('AddItemCode', 'P',
'INSERT INTO ItemCode (ItemID, LanguageID, Keyword, Code) VALUES (@ItemID, @LanguageID, @Keyword, @Code)');
-- Adds the row when the item has no code in the language yet.
INSERT INTO SysObjects (name, type, body) VALUES ('UpdateItemCode', 'P',
'INSERT OR IGNORE INTO ItemCode (ItemID, LanguageID, Keyword, Code) VALUES (@ItemID, @LanguageID, @Keyword, @Code);
UPDATE ItemCode SET Keyword = @Keyword, Code = @Code WHERE ItemID = @ItemID AND LanguageID = @LanguageID');
-- An empty keyword names no code; a keyword in more than one language gives the first in GetLanguages' order.
INSERT INTO SysObjects (name, type, body) VALUES ('GetItemCodeKeyword', 'P',
'SELECT ItemCode.ItemID AS ItemID, ItemCode.LanguageID AS LanguageID, ItemCode.Keyword AS Keyword, ItemCode.Code AS Code
FROM ItemCode LEFT JOIN Language ON Language.LanguageID = ItemCode.LanguageID
WHERE ItemCode.Keyword = @Keyword AND ItemCode.Keyword <> '''' ORDER BY Language.Name, ItemCode.LanguageID');

DELETE FROM Version;
INSERT INTO Version (VersionID) VALUES ('ebf4944c-4815-4a26-be50-843e4c2175ec');
