-- The library database (SQLite). Names follow the EF6 model of KindlianContext.
CREATE TABLE IF NOT EXISTS "Images" (
    "Id" uniqueidentifier NOT NULL PRIMARY KEY,
    "ImageByte" blob NULL
);

CREATE TABLE IF NOT EXISTS "EReaders" (
    "Id" uniqueidentifier NOT NULL PRIMARY KEY,
    "SerialPrefix" nvarchar NULL,
    "Name" nvarchar NULL,
    "Year" nvarchar NULL,
    "Number" int NOT NULL,
    "IsKindle" bit NOT NULL,
    "IsCanSyncCollections" bit NOT NULL,
    "IsSyncCollections" bit NOT NULL,
    "ImageId" uniqueidentifier NULL REFERENCES "Images" ("Id")
);

CREATE TABLE IF NOT EXISTS "Devices" (
    "Id" uniqueidentifier NOT NULL PRIMARY KEY,
    "Name" nvarchar NOT NULL,
    "Serial" nvarchar NULL,
    "Model" nvarchar NULL,
    "EReaderId" uniqueidentifier NOT NULL REFERENCES "EReaders" ("Id"),
    "SizeRaw" nvarchar NULL,
    "FreeSpaceRaw" nvarchar NULL,
    "Letter" nvarchar NULL,
    "FileDataTypeRow" blob NULL,
    "BookDirectory" nvarchar NULL
);
CREATE UNIQUE INDEX IF NOT EXISTS "IX_Name" ON "Devices" ("Name");

CREATE TABLE IF NOT EXISTS "Books" (
    "Id" uniqueidentifier NOT NULL PRIMARY KEY,
    "Title" nvarchar NULL,
    "Author" nvarchar NULL,
    "FilePath" nvarchar NULL,
    "CoverPath" nvarchar NULL,
    "DateAdd" datetime NOT NULL,
    "Description" nvarchar NULL,
    "Rating" int NOT NULL,
    "IsDRM" bit NOT NULL,
    "Series" nvarchar NULL,
    "SeriesNumber" int NOT NULL,
    "IsDownloaded" bit NOT NULL,
    "SizeRaw" nvarchar NULL
);

CREATE TABLE IF NOT EXISTS "Collections" (
    "Id" uniqueidentifier NOT NULL PRIMARY KEY,
    "Name" nvarchar NULL,
    "DeviceId" uniqueidentifier NULL REFERENCES "Devices" ("Id") ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS "BookCollections" (
    "Book_Id" uniqueidentifier NOT NULL REFERENCES "Books" ("Id") ON DELETE CASCADE,
    "Collection_Id" uniqueidentifier NOT NULL REFERENCES "Collections" ("Id") ON DELETE CASCADE,
    PRIMARY KEY ("Book_Id", "Collection_Id")
);

CREATE TABLE IF NOT EXISTS "DeviceBooks" (
    "DeviceId" uniqueidentifier NOT NULL REFERENCES "Devices" ("Id") ON DELETE CASCADE,
    "BookId" uniqueidentifier NOT NULL REFERENCES "Books" ("Id") ON DELETE CASCADE,
    "FilePath" nvarchar NULL,
    "KindleHashValue" nvarchar NULL,
    PRIMARY KEY ("DeviceId", "BookId")
);
