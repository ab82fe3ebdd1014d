-- The ERP database schema: a table for each entity of ErpDatabaseContainer.
CREATE TABLE IF NOT EXISTS MultiBoms (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS MultiBomComponents (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    MultiBomId INTEGER NOT NULL REFERENCES MultiBoms (Id),
    BomId INTEGER NOT NULL REFERENCES Boms (Id),
    Ratio DECIMAL NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Boms (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Deposits (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS DepositLocations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DepositId INTEGER NOT NULL REFERENCES Deposits (Id),
    Code TEXT,
    Description TEXT,
    LocationTypeId INTEGER NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Suppliers (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Machines (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS TransactionTypes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Products (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    ProductCategoryId INTEGER NOT NULL,
    Grammage DECIMAL,
    Description1 TEXT,
    Description2 TEXT,
    Description3 TEXT,
    Dimension1 DECIMAL,
    Dimension2 DECIMAL,
    Dimension3 DECIMAL,
    MainMeasureUnitId INTEGER NOT NULL,
    AlternativeMeasureUnitId INTEGER NOT NULL,
    VatId INTEGER,
    ConaiId INTEGER,
    ConaiWeight DECIMAL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ProductTransactions (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TransactionTypeId INTEGER NOT NULL REFERENCES TransactionTypes (Id),
    SupplierId INTEGER REFERENCES Suppliers (Id),
    DepositId INTEGER NOT NULL REFERENCES Deposits (Id),
    MachineId INTEGER REFERENCES Machines (Id),
    DocumentNumber TEXT,
    DocumentDate DATETIME NOT NULL,
    TransportDateTime DATETIME,
    StateId INTEGER,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ProductTransactionRows (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProductTransactionId INTEGER NOT NULL REFERENCES ProductTransactions (Id),
    ProductionOrderRowId INTEGER,
    RowNumber INTEGER NOT NULL,
    ProductId INTEGER NOT NULL REFERENCES Products (Id),
    ProductCategoryId INTEGER NOT NULL,
    Grammage DECIMAL,
    IsClosed INTEGER NOT NULL DEFAULT 0,
    Description1 TEXT,
    Description2 TEXT,
    Description3 TEXT,
    Dimension1 DECIMAL NOT NULL,
    Dimension2 DECIMAL NOT NULL,
    Dimension3 DECIMAL NOT NULL,
    MainMeasureUnitId INTEGER NOT NULL,
    AlternativeMeasureUnitId INTEGER NOT NULL,
    InvoiceMeasureUnitId INTEGER,
    MainQuantity DECIMAL NOT NULL,
    AlternativeQuantity DECIMAL NOT NULL,
    InvoiceQuantity DECIMAL NOT NULL,
    VatId INTEGER,
    ConaiId INTEGER,
    ConaiWeight DECIMAL,
    UdcNumber INTEGER NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ProductTransactionRowPallets (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProductTransactionRowId INTEGER NOT NULL REFERENCES ProductTransactionRows (Id),
    PalletId INTEGER NOT NULL REFERENCES Pallets (Id),
    Quantity DECIMAL NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Pallets (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ExternalReference TEXT,
    Sscc TEXT,
    Barcode TEXT,
    ProductId INTEGER NOT NULL REFERENCES Products (Id),
    DepositLocationId INTEGER NOT NULL,
    HasBeenDownloaded INTEGER NOT NULL DEFAULT 0,
    HasBeenPrinted INTEGER NOT NULL DEFAULT 0,
    Quantity DECIMAL NOT NULL,
    InboundProductTransactionRowId INTEGER REFERENCES ProductTransactionRows (Id),
    OutboundProductTransactionRowId INTEGER REFERENCES ProductTransactionRows (Id),
    OriginalProductionOrderRowId INTEGER,
    ProductionOrderRowId INTEGER,
    ProductionDateTime DATETIME,
    LinearMeters DECIMAL NOT NULL,
    FatherPalletId INTEGER REFERENCES Pallets (Id),
    CertificationId INTEGER,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);
