CREATE TABLE AdsSuppliers (Id CHAR(36) PRIMARY KEY, Name VARCHAR(255) NOT NULL);
CREATE TABLE AdsTypes (Id CHAR(36) PRIMARY KEY, Name VARCHAR(255) NOT NULL);
CREATE TABLE AdsContents (
  Id CHAR(36) PRIMARY KEY,
  ApplicationId CHAR(36) NOT NULL,
  Name VARCHAR(255) NOT NULL,
  AdsSupplierId CHAR(36) NOT NULL,
  AdsTypeId CHAR(36) NOT NULL,
  RelatedObject TEXT NULL,
  PublishStartDate DATETIME NULL
);
CREATE TABLE AdsContentStatisticBySuppliers (
  Id CHAR(36) PRIMARY KEY,
  ApplicationId CHAR(36) NOT NULL,
  AdsSupplierId CHAR(36) NOT NULL,
  AdsSupplierName VARCHAR(255) NULL,
  PublishStartDate DATETIME NOT NULL,
  NumberOfAds INT NOT NULL
);
CREATE TABLE Nodes (
  Id CHAR(36) PRIMARY KEY,
  ApplicationId CHAR(36) NOT NULL,
  Code VARCHAR(255) NULL,
  Description TEXT NULL,
  MetadataContent TEXT NULL
);

-- One row per supplier and day of the application's ads. Columns are qualified, since the
-- parameters carry the same names.
CREATE PROCEDURE AdsStatisticBySupplier(ApplicationId CHAR(36), FromDate DATETIME, AdsSupplierId CHAR(36), ToDate DATETIME)
SELECT c.ApplicationId, c.AdsSupplierId, s.Name AS AdsSupplierName, DATE(c.PublishStartDate) AS PublishStartDate, COUNT(*) AS NumberOfAds
FROM AdsContents c LEFT JOIN AdsSuppliers s ON s.Id = c.AdsSupplierId
WHERE c.ApplicationId = ApplicationId
  AND DATE(c.PublishStartDate) >= FromDate
  AND (ToDate IS NULL OR DATE(c.PublishStartDate) <= ToDate)
  AND (AdsSupplierId IS NULL OR c.AdsSupplierId = AdsSupplierId)
GROUP BY c.ApplicationId, c.AdsSupplierId, s.Name, DATE(c.PublishStartDate)
ORDER BY PublishStartDate;

-- For each supplier the loaded row with the most ads in the range, the earliest day on a tie.
CREATE PROCEDURE AdsStatisticMaxBySupplier(ApplicationId CHAR(36), FromDate DATETIME, ToDate DATETIME)
SELECT t.ApplicationId, t.AdsSupplierId, t.AdsSupplierName, t.PublishStartDate, t.NumberOfAds
FROM (
  SELECT s.ApplicationId, s.AdsSupplierId, s.AdsSupplierName, s.PublishStartDate, s.NumberOfAds,
    ROW_NUMBER() OVER (PARTITION BY s.AdsSupplierId ORDER BY s.NumberOfAds DESC, s.PublishStartDate) AS RowNumber
  FROM AdsContentStatisticBySuppliers s
  WHERE s.ApplicationId = ApplicationId
    AND s.PublishStartDate >= FromDate
    AND (ToDate IS NULL OR s.PublishStartDate <= ToDate)
) t
WHERE t.RowNumber = 1
ORDER BY t.PublishStartDate;
