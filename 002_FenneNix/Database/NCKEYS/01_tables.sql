-- NCKEYS database (on-premises licence keys, read by LicenseKeyService with "USE NCKEYS; SELECT * FROM NCKeys").
-- The table ships empty: no licence key is made or seeded.

CREATE TABLE [NCKeys] (
    [LicKey] nvarchar(255) NULL,
    [ProdCode] int NULL
);
GO
