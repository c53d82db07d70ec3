-- Stand-in for the main program's Jet database: the tables and columns this program reads and
-- writes, as a SQLite script (the Jet OLE DB stand-in opens the file as SQLite). Column types
-- give the field types the code reads: TEXT string, TINYINT byte, INTEGER Int64, NUMERIC decimal,
-- REAL double, DATETIME date.
CREATE TABLE Version (DBVersion INTEGER);
INSERT INTO Version (DBVersion) VALUES (1);

CREATE TABLE Setting (ItemName TEXT, ItemValue TEXT, ItemEncrypt TINYINT, ItemUpdate DATETIME);

CREATE TABLE Vendor (VendorID TEXT, VendorName TEXT, Address1 TEXT, Address2 TEXT, City TEXT, State TEXT, Zip TEXT,
  Country TEXT, WorkPhone TEXT, FaxPhone TEXT, Email TEXT, Contact TEXT, UploadPO TINYINT, UploadReceipt TINYINT,
  DownloadConf TINYINT, NoPOFraction TINYINT, SinglePOReceive TINYINT, ProductIDSpace INTEGER, VendorUOMLen INTEGER,
  ProductLock TINYINT, DateUpdated DATETIME, VendorRowOwner TINYINT, VendorComment TEXT);

CREATE TABLE ProductClass (ClassID INTEGER, ClassName TEXT, DateUpdated DATETIME, ClassComment TEXT);

CREATE TABLE Product (ProductID TEXT, ProductName TEXT, VendorID TEXT, VendorUOM TEXT, POConvQty NUMERIC,
  Manufacturer TEXT, ProductLine TEXT, ClassID INTEGER, Category1 TEXT, Category2 TEXT, POStatusID TINYINT,
  CostOwner TINYINT, ListPriceOwner TINYINT, Cost NUMERIC, ListPrice NUMERIC, ReorderPoint NUMERIC, ReorderUnit TEXT,
  Included TINYINT, Billable TINYINT, Barcode TEXT, Barcode2 TEXT, ProductComment TEXT, SuggestBarcode TEXT,
  SuggestListPrice NUMERIC, SuggestReorderPoint NUMERIC, DateUpdated DATETIME, ProductRowOwner TINYINT);

CREATE TABLE SyncAuth (NodeID INTEGER, Description TEXT, ProductID INTEGER, Street1 TEXT, Street2 TEXT, City TEXT,
  State TEXT, Zip TEXT, Country TEXT, Contact TEXT, Phone TEXT, Fax TEXT, Email TEXT);

CREATE TABLE UseLocation (UseLocationID TEXT, UseLocationName TEXT, UseLocationComment TEXT, DateUpdated DATETIME,
  UseLocationRowOwner TINYINT);

CREATE TABLE POHeader (POHeaderID TEXT, POID TEXT, VendorID TEXT, Status TINYINT, OrderComment TEXT,
  DateUpdated DATETIME, DateUploaded DATETIME);

CREATE TABLE PODetail (PODetailID TEXT, POHeaderID TEXT, VendorID TEXT, ProductID TEXT, QtyOrdered REAL,
  QtyBackOrder REAL, DateUpdated DATETIME, DateUploaded DATETIME);

CREATE TABLE POConfirmHeader (POConfirmHeaderID TEXT, POHeaderID TEXT, POID TEXT, VendorID TEXT, ConfirmTypeID INTEGER,
  ShipmentID TEXT, RushOrderID INTEGER, ShipDescription TEXT, ShipAddress1 TEXT, ShipAddress2 TEXT, ShipCity TEXT,
  ShipState TEXT, ShipZip TEXT, ShipCountry TEXT, OrderComment TEXT, DateUpdated DATETIME);

CREATE TABLE POConfirmDetail (POConfirmHeaderID TEXT, POHeaderID TEXT, PODetailID TEXT, POID TEXT, LineNumber INTEGER,
  VendorID TEXT, VendorUOM TEXT, ProductID TEXT, QtyOrdered NUMERIC, QtyConfirmed NUMERIC, ConfirmStatusID INTEGER,
  OrderComment TEXT, DateUpdated DATETIME);

CREATE TABLE Adjustment (AdjustmentID TEXT, AdjType INTEGER, PODetailID TEXT, VendorID TEXT, ProductID TEXT,
  Qty REAL, DateUpdated DATETIME, DateUploaded DATETIME);
