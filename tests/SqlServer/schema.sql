-- Test schema for the SQL Server stand-in (stubs/SqlServer) tests: plain T-SQL, loaded with --load tenant=schema.sql.
CREATE TABLE tblLocations (LocID int IDENTITY(1,1) PRIMARY KEY, LocLocation nvarchar(50) NOT NULL)
CREATE TABLE tblBin (
  BinID int IDENTITY(1,1) PRIMARY KEY,
  LocID int NULL REFERENCES tblLocations (LocID),
  IsActive bit NOT NULL DEFAULT (1),
  BinName nvarchar(50) NOT NULL UNIQUE,
  IsDefault bit NULL,
  Qty decimal(18,2) NULL)
GO
INSERT INTO tblLocations (LocLocation) VALUES ('Main')
GO
-- the bin with the lowest id of a location, or 0; RETURN gives the number of active bins there
CREATE PROCEDURE sp_GetDefaultBin @ItemID int, @LocID int, @OnlyActive bit = 1
AS
BEGIN
  SET NOCOUNT ON
  DECLARE @BinID int
  SELECT TOP 1 @BinID = BinID FROM tblBin WHERE LocID = @LocID AND (IsActive = 1 OR @OnlyActive = 0) ORDER BY BinID
  SELECT ISNULL(@BinID, 0) AS BinID, @ItemID AS ItemID
  RETURN (SELECT COUNT(*) FROM tblBin WHERE LocID = @LocID AND IsActive <> 0)
END
GO
