-- ELVODEX tenant (company) database: one table for each table the FenneNix services and raw SQL name,
-- with the columns their entities map ([NCColumn], [NCJoinField] foreign keys, address / person / record-info /
-- external-ref / doc-ref column groups) plus the columns the raw SQL names. Plain T-SQL for SQL Server and the
-- SQL Server stand-in (stubs/SqlServer). Load order into the tenant database: Tenant/01_tables, 02_seed,
-- 03_functions, 04_views, 05_procedures.
-- Types: int ids and foreign keys, int for enums, smallint / bit / datetime as the properties hold them,
-- decimal(18,4) for quantities, money and rates, nvarchar with the [StringLength] where given (255, or max for
-- memo-like columns, where not). Ids are IDENTITY where the service is auto-numbered; documents are keyed by
-- DocNo + TranType. Entities on AOEntity / AOSimpleSyncedEntity / AOComplexSyncedEntity also carry IsActive,
-- Name, FullName, SubLevel, Description, ListID, EditSequence and SyncQB (DEFAULT 1: synced lists are read only
-- where SyncQB <> '0'). Tables with custom fields have the slot columns NCCustom1..NCCustom5 (refCustomFields).
-- tblShipDoc and tblBill take the sales-order / purchase-order header columns under the SD / Bill prefixes
-- (their entity bases are ShipDocBase / ReceiverBase).

CREATE TABLE [Account] (
    [NCAccountID] int IDENTITY(1,1) NOT NULL,
    [FullName] nvarchar(255) NULL,
    [ListID] nvarchar(255) NULL,
    [AccountType] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [AccountNumber] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [EditSequence] nvarchar(50) NULL,
    [SubLevel] int NULL,
    [ProxyRef] int NULL,
    [PrefVendorRef] int NULL,
    [Price] decimal(18,4) NULL,
    CONSTRAINT [PK_Account] PRIMARY KEY ([NCAccountID])
);
GO

CREATE TABLE [AccountType] (
    [NCAccountTypeID] nvarchar(50) NOT NULL,
    [AccountType] nvarchar(255) NULL,
    [DisplayOrder] smallint NULL,
    [Visible] bit NULL DEFAULT 0,
    CONSTRAINT [PK_AccountType] PRIMARY KEY ([NCAccountTypeID])
);
GO

CREATE TABLE [Activity] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Subject] nvarchar(255) NULL,
    [ActivityTypeRefId] int NULL,
    [AssignedToId] int NULL,
    [DueDateTime] datetime NULL,
    [Description] nvarchar(max) NULL,
    [UserCreated] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [ContactId] int NULL,
    [RelatedToTypeId] int NULL,
    [RelatedToId] int NULL,
    [RelatedToDocTypeId] int NULL,
    [RelatedToDocId] int NULL,
    [IsClosed] bit NULL DEFAULT 0,
    [ClosedDateTime] datetime NULL,
    [StatusId] int NULL,
    [IsAlarmed] bit NULL DEFAULT 0,
    [ReminderDateTime] datetime NULL,
    [Priority] int NULL,
    [IsAllDay] bit NULL DEFAULT 0,
    [EndDateTime] datetime NULL,
    [IsRecurring] bit NULL DEFAULT 0,
    [RecurrenceSettingsJson] nvarchar(max) NULL,
    [RecurrenceMasterId] int NULL,
    [InviteeMasterId] int NULL,
    [AlertId] int NULL,
    [BaseType] int NULL,
    CONSTRAINT [PK_Activity] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [ActivityStatus] (
    [UserCreated] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [TimeModified] datetime NULL,
    [IsClosed] bit NULL DEFAULT 0,
    [Name] nvarchar(50) NULL,
    [IsSystemDefined] bit NULL DEFAULT 0,
    [Id] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_ActivityStatus] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [ActivityType] (
    [UserCreated] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [TimeModified] datetime NULL,
    [ActivityEnum] int NULL,
    [Name] nvarchar(50) NULL,
    [IsSystemDefined] bit NULL DEFAULT 0,
    [Subject] nvarchar(255) NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_ActivityType] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Alert] (
    [Name] nvarchar(50) NULL,
    [Description] nvarchar(1000) NULL,
    [RecordType] int NULL,
    [UserGroupId] int NULL,
    [UserId] int NULL,
    [UserCreated] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [RunAfter] int NULL,
    [RelatedTo] int NULL,
    [DocStatusId] int NULL,
    [ActivityTypeId] int NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_Alert] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [AppendedProp] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [RecordType] int NULL,
    [ParentProperty] nvarchar(255) NULL,
    [AppendedProperty] nvarchar(255) NULL,
    [ShowLabel] bit NULL DEFAULT 0,
    [Orientation] int NULL,
    [DisplayOrder] smallint NULL,
    CONSTRAINT [PK_AppendedProp] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Attachment] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [EntityID] int NULL,
    [TranType] int NULL,
    [Name] nvarchar(50) NULL,
    [Path] nvarchar(max) NULL,
    [IsImage] bit NULL DEFAULT 0,
    [CreatedBy] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [DateTimeModified] datetime NULL,
    [Description] nvarchar(max) NULL,
    [Size] int NULL,
    [FileGuid] nvarchar(255) NULL,
    [IsAwsHosted] bit NULL DEFAULT 0,
    CONSTRAINT [PK_Attachment] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [BacthShipFillSOLine] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [BacthShipSOLineId] int NULL,
    [LotSer] nvarchar(255) NULL,
    [BinId] int NULL,
    [Quantity] decimal(18,4) NULL,
    [SDID] int NULL,
    [SDTranType] int NULL,
    CONSTRAINT [PK_BacthShipFillSOLine] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [BatchShipNew] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [CreatedBy] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [LastModifiedBy] nvarchar(255) NULL,
    [DateModified] datetime NULL,
    [LocationId] int NULL,
    [ToPromiseDate] datetime NULL,
    [Memo] nvarchar(max) NULL,
    [ShowOrdersThatMustShipComplete] bit NULL DEFAULT 0,
    [CustomerFilterJson] nvarchar(max) NULL,
    [ItemFiltersJson] nvarchar(max) NULL,
    [ItemGroupFiltersJson] nvarchar(max) NULL,
    [VendorFiltersJson] nvarchar(max) NULL,
    [ClassFiltersJson] nvarchar(max) NULL,
    [OrderSOsBy] int NULL,
    [ShipMethodId] int NULL,
    [FinishedDateTime] datetime NULL,
    [IsRunning] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_BatchShipNew] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [BatchShipResult] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [SDID] int NULL,
    [SDTranType] int NULL,
    [BatchStatus] int NULL,
    CONSTRAINT [PK_BatchShipResult] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [BatchShipSalesOrders] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [BatchShipId] int NULL,
    [SODocNo] int NULL,
    [SOTranType] int NULL,
    [CustomerId] int NULL,
    [SOAddSeq] int NULL,
    [PromiseDate] datetime NULL,
    [FilledStatus] int NULL,
    [IsExcluded] bit NULL DEFAULT 0,
    [BatchResultId] int NULL,
    CONSTRAINT [PK_BatchShipSalesOrders] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [BatchShipSOLines] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [BatchShipSalesOrdersId] int NULL,
    [ItemId] int NULL,
    [UomId] int NULL,
    [SOLineNo] smallint NULL,
    [QuantityOpen] decimal(18,4) NULL,
    [UomConversionRate] decimal(18,4) NULL,
    [BacthShipSOLineId] int NULL,
    [BinId] int NULL,
    [LotSer] nvarchar(255) NULL,
    [Quantity] decimal(18,4) NULL,
    [SDID] int NULL,
    [SDTranType] int NULL,
    CONSTRAINT [PK_BatchShipSOLines] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Cart] (
    [CartId] int IDENTITY(1,1) NOT NULL,
    [DataTimeModified] datetime NULL,
    [CustomerId] int NULL,
    [UserId] int NULL,
    [DateTimeCreated] datetime NULL,
    [CurrencyId] int NULL,
    [PriceLevelId] int NULL,
    [DiscountId] int NULL,
    [DiscountRate] decimal(18,4) NULL,
    [Amount] decimal(18,4) NULL,
    [ItemsCount] int NULL,
    [SOID] int NULL,
    [SOTranTypeId] int NULL,
    [ExchangeRate] decimal(18,4) NULL,
    CONSTRAINT [PK_Cart] PRIMARY KEY ([CartId])
);
GO

CREATE TABLE [CartItem] (
    [CartItemId] int IDENTITY(1,1) NOT NULL,
    [CartId] int NULL,
    [ItemId] int NULL,
    [Quantity] decimal(18,4) NULL,
    [Price] decimal(18,4) NULL,
    [UomId] int NULL,
    [Description] nvarchar(max) NULL,
    [DateTimeCreated] datetime NULL,
    [DataTimeModified] datetime NULL,
    [ConversionRate] decimal(18,4) NULL,
    CONSTRAINT [PK_CartItem] PRIMARY KEY ([CartItemId])
);
GO

CREATE TABLE [CartItemKit] (
    [CartitemKitId] int IDENTITY(1,1) NOT NULL,
    [CartItemId] int NULL,
    [ItemId] int NULL,
    [KitCompId] int NULL,
    [Quantity] decimal(18,4) NULL,
    [Price] decimal(18,4) NULL,
    [KitSelectionId] int NULL,
    CONSTRAINT [PK_CartItemKit] PRIMARY KEY ([CartitemKitId])
);
GO

CREATE TABLE [Category] (
    [CategoryId] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [UserCreated] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [UserModified] nvarchar(255) NULL,
    [DateTimeModified] datetime NULL,
    [ParentId] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [CategoryCustId] int NULL,
    [CategoryItemId] int NULL,
    [CustId] int NULL,
    [ItemId] int NULL,
    CONSTRAINT [PK_Category] PRIMARY KEY ([CategoryId])
);
GO

CREATE TABLE [CategoryItem] (
    [CategoryId] int NULL,
    [ItemId] int NULL
);
GO

CREATE TABLE [Class] (
    [NCClassID] int IDENTITY(1,1) NOT NULL,
    [FullName] nvarchar(255) NULL,
    [ListID] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [IsActive] bit NULL DEFAULT 1,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [Parent] nvarchar(255) NULL,
    [ParentID] int NULL,
    [SubLevel] int NULL,
    [Description] nvarchar(max) NULL,
    [ProxyRef] int NULL,
    [PrefVendorRef] int NULL,
    [Price] decimal(18,4) NULL,
    CONSTRAINT [PK_Class] PRIMARY KEY ([NCClassID])
);
GO

CREATE TABLE [Company] (
    [NCCompanyID] int IDENTITY(1,1) NOT NULL,
    [CompanyName] nvarchar(59) NULL,
    [SmtpPort] int NULL,
    [SmtpHost] nvarchar(255) NULL,
    [SmtpUserName] nvarchar(255) NULL,
    [SmtpPassword] nvarchar(255) NULL,
    [SmtpUseSSL] bit NULL DEFAULT 0,
    [DefaultFromEmail] nvarchar(255) NULL,
    [Addr1] nvarchar(41) NULL,
    [Addr2] nvarchar(41) NULL,
    [Addr3] nvarchar(41) NULL,
    [City] nvarchar(31) NULL,
    [State] nvarchar(21) NULL,
    [PostalCode] nvarchar(13) NULL,
    [Country] nvarchar(255) NULL,
    [Phone] nvarchar(255) NULL,
    [Fax] nvarchar(255) NULL,
    [Email] nvarchar(255) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [CompanyLogo] nvarchar(255) NULL,
    [Website] nvarchar(500) NULL,
    [IsAwsHosted] bit NULL DEFAULT 0,
    CONSTRAINT [PK_Company] PRIMARY KEY ([NCCompanyID])
);
GO

CREATE TABLE [CompanyPreference] (
    [NCPreferenceID] int IDENTITY(1,1) NOT NULL,
    [PreferenceName] nvarchar(255) NULL,
    [PreferenceValue] nvarchar(max) NULL,
    [ShowDialog] bit NULL DEFAULT 0,
    [DateTimeModified] datetime NULL,
    [PreferenceTextValue] nvarchar(max) NULL,
    CONSTRAINT [PK_CompanyPreference] PRIMARY KEY ([NCPreferenceID])
);
GO

CREATE TABLE [Contact] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Title] nvarchar(255) NULL,
    [CustomerID] int NULL,
    [SalesRepRef] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [Salutation] nvarchar(15) NULL,
    [FirstName] nvarchar(50) NULL,
    [MiddleName] nvarchar(50) NULL,
    [LastName] nvarchar(255) NULL,
    [Email] nvarchar(200) NULL,
    [Phone] nvarchar(50) NULL,
    [AltPhone] nvarchar(50) NULL,
    [Fax] nvarchar(50) NULL,
    [Notes] nvarchar(max) NULL,
    [AddressID] int NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [UserCreated] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [TimeModified] datetime NULL,
    [Position] nvarchar(50) NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_Contact] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [CssTheme] (
    [StyleSheetText] nvarchar(max) NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_CssTheme] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Currency] (
    [NCCurrencyID] int IDENTITY(1,1) NOT NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [Name] nvarchar(255) NULL,
    [ExchangeRate] decimal(18,4) NULL,
    [Symbol] nvarchar(255) NULL,
    [Code] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    CONSTRAINT [PK_Currency] PRIMARY KEY ([NCCurrencyID])
);
GO

CREATE TABLE [CustomCaption] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [RecordType] int NULL,
    [PropertyKey] nvarchar(255) NULL,
    [Caption] nvarchar(255) NULL,
    CONSTRAINT [PK_CustomCaption] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Customer] (
    [NCCustomerID] int IDENTITY(1,1) NOT NULL,
    [FullName] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [ListID] nvarchar(255) NULL,
    [UserCreated] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [TimeModified] datetime NULL,
    [EditSequence] nvarchar(255) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [CompanyName] nvarchar(50) NULL,
    [Proxy] int NULL,
    [Salutation] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [MiddleName] nvarchar(255) NULL,
    [LastName] nvarchar(255) NULL,
    [BillAddr1] nvarchar(255) NULL,
    [BillAddr2] nvarchar(255) NULL,
    [BillAddr3] nvarchar(255) NULL,
    [BillAddr4] nvarchar(255) NULL,
    [BillCity] nvarchar(255) NULL,
    [BillState] nvarchar(255) NULL,
    [BillZip] nvarchar(255) NULL,
    [BillCountry] nvarchar(255) NULL,
    [Phone] nvarchar(255) NULL,
    [AltPhone] nvarchar(255) NULL,
    [Fax] nvarchar(255) NULL,
    [Email] nvarchar(255) NULL,
    [Contact] nvarchar(255) NULL,
    [AltContact] nvarchar(255) NULL,
    [ShipAddr1] nvarchar(255) NULL,
    [ShipAddr2] nvarchar(255) NULL,
    [ShipAddr3] nvarchar(255) NULL,
    [ShipAddr4] nvarchar(255) NULL,
    [ShipCity] nvarchar(255) NULL,
    [ShipState] nvarchar(255) NULL,
    [ShipZip] nvarchar(255) NULL,
    [ShipCountry] nvarchar(255) NULL,
    [Notes] nvarchar(4000) NULL,
    [Type] int NULL,
    [TermsRef] int NULL,
    [SalesRepRef] int NULL,
    [PriceNameID] int NULL,
    [ShipMethodRef] int NULL,
    [Currency] int NULL,
    [FOB] int NULL,
    [DiscountRef] int NULL,
    [DftClassId] int NULL,
    [SalesTaxCodeRef] int NULL,
    [ItemSalesTaxRef] int NULL,
    [SalesTaxCertificate] nvarchar(15) NULL,
    [TaxRegistrationNumber] nvarchar(255) NULL,
    [Website] nvarchar(255) NULL,
    [IsLead] bit NULL DEFAULT 0,
    [CreditLimit] decimal(18,4) NULL,
    [IsCreditHold] bit NULL DEFAULT 0,
    [AccountReceivable] int NULL,
    [AccountNumber] nvarchar(99) NULL,
    [AllowBackOrder] int NULL,
    [PaymentMethod] int NULL,
    [CreditCardNo] nvarchar(200) NULL,
    [ExpMonth] smallint NULL,
    [ExpYear] smallint NULL,
    [CreditCardName] nvarchar(41) NULL,
    [CreditCardAddress] nvarchar(41) NULL,
    [CreditCardZip] nvarchar(13) NULL,
    [InvoiceSendMethod] int NULL,
    [ShippingInstructions] nvarchar(max) NULL,
    [LastSaleDate] datetime NULL,
    [LeadStatus] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [Parent] nvarchar(255) NULL,
    [ParentID] int NULL,
    [SubLevel] int NULL,
    [Description] nvarchar(max) NULL,
    [ProxyRef] int NULL,
    [PrefVendorRef] int NULL,
    [Price] decimal(18,4) NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [OnCreditHold] bit NULL DEFAULT 0,
    CONSTRAINT [PK_Customer] PRIMARY KEY ([NCCustomerID])
);
GO

CREATE TABLE [CustomerLedger] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [DocNo] int NULL,
    [TranType] int NULL,
    [CustomerID] int NULL,
    [EntryDate] datetime NULL,
    [Amount] decimal(18,4) NULL,
    [UserCreated] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [DateLastModified] datetime NULL,
    [ExchangeGainOrLoss] decimal(18,4) NULL,
    CONSTRAINT [PK_CustomerLedger] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [CustomerLedgerApplied] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [AmountApplied] decimal(18,4) NULL,
    [CustomerLedgerFromID] int NULL,
    [CustomerLedgerToID] int NULL,
    [UserCreated] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [DateLastModified] datetime NULL,
    [DocNo] int NULL,
    [TranType] int NULL,
    [ExchangeGainOrLoss] decimal(18,4) NULL,
    CONSTRAINT [PK_CustomerLedgerApplied] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [CustomerLedgerOrderLink] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [CustomerLedgerID] int NULL,
    [DocNo] int NULL,
    [TranType] int NULL,
    [AmountApplied] decimal(18,4) NULL,
    [UserCreated] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [DateLastModified] datetime NULL,
    [ExchangeGainOrLoss] decimal(18,4) NULL,
    CONSTRAINT [PK_CustomerLedgerOrderLink] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [CustomerType] (
    [NCCustomerTypeID] int IDENTITY(1,1) NOT NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [FullName] nvarchar(255) NULL,
    [PriceLevel] int NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [Parent] nvarchar(255) NULL,
    [ParentID] int NULL,
    [SubLevel] int NULL,
    [Description] nvarchar(max) NULL,
    [ProxyRef] int NULL,
    [PrefVendorRef] int NULL,
    [Price] decimal(18,4) NULL,
    CONSTRAINT [PK_CustomerType] PRIMARY KEY ([NCCustomerTypeID])
);
GO

CREATE TABLE [EcomIntgJob] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [OrderSourceId] int NULL,
    [JobDate] datetime NULL,
    [UserCreated] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [FromDate] datetime NULL,
    [ToDate] datetime NULL,
    [StartDateTime] datetime NULL,
    [FinishedDateTime] datetime NULL,
    [ErrorsJson] nvarchar(max) NULL,
    [ErrorCount] int NULL,
    [CompletionPercent] int NULL,
    CONSTRAINT [PK_EcomIntgJob] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Employee] (
    [NCEmployeeID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(50) NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [Salutation] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [MiddleName] nvarchar(255) NULL,
    [LastName] nvarchar(255) NULL,
    [BirthDate] datetime NULL,
    [Gender] nvarchar(255) NULL,
    [Addr1] nvarchar(255) NULL,
    [Addr2] nvarchar(255) NULL,
    [City] nvarchar(255) NULL,
    [State] nvarchar(255) NULL,
    [PostalCode] nvarchar(255) NULL,
    [Phone] nvarchar(255) NULL,
    [Mobile] nvarchar(255) NULL,
    [EMail] nvarchar(255) NULL,
    [IsEmployee] bit NULL DEFAULT 0,
    [CostingItemID] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_Employee] PRIMARY KEY ([NCEmployeeID])
);
GO

CREATE TABLE [FOB] (
    [FOBID] int IDENTITY(1,1) NOT NULL,
    [FOB] nvarchar(255) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_FOB] PRIMARY KEY ([FOBID])
);
GO

CREATE TABLE [Forecast] (
    [forecastId] int NOT NULL,
    [createdBy] nvarchar(255) NULL,
    [createDate] datetime NULL,
    [modifiedBy] nvarchar(255) NULL,
    [modifiedDate] datetime NULL,
    [isActive] bit NULL DEFAULT 0,
    [forecastName] nvarchar(50) NULL,
    [Memo] nvarchar(600) NULL,
    [Interval] int NULL,
    [GroupingType] int NULL,
    CONSTRAINT [PK_Forecast] PRIMARY KEY ([forecastId])
);
GO

CREATE TABLE [ForecastItem] (
    [forecastItemId] int IDENTITY(1,1) NOT NULL,
    [forecastId] int NULL,
    [ItemId] int NULL,
    [locId] int NULL,
    [customerId] int NULL,
    [shiptoId] int NULL,
    [intervalDate] datetime NULL,
    [Quantity] decimal(18,4) NULL,
    [FcstModifiedDate] datetime NULL,
    CONSTRAINT [PK_ForecastItem] PRIMARY KEY ([forecastItemId])
);
GO

CREATE TABLE [Gateway] (
    [ID] int NOT NULL,
    [Gateway] nvarchar(255) NULL,
    CONSTRAINT [PK_Gateway] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [GatewayTransaction] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [PaymentID] int NULL,
    [Gateway] int NULL,
    [RequestType] int NULL,
    [CardNumber] nvarchar(255) NULL,
    [CardNumberMasked] nvarchar(50) NULL,
    [ExpYear] nvarchar(4) NULL,
    [ExpMonth] nvarchar(4) NULL,
    [FirstName] nvarchar(100) NULL,
    [LastName] nvarchar(100) NULL,
    [StreedAddress] nvarchar(255) NULL,
    [Zip] nvarchar(20) NULL,
    [Email] nvarchar(255) NULL,
    [Amount] decimal(18,4) NULL,
    [Description] nvarchar(255) NULL,
    [InvoiceNo] nvarchar(50) NULL,
    [TransactionID] nvarchar(100) NULL,
    [InternalGUID] nvarchar(100) NULL,
    [RawRequest] nvarchar(max) NULL,
    [ResponseApproved] bit NULL DEFAULT 0,
    [ResponseApprovalCode] nvarchar(100) NULL,
    [ResponseAVSResult] nvarchar(100) NULL,
    [ResponseCode] nvarchar(100) NULL,
    [ResponseCVVResult] nvarchar(100) NULL,
    [ResponseData] nvarchar(max) NULL,
    [ResponseErrorCode] nvarchar(100) NULL,
    [ResponseErrorText] nvarchar(max) NULL,
    [ResponseInternalErrorCode] nvarchar(100) NULL,
    [ResponseInternalErrorText] nvarchar(max) NULL,
    [ResponseInvoiceNo] nvarchar(100) NULL,
    [ResponsePorcessorCode] nvarchar(100) NULL,
    [ResponseTransactionID] nvarchar(100) NULL,
    [ResponseText] nvarchar(max) NULL,
    [CreatedOn] datetime NULL,
    [CreatedBy] nvarchar(255) NULL,
    CONSTRAINT [PK_GatewayTransaction] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [Gateways] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Nickname] nvarchar(255) NULL,
    [GatewayID] int NULL,
    [APIKey] nvarchar(255) NULL,
    [Username] nvarchar(255) NULL,
    [Password] nvarchar(255) NULL,
    [EmulatorURL] nvarchar(255) NULL,
    [Hash] nvarchar(255) NULL,
    [EmailReceipts] bit NULL DEFAULT 0,
    [IsDefault] bit NULL DEFAULT 0,
    [UseForeignCurrencyAmount] bit NULL DEFAULT 0,
    [DefaultTranType] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_Gateways] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [ItemCustomer] (
    [ICID] int IDENTITY(1,1) NOT NULL,
    [ItemID] int NULL,
    [CustomerID] int NULL,
    [CustomerNo] nvarchar(250) NULL,
    [CustomerDescription] nvarchar(max) NULL,
    [Notes] nvarchar(max) NULL,
    CONSTRAINT [PK_ItemCustomer] PRIMARY KEY ([ICID])
);
GO

CREATE TABLE [ItemDiscount] (
    [NCItemDiscountID] int IDENTITY(1,1) NOT NULL,
    [FullName] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [ItemDesc] nvarchar(max) NULL,
    [DiscountRate] decimal(18,4) NULL,
    [SalesTaxCodeRef] int NULL,
    [AccountRef] int NULL,
    [NCItemTypeID] smallint NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [Parent] nvarchar(255) NULL,
    [ParentID] int NULL,
    [SubLevel] int NULL,
    [Description] nvarchar(max) NULL,
    [ProxyRef] int NULL,
    [PrefVendorRef] int NULL,
    [Price] decimal(18,4) NULL,
    CONSTRAINT [PK_ItemDiscount] PRIMARY KEY ([NCItemDiscountID])
);
GO

CREATE TABLE [ItemImage] (
    [IdentID] int IDENTITY(1,1) NOT NULL,
    [ItemID] int NULL,
    [PicName] nvarchar(255) NULL,
    [PicPath] nvarchar(max) NULL,
    [IsDoc] bit NULL DEFAULT 0,
    [IsFromWeb] bit NULL DEFAULT 0,
    [IsDefault] bit NULL DEFAULT 0,
    [FileGuid] nvarchar(255) NULL,
    [PicSize] int NULL,
    [CreatedBy] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [TimeModified] datetime NULL,
    [IsAwsHosted] bit NULL DEFAULT 0,
    CONSTRAINT [PK_ItemImage] PRIMARY KEY ([IdentID])
);
GO

CREATE TABLE [ItemInventory] (
    [NCItemInventoryID] int IDENTITY(1,1) NOT NULL,
    [FullName] nvarchar(255) NULL,
    [ListID] nvarchar(255) NULL,
    [PurchaseDesc] nvarchar(max) NULL,
    [SalesDesc] nvarchar(max) NULL,
    [NCItemTypeID] int NULL,
    [CreatedBy] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [TimeModified] datetime NULL,
    [NCUnitOfMeasureID] int NULL,
    [MakeUseTypeID] int NULL,
    [Notes] nvarchar(max) NULL,
    [Proxy] int NULL,
    [ImageFile] nvarchar(255) NULL,
    [StyleMatrixId] int NULL,
    [KitType] int NULL,
    [SalesAccountRef] int NULL,
    [SalesTaxCodeRef] int NULL,
    [PurchaseTaxCodeRef] int NULL,
    [Price] decimal(18,4) NULL,
    [SaleUOMID] int NULL,
    [SaleFactor] decimal(18,5) NULL,
    [AverageCost] decimal(18,5) NULL,
    [PurchaseCost] decimal(18,4) NULL,
    [Weight] decimal(18,4) NULL,
    [Volume] decimal(18,4) NULL,
    [PrefVendorRef] int NULL,
    [PurchaseOrSale] bit NULL DEFAULT 0,
    [UomSetId] int NULL,
    [DefaultClassId] int NULL,
    [PriceLevelID] int NULL,
    [MftgPartNumber] nvarchar(255) NULL,
    [UPC] nvarchar(255) NULL,
    [ManID] int NULL,
    [MaxQty] decimal(18,4) NULL,
    [COGSAccountRef] int NULL,
    [AssetAccountRef] int NULL,
    [BinID] int NULL,
    [HasLotSer] bit NULL DEFAULT 0,
    [WarrantyTypeID] int NULL,
    [ReorderPoint] decimal(18,4) NULL,
    [ReorderAmount] decimal(18,4) NULL,
    [MakeTime] decimal(18,4) NULL,
    [ExpenseAccountRef] int NULL,
    [PurchasesUOMID] int NULL,
    [PurchaseFactor] decimal(18,4) NULL,
    [VendorPartNo] nvarchar(255) NULL,
    [LocationId] int NULL,
    [DefaultBinId] int NULL,
    [Quantity] decimal(18,4) NULL,
    [ExchangeRate] decimal(18,4) NULL,
    [VendorId] int NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [Parent] nvarchar(255) NULL,
    [ParentID] int NULL,
    [SubLevel] int NULL,
    [Description] nvarchar(max) NULL,
    [ProxyRef] int NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [AvgCost] decimal(18,4) NULL,
    [StdCost] decimal(18,4) NULL,
    [ProcessCost] decimal(18,4) NULL,
    [LastSaleDate] datetime NULL,
    [UseUOMID] int NULL,
    [UseFactor] decimal(18,4) NULL,
    [IsQBAssembly] bit NULL DEFAULT 0,
    [CostType] int NULL,
    CONSTRAINT [PK_ItemInventory] PRIMARY KEY ([NCItemInventoryID])
);
GO

CREATE TABLE [ItemLocationReorderPoints] (
    [ID] int NULL,
    [ReorderPoint] decimal(18,4) NULL,
    [ReorderAmount] decimal(18,4) NULL,
    [MaxQuantity] decimal(18,4) NULL,
    [LocationID] int NULL,
    [ItemID] int IDENTITY(1,1) NOT NULL,
    CONSTRAINT [PK_ItemLocationReorderPoints] PRIMARY KEY ([ItemID])
);
GO

CREATE TABLE [ItemRelation] (
    [IdentID] int IDENTITY(1,1) NOT NULL,
    [PrimaryItemID] int NULL,
    [RelatedItemID] int NULL,
    [RelatedItemTypeID] int NULL,
    [Description] nvarchar(max) NULL,
    CONSTRAINT [PK_ItemRelation] PRIMARY KEY ([IdentID])
);
GO

CREATE TABLE [ItemSalesTax] (
    [NCItemSalesTaxID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [TaxRate] decimal(18,4) NULL,
    [TaxVendorRef] int NULL,
    [ItemDesc] nvarchar(max) NULL,
    [NCItemTypeID] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    CONSTRAINT [PK_ItemSalesTax] PRIMARY KEY ([NCItemSalesTaxID])
);
GO

CREATE TABLE [ItemSalesTaxGroup] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [GroupItemSalesTaxID] int NULL,
    [MemberItemSalesTaxID] int NULL,
    CONSTRAINT [PK_ItemSalesTaxGroup] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [ItemVendor] (
    [NCVendorID] int NULL,
    [NCItemInventoryID] int NULL,
    [IVCntr] int IDENTITY(1,1) NOT NULL,
    [VendorPartNo] nvarchar(50) NULL,
    [Cost] decimal(18,4) NULL,
    [VendorUPC] nvarchar(50) NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [MinOrder] int NULL,
    [OrderIncrement] int NULL,
    [Leadtime] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_ItemVendor] PRIMARY KEY ([IVCntr])
);
GO

CREATE TABLE [KitComponent] (
    [KitComponentID] int IDENTITY(1,1) NOT NULL,
    [KitItemID] int NULL,
    [ComponentType] int NULL,
    [Description] nvarchar(max) NULL,
    [DisplayOrder] smallint NULL,
    [ComponentName] nvarchar(255) NULL,
    [IsPrintable] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_KitComponent] PRIMARY KEY ([KitComponentID])
);
GO

CREATE TABLE [KitSelection] (
    [KitSelectionID] int IDENTITY(1,1) NOT NULL,
    [KitComponentID] int NULL,
    [KitSelectionItemID] int NULL,
    [IsOneTime] bit NULL DEFAULT 0,
    [IsDefault] bit NULL DEFAULT 0,
    [Price] decimal(18,4) NULL,
    [QtyPerUnit] decimal(18,4) NULL,
    [IsOptional] bit NULL DEFAULT 0,
    [BOMCompID] int NULL,
    [IsPercentage] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_KitSelection] PRIMARY KEY ([KitSelectionID])
);
GO

CREATE TABLE [KitVariableRule] (
    [CntrID] int IDENTITY(1,1) NOT NULL,
    [KitComponentID] int NULL,
    [PreComponentID] int NULL,
    [KitComponentItemID] int NULL,
    [PreComponentItemID] int NULL,
    [DisplayOrder] smallint NULL,
    CONSTRAINT [PK_KitVariableRule] PRIMARY KEY ([CntrID])
);
GO

CREATE TABLE [LeadStatus] (
    [IsDefault] bit NULL DEFAULT 0,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [Name] nvarchar(50) NULL,
    [ID] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_LeadStatus] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [Login] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [UserTypeId] int NULL,
    [UnqiueId] int NULL,
    [Email] nvarchar(255) NULL,
    [PasswordEncrypted] nvarchar(255) NULL,
    [PasswordSalt] int NULL,
    [FullName] nvarchar(255) NULL,
    [TimeZoneId] smallint NULL,
    [IsActive] bit NULL DEFAULT 1,
    [CreatedDateTime] datetime NULL,
    [LastModifiedDateTime] datetime NULL,
    [ResetPasswordGuid] uniqueidentifier NULL,
    [ResetPassTimeStamp] datetime NULL,
    [IsLocked] bit NULL DEFAULT 0,
    [LoginAttemptsFailed] int NULL,
    [IsLoggedIn] bit NULL DEFAULT 0,
    CONSTRAINT [PK_Login] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Manufacturers] (
    [ManufacturerID] int IDENTITY(1,1) NOT NULL,
    [Manufacturer] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_Manufacturers] PRIMARY KEY ([ManufacturerID])
);
GO

CREATE TABLE [OrderSource] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [UserCreated] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [TimeModified] datetime NULL,
    [Name] nvarchar(50) NULL,
    [AppTypeId] int NULL,
    [AppTenantId] int NULL,
    [AppId] int NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [LastSyncJob] datetime NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_OrderSource] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [PackageType] (
    [Name] nvarchar(50) NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [Length] decimal(18,4) NULL,
    [Width] decimal(18,4) NULL,
    [Height] decimal(18,4) NULL,
    [Weight] decimal(18,4) NULL,
    [ID] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_PackageType] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [Payment] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [PaymentTranType] int NULL,
    [CustomerID] int NULL,
    [PaymentDate] datetime NULL,
    [Amount] decimal(18,4) NULL,
    [PaymentMethod] int NULL,
    [RefNo] nvarchar(255) NULL,
    [Memo] nvarchar(max) NULL,
    [DepositToAccountID] int NULL,
    [CurrencyID] int NULL,
    [FXRate] decimal(18,4) NULL,
    [PaymentType] int NULL,
    [QBTxnID] nvarchar(50) NULL,
    [DocNo] int NULL,
    [TranType] int NULL,
    [OrderNo] int NULL,
    [VendorID] int NULL,
    [AmountApplied] decimal(18,4) NULL,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [ActgSyncDateTime] datetime NULL,
    [UserCreated] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [DateTimeModified] datetime NULL,
    [IsActive] bit NULL DEFAULT 1,
    [DocStatusId] int NULL,
    [LocID] int NULL,
    CONSTRAINT [PK_Payment] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [PaymentMethod] (
    [NCPaymentMethodID] int IDENTITY(1,1) NOT NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [Name] nvarchar(255) NULL,
    [PaymentTypeID] int NULL,
    [ARAccountID] int NULL,
    [DepositAccountID] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    CONSTRAINT [PK_PaymentMethod] PRIMARY KEY ([NCPaymentMethodID])
);
GO

CREATE TABLE [ProductionCenter] (
    [ProdCenterID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDate] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDate] datetime NULL,
    [Capacity] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_ProductionCenter] PRIMARY KEY ([ProdCenterID])
);
GO

CREATE TABLE [ProductionCenterSteps] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ProdCenterID] int NULL,
    [ProcessID] int NULL,
    CONSTRAINT [PK_ProductionCenterSteps] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [QBXMLInfo] (
    [RunOrder] int IDENTITY(1,1) NOT NULL,
    [DisplayText] nvarchar(max) NULL,
    [RequestTag] nvarchar(255) NULL,
    [LastUpdate] datetime NULL,
    [TranTypeId] int NULL,
    [Active] bit NULL DEFAULT 0,
    [ListKey] nvarchar(255) NULL,
    [QBXMLTagID] int NULL,
    CONSTRAINT [PK_QBXMLInfo] PRIMARY KEY ([RunOrder])
);
GO

CREATE TABLE [QBXMLTag] (
    [RunOrder] int NULL,
    [DisplayText] nvarchar(max) NULL,
    [QBXMLTagID] int IDENTITY(1,1) NOT NULL,
    [FieldOrder] int NULL,
    [XMLTag] nvarchar(255) NULL,
    [FieldName] nvarchar(255) NULL,
    [DataType] nvarchar(255) NULL,
    [DefaultValue] nvarchar(max) NULL,
    [ExceptionSQL] nvarchar(max) NULL,
    CONSTRAINT [PK_QBXMLTag] PRIMARY KEY ([QBXMLTagID])
);
GO

CREATE TABLE [RecordHistory] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [RecordType] int NULL,
    [RecordText] nvarchar(max) NULL,
    [UniqueId] int NULL,
    [AOUserId] int NULL,
    [DateTimeCreated] datetime NULL,
    CONSTRAINT [PK_RecordHistory] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refAppMenu] (
    [Id] int NOT NULL,
    [Uri] nvarchar(255) NULL,
    [Caption] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [ParentId] int NULL,
    [IsCustom] bit NULL DEFAULT 0,
    [ImageUri] nvarchar(255) NULL,
    [DisplayOrder] smallint NULL,
    [RecordTypeId] smallint NULL,
    [SubGrouping] nvarchar(255) NULL,
    [InActive] bit NULL DEFAULT 0,
    [IsPublic] bit NULL DEFAULT 0,
    [IsDetailPage] bit NULL DEFAULT 0,
    [MenuTypeId] smallint NULL,
    CONSTRAINT [PK_refAppMenu] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refChart] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ChartType] int NULL,
    [GroupByType] int NULL,
    [UnitType] int NULL,
    [SaveReportId] int NULL,
    [X_Key] uniqueidentifier NULL,
    [Y_Key] uniqueidentifier NULL,
    [Filter_Key] uniqueidentifier NULL,
    CONSTRAINT [PK_refChart] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refCSVMapping] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [RecordType] int NULL,
    [MappingName] nvarchar(50) NULL,
    [UserId] int NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [MappingJson] nvarchar(max) NULL,
    CONSTRAINT [PK_refCSVMapping] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refCustomFields] (
    [TableID] int IDENTITY(1,1) NOT NULL,
    [DateTimeModified] datetime NULL,
    [NCTable] nvarchar(255) NULL,
    [NCField] nvarchar(255) NULL,
    [QBField] nvarchar(255) NULL,
    [NCFieldTypeID] int NULL,
    [FieldSize] int NULL,
    [AllowNegative] bit NULL DEFAULT 0,
    [IsRequired] bit NULL DEFAULT 0,
    [IsQBMapped] bit NULL DEFAULT 0,
    CONSTRAINT [PK_refCustomFields] PRIMARY KEY ([TableID])
);
GO

CREATE TABLE [refCustomFieldSelection] (
    [CFSID] int IDENTITY(1,1) NOT NULL,
    [SelectionName] nvarchar(255) NULL,
    [FieldName] nvarchar(255) NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [DisplayOrder] int NULL,
    CONSTRAINT [PK_refCustomFieldSelection] PRIMARY KEY ([CFSID])
);
GO

CREATE TABLE [refCustomFieldTables] (
    [TableId] int NOT NULL,
    [TableName] nvarchar(255) NULL,
    [TableDisplay] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [AutoFillFrom] nvarchar(255) NULL,
    [FillType] smallint NULL,
    [CanCopyFrom] bit NULL DEFAULT 0,
    [CanBeQBMapped] bit NULL DEFAULT 0,
    [CustomFields] smallint NULL,
    [CanShowCustomFields] bit NULL DEFAULT 0,
    CONSTRAINT [PK_refCustomFieldTables] PRIMARY KEY ([TableId])
);
GO

CREATE TABLE [refDocStatusAppliesTo] (
    [AppliesToTranTypeId] int NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [DocStatusTypeId] int NULL,
    CONSTRAINT [PK_refDocStatusAppliesTo] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refDocStatusType] (
    [Id] int NOT NULL,
    [CanReplicate] bit NULL DEFAULT 0,
    [Name] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [IsClosed] bit NULL DEFAULT 0,
    [IsSystem] bit NULL DEFAULT 0,
    [DisplayOrder] smallint NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_refDocStatusType] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refImportJob] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [RecordType] int NULL,
    [UserId] int NULL,
    [FileId] nvarchar(255) NULL,
    [FileName] nvarchar(255) NULL,
    [FileSize] int NULL,
    [Records] int NULL,
    [Inserts] int NULL,
    [Updates] int NULL,
    [Errors] int NULL,
    [ValidationJson] nvarchar(max) NULL,
    [CreatedDateTime] datetime NULL,
    [StartedDateTime] datetime NULL,
    [FinishedDateTime] datetime NULL,
    [CSVMappingId] int NULL,
    [IsFinished] bit NULL DEFAULT 0,
    [ImportCulture] nvarchar(255) NULL,
    CONSTRAINT [PK_refImportJob] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refNCFieldType] (
    [TypeName] nvarchar(255) NULL,
    [TypeControl] nvarchar(255) NULL,
    [SQLType] nvarchar(255) NULL,
    [RptFieldType] nvarchar(255) NULL,
    [DisplayName] nvarchar(255) NULL,
    [RptFieldFormat] nvarchar(255) NULL,
    [TypeID] int NOT NULL,
    CONSTRAINT [PK_refNCFieldType] PRIMARY KEY ([TypeID])
);
GO

CREATE TABLE [refNCListFields] (
    [TableId] int IDENTITY(1,1) NOT NULL,
    [ListID] int NULL,
    [Name] nvarchar(255) NULL,
    [Col] int NULL,
    [Caption] nvarchar(255) NULL,
    [TypeID] int NULL,
    [IsHidden] bit NULL DEFAULT 0,
    [IsID] bit NULL DEFAULT 0,
    [IsFIlter] bit NULL DEFAULT 0,
    [IsDefaultFilter] bit NULL DEFAULT 0,
    [CanShow] bit NULL DEFAULT 0,
    [IsLocationField] bit NULL DEFAULT 0,
    [IsSalesRepField] bit NULL DEFAULT 0,
    [IsSearchFilter] bit NULL DEFAULT 0,
    [FieldName] nvarchar(255) NULL,
    [ImageName] nvarchar(255) NULL,
    CONSTRAINT [PK_refNCListFields] PRIMARY KEY ([TableId])
);
GO

CREATE TABLE [refPaymentType] (
    [PaymentTypeID] int NOT NULL,
    [PaymentType] nvarchar(255) NULL,
    CONSTRAINT [PK_refPaymentType] PRIMARY KEY ([PaymentTypeID])
);
GO

CREATE TABLE [refPriceLevelType] (
    [EntityPriceType] int NULL DEFAULT 0,
    [PriceLevelTypeID] int NOT NULL,
    [PriceLevelTypeName] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [IsVendorPrice] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_refPriceLevelType] PRIMARY KEY ([PriceLevelTypeID])
);
GO

CREATE TABLE [refRepairType] (
    [ID] int NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_refRepairType] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refReportGrouping] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [DisplayOrder] smallint NULL,
    [RoleGroup] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_refReportGrouping] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refReports] (
    [ReportText] nvarchar(255) NOT NULL,
    [ReportActive] int NULL,
    [ReportIsDefault] int NULL,
    [ReportSource] nvarchar(255) NULL,
    [ReportDisplayOrder] int NULL,
    [ReportGroupName] nvarchar(255) NULL,
    [ReportOriginal] nvarchar(255) NULL,
    [ReportType] nvarchar(255) NULL,
    [ReportAuthor] nvarchar(255) NULL,
    [ReportDescription] nvarchar(max) NULL,
    [NCNoteAbbrevRef] nvarchar(255) NULL,
    CONSTRAINT [PK_refReports] PRIMARY KEY ([ReportText])
);
GO

CREATE TABLE [refReportSource] (
    [Id] int NOT NULL,
    [Name] nvarchar(255) NULL,
    [IncludedTypes] nvarchar(255) NULL,
    [PointerSQL] nvarchar(max) NULL,
    CONSTRAINT [PK_refReportSource] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refReportSourceGrouping] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ReportGroupingId] smallint NULL,
    [ReportSourceId] smallint NULL,
    [JoinToSourceId] smallint NULL,
    [CustomJoin] nvarchar(255) NULL,
    [RunOrder] smallint NULL,
    [JoinType] int NULL,
    CONSTRAINT [PK_refReportSourceGrouping] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refRole] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDate] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDate] datetime NULL,
    [IsCustom] bit NULL DEFAULT 0,
    [Description] nvarchar(255) NULL,
    [JsonExceptions] nvarchar(max) NULL,
    [Type] int NULL,
    [CanManageProfileLists] bit NULL DEFAULT 0,
    [CanEditActivityHistory] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_refRole] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refTermType] (
    [ID] tinyint NOT NULL,
    [Name] nvarchar(255) NULL,
    [Desc] nvarchar(max) NULL,
    [displayorder] smallint NULL,
    CONSTRAINT [PK_refTermType] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [refTimeZone] (
    [Id] smallint NOT NULL,
    [Name] nvarchar(255) NULL,
    [UseDaylightTime] bit NULL DEFAULT 0,
    [GmtAdjustment] smallint NULL,
    CONSTRAINT [PK_refTimeZone] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refTranType] (
    [TxnTypeID] smallint NOT NULL,
    [TxnTypeName] nvarchar(255) NULL,
    [TxnTypeQBName] nvarchar(255) NULL,
    [TxnTypeDisplayOrder] smallint NULL,
    [TxnTypeActive] smallint NULL,
    [ObjName] nvarchar(255) NULL,
    [IsTxn] bit NULL DEFAULT 0,
    [ListID] smallint NULL,
    [ListName] nvarchar(255) NULL,
    [LineFactor] smallint NULL,
    [LotFactor] smallint NULL,
    [SyncQOrder] smallint NULL,
    [RoleGroup] nvarchar(255) NULL,
    [NCTable] nvarchar(255) NULL,
    [ParentTxnTypeId] smallint NULL,
    CONSTRAINT [PK_refTranType] PRIMARY KEY ([TxnTypeID])
);
GO

CREATE TABLE [ReorderAnalysis] (
    [IsActive] bit NULL DEFAULT 1,
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [RecordType] int NULL,
    [DateTimeCreated] datetime NULL,
    [UserCreated] nvarchar(255) NULL,
    [Tdate] datetime NULL,
    [LocationID] int NULL,
    [VendorID] int NULL,
    [ClassID] int NULL,
    [ItemGroupID] int NULL,
    [DefaultLeadTime] int NULL,
    [ShowReorderPointOnlyItems] bit NULL DEFAULT 0,
    [LocationFilterJson] nvarchar(max) NULL,
    [IntervalType] int NULL,
    [NumberOfPeriods] int NULL,
    [LeadTimeOption] int NULL,
    [HistoricalOption] int NULL,
    [ShowItemWhenOption] int NULL,
    [StartedDateTime] datetime NULL,
    [FinishedDateTime] datetime NULL,
    [LastResultsDateTime] datetime NULL,
    CONSTRAINT [PK_ReorderAnalysis] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [ReorderAnalysisResult] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ROAId] int NULL,
    [StartedDateTime] datetime NULL,
    [FinishedDateTime] datetime NULL,
    [UserCreated] nvarchar(255) NULL,
    CONSTRAINT [PK_ReorderAnalysisResult] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [ReorderAnalysisResultItem] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ROIRId] int NULL,
    [ItemId] int NULL,
    [Available] decimal(18,4) NULL,
    [OnOrder] decimal(18,4) NULL,
    [Required] decimal(18,4) NULL,
    [ReorderPoint] decimal(18,4) NULL,
    [ReorderPointComputed] decimal(18,4) NULL,
    [SafetyStockDays] smallint NULL,
    [MaxQtyDays] smallint NULL,
    [HistoricalUsage] decimal(18,4) NULL,
    [AvgDailyUsage] decimal(18,4) NULL,
    [ReorderAmount] decimal(18,4) NULL,
    [Leadtime] smallint NULL,
    [MaxQty] decimal(18,4) NULL,
    [MaxQtyComputed] decimal(18,4) NULL,
    [VendorId] int NULL,
    [Cost] decimal(18,4) NULL,
    [UomId] int NULL,
    [ConversionRate] decimal(18,4) NULL,
    [OrderQuantity] decimal(18,4) NULL,
    [ShowItemWhenOption] int NULL,
    [DocNo] int NULL,
    [TranType] int NULL,
    [LineNoId] int NULL,
    [DocQuantity] decimal(18,4) NULL,
    CONSTRAINT [PK_ReorderAnalysisResultItem] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [SalesRep] (
    [NCSalesRepID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [Initial] nvarchar(6) NULL,
    [listTypeID] smallint NULL,
    [uniqueId] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    CONSTRAINT [PK_SalesRep] PRIMARY KEY ([NCSalesRepID])
);
GO

CREATE TABLE [SalesTaxCode] (
    [NCSalesTaxCodeID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [ListID] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [Desc] nvarchar(max) NULL,
    [IsTaxable] bit NULL DEFAULT 0,
    [SalesTaxTypeID] int NULL,
    [Tax1Rate] decimal(18,4) NULL,
    [Tax2Rate] decimal(18,4) NULL,
    [IsTax1Exempt] bit NULL DEFAULT 0,
    [IsTax2Exempt] bit NULL DEFAULT 0,
    [IsPiggybackRate] bit NULL DEFAULT 0,
    [IsECVatCode] bit NULL DEFAULT 0,
    [ItemSalesTaxRef] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    CONSTRAINT [PK_SalesTaxCode] PRIMARY KEY ([NCSalesTaxCodeID])
);
GO

CREATE TABLE [SavedLabelSize] (
    [Name] nvarchar(255) NULL,
    [PageWidth] decimal(18,4) NULL,
    [PageHeight] decimal(18,4) NULL,
    [LeftMargin] decimal(18,4) NULL,
    [TopMargin] decimal(18,4) NULL,
    [Rows] smallint NULL,
    [Columns] smallint NULL,
    [LabelWidth] decimal(18,4) NULL,
    [LabelHeight] decimal(18,4) NULL,
    [HorizantalPitch] decimal(18,4) NULL,
    [VerticalPitch] decimal(18,4) NULL,
    [ColumnDirection] int NULL,
    [IsSystem] bit NULL DEFAULT 0,
    [UserCreated] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [LabelUOM] nvarchar(255) NULL,
    [UnitOfMeasurement] int NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_SavedLabelSize] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [SavedReport] (
    [CreatedBy] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [DataTimeModified] datetime NULL,
    [Name] nvarchar(255) NULL,
    [GroupingId] int NULL,
    [RenderType] int NULL,
    [RptJson] nvarchar(max) NULL,
    [UserId] int NULL,
    [CreatorOnly] bit NULL DEFAULT 0,
    [IsCustom] bit NULL DEFAULT 0,
    [DetailsReportId] int NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_SavedReport] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [SavedTemplate] (
    [FormatType] int NULL,
    [TemplateType] int NULL,
    [Name] nvarchar(50) NULL,
    [Description] nvarchar(255) NULL,
    [IsCustom] bit NULL DEFAULT 0,
    [TemplateText] nvarchar(max) NULL,
    [UserCreated] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [RecordType] int NULL,
    [IncludeLineItems] bit NULL DEFAULT 0,
    [IncludeLineItemDetails] bit NULL DEFAULT 0,
    [SavedLabelSizeId] int NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [FormContainerJson] nvarchar(max) NULL,
    [PropertyToRepeat] nvarchar(255) NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [IsRawHtmlMethod] bit NULL DEFAULT 0,
    [IsLocked] bit NULL DEFAULT 0,
    [Subject] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_SavedTemplate] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [ShipMethod] (
    [NCShipMethodID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [Price] decimal(18,4) NULL,
    [ShippingEstimatorMarkup] decimal(18,4) NULL,
    [ItemID] int NULL,
    [NCItemInventoryID] int NULL,
    [SalesTaxCodeRef] int NULL,
    [ShippingEstimatorAssignRateToDoc] bit NULL DEFAULT 0,
    [ShippingEstimatorServiceID] int NULL,
    [ShippingEstimatorDestinationType] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    CONSTRAINT [PK_ShipMethod] PRIMARY KEY ([NCShipMethodID])
);
GO

CREATE TABLE [ShippingCarrier] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    CONSTRAINT [PK_ShippingCarrier] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [ShippingCarrierAccount] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Nickname] nvarchar(255) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDate] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDate] datetime NULL,
    [ShippingCarrierID] int NULL,
    [Username] nvarchar(255) NULL,
    [Password] nvarchar(255) NULL,
    [AccessKey] nvarchar(255) NULL,
    [DeveloperKey] nvarchar(255) NULL,
    [AccountNumber] nvarchar(255) NULL,
    [MeterNumber] nvarchar(255) NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [IsResidential] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_ShippingCarrierAccount] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [ShippingCarrierEstimatorServices] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [CarrierID] int NULL,
    [ServiceName] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_ShippingCarrierEstimatorServices] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [SyncJob] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [Status] int NULL,
    [StartDateTime] datetime NULL,
    [EndDateTime] datetime NULL,
    [UserCreated] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [Date] datetime NULL,
    [IsInitialSync] bit NULL DEFAULT 0,
    [CreateRequestsStartDateTime] datetime NULL,
    [IsFinished] bit NULL DEFAULT 0,
    [Errors] int NULL DEFAULT 0,
    CONSTRAINT [PK_SyncJob] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [SyncJobDetail] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [SyncJobId] int NULL,
    [SyncQueueId] int NULL,
    [CreatedDate] datetime NULL,
    [EntityRunOrder] int NULL,
    CONSTRAINT [PK_SyncJobDetail] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [syncq] (
    [SyncQID] int IDENTITY(1,1) NOT NULL,
    [TxnTypeID] int NULL,
    [UniqueID] int NULL,
    [ForDelete] bit NULL DEFAULT 0,
    [EntityText] nvarchar(max) NULL,
    [QBType] nvarchar(255) NULL,
    [ListID] nvarchar(255) NULL,
    [SyncQJobId] int NULL,
    [SyncDateTime] datetime NULL,
    CONSTRAINT [PK_syncq] PRIMARY KEY ([SyncQID])
);
GO

CREATE TABLE [tblAddresses] (
    [AddSeqNo] int IDENTITY(1,1) NOT NULL,
    [AddTitle] nvarchar(50) NULL,
    [AddSourceID] int NULL,
    [AddAddr1] nvarchar(50) NULL,
    [AddAddr2] nvarchar(50) NULL,
    [AddAddr3] nvarchar(50) NULL,
    [AddAddr4] nvarchar(50) NULL,
    [AddCity] nvarchar(50) NULL,
    [AddState] nvarchar(50) NULL,
    [AddZip] nvarchar(50) NULL,
    [AddCountry] nvarchar(50) NULL,
    [AddPhone] nvarchar(50) NULL,
    [AddAltPhone] nvarchar(50) NULL,
    [AddFax] nvarchar(50) NULL,
    [AddEmail] nvarchar(1023) NULL,
    [AddContact] nvarchar(50) NULL,
    [AddAltContact] nvarchar(50) NULL,
    [AddDefault] bit NULL DEFAULT 0,
    [AddIsActive] bit NULL DEFAULT 0,
    [AddWebsite] nvarchar(255) NULL,
    [AddLocID] int NULL,
    [AddItemSalesTaxRef] int NULL,
    [AddSalesTaxCodeRef] int NULL,
    [SeqNo] int NULL,
    [VendorID] int NULL,
    [AddCntr] AS ([AddSeqNo]),
    CONSTRAINT [PK_tblAddresses] PRIMARY KEY ([AddSeqNo])
);
GO

CREATE TABLE [tblAdj] (
    [AdjCreatedByUser] nvarchar(255) NULL,
    [AdjDateCreated] datetime NULL,
    [AdjModifiedBy] nvarchar(255) NULL,
    [AdjLastModified] datetime NULL,
    [AdjID] int NOT NULL,
    [AdjTranID] int NOT NULL,
    [AdjComment] nvarchar(max) NULL,
    [AdjLocationID] int NULL,
    [AdjAccountID] int NULL,
    [AdjClassID] int NULL,
    [AdjDate] datetime NULL,
    [DocStatusId] int NULL,
    [AdjQBTxnID] nvarchar(255) NULL,
    [AdjQBRef] nvarchar(255) NULL,
    [AdjSyncQB] bit NULL DEFAULT 0,
    [ActgSyncDateTime] datetime NULL,
    [ClosedDate] datetime NULL,
    [AdjCntID] int NULL,
    [Revision] smallint NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [StatusType] int NULL,
    CONSTRAINT [PK_tblAdj] PRIMARY KEY ([AdjID], [AdjTranID])
);
GO

CREATE TABLE [tblAdjItem] (
    [AdjItemID] int IDENTITY(1,1) NOT NULL,
    [AdjItemDisplayOrder] smallint NULL,
    [AdjItemItemID] int NULL,
    [AdjItemQuantity] decimal(18,4) NULL,
    [AdjItemAdjID] int NULL,
    [AdjItemAdjTranID] int NULL,
    [NCUnitOfMeasureID] int NULL,
    [Proxy] int NULL,
    [ValueAmount] decimal(18,4) NULL,
    [AssetAccountRef] int NULL,
    [COGSAccountRef] int NULL,
    [ExpenseAccountRef] int NULL,
    [AdjItemCostPer] decimal(18,4) NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblAdjItem] PRIMARY KEY ([AdjItemID])
);
GO

CREATE TABLE [tblAssignProcessTime] (
    [APTCounter] int IDENTITY(1,1) NOT NULL,
    [APTDocNo] int NULL,
    [APTTranTypeID] int NULL,
    [APTCategoryID] int NULL,
    [APTNameID] int NULL,
    [APTCreatedBy] nvarchar(255) NULL,
    [APTDateTimeCreated] datetime NULL,
    [APTModifiedBy] nvarchar(255) NULL,
    [APTDateTimeModified] datetime NULL,
    [APTStartDt] datetime NULL,
    [APTEndDt] datetime NULL,
    [APTCostingItemID] int NULL,
    [APTComment] nvarchar(max) NULL,
    [APTLineNo] int NULL,
    CONSTRAINT [PK_tblAssignProcessTime] PRIMARY KEY ([APTCounter])
);
GO

CREATE TABLE [tblAttribute] (
    [AttrID] int IDENTITY(1,1) NOT NULL,
    [AttrName] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [DateTimeModified] datetime NULL,
    [AttrIsActive] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    [AttrSelID] int NULL,
    [AttrSelIsActive] bit NULL DEFAULT 0,
    [AttrSelName] nvarchar(255) NULL,
    [AttrSelShort] nvarchar(255) NULL,
    [AttributeID] int NULL,
    [StyleID] int NULL,
    CONSTRAINT [PK_tblAttribute] PRIMARY KEY ([AttrID])
);
GO

CREATE TABLE [tblAttributeSelection] (
    [AttrSelID] int IDENTITY(1,1) NOT NULL,
    [AttrSelName] nvarchar(50) NULL,
    [AttrSelShort] nvarchar(5) NULL,
    [DateTimeModified] datetime NULL,
    [AttrSelIsActive] bit NULL DEFAULT 0,
    [AttrID] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [AttributeID] int NULL,
    [StyleID] int NULL,
    CONSTRAINT [PK_tblAttributeSelection] PRIMARY KEY ([AttrSelID])
);
GO

CREATE TABLE [tblBill] (
    [Revision] smallint NULL,
    [BillIsShipped] bit NULL DEFAULT 0,
    [ChargesShippingAmount] decimal(18,4) NULL DEFAULT 0,
    [ChargesDutyAmount] decimal(18,4) NULL DEFAULT 0,
    [ChargesInsuranceAmount] decimal(18,4) NULL DEFAULT 0,
    [ChargesOtherAmount] decimal(18,4) NULL DEFAULT 0,
    [BillVendorRef] nvarchar(50) NULL,
    [BillID] int NOT NULL,
    [BillTranID] int NOT NULL,
    [BillReceivedDate] datetime NULL,
    [BillIsClosed] bit NULL DEFAULT 0,
    [BillVendorID] int NULL,
    [BillLocationID] int NULL,
    [BillOrderDate] datetime NULL,
    [BillShipDate] datetime NULL,
    [BillShipMethodID] int NULL,
    [BillFOB] nvarchar(255) NULL,
    [BillDescription] nvarchar(max) NULL,
    [BillClassID] int NULL,
    [BillCurrencyID] int NULL,
    [BillFXRate] decimal(18,4) NULL,
    [BillPayToId] int NULL,
    [BillTermID] int NULL,
    [BillCreatedByUser] nvarchar(255) NULL,
    [BillCreatedDate] datetime NULL,
    [BillLastModifiedBy] nvarchar(255) NULL,
    [BillLastModified] datetime NULL,
    [BillInternalNotes] nvarchar(max) NULL,
    [BillSent] bit NULL DEFAULT 0,
    [BillAmount] decimal(18,4) NULL,
    [BillCustomerID] int NULL,
    [BillCustomerShipToID] int NULL,
    [BillShipAddAddr1] nvarchar(255) NULL,
    [BillShipAddAddr2] nvarchar(255) NULL,
    [BillShipAddAddr3] nvarchar(255) NULL,
    [BillShipAddAddr4] nvarchar(255) NULL,
    [BillShipAddCity] nvarchar(255) NULL,
    [BillShipAddState] nvarchar(255) NULL,
    [BillShipAddZip] nvarchar(255) NULL,
    [BillShipAddCountry] nvarchar(255) NULL,
    [BillShipAddPhone] nvarchar(255) NULL,
    [BillShipAddAltPhone] nvarchar(255) NULL,
    [BillShipAddFax] nvarchar(255) NULL,
    [BillShipAddEmail] nvarchar(255) NULL,
    [BillShipAddContact] nvarchar(255) NULL,
    [BillShipAddAltContact] nvarchar(255) NULL,
    [BillShipAddWebsite] nvarchar(255) NULL,
    [BillCustomerPO] nvarchar(255) NULL,
    [BillShippedStatus] int NULL,
    [DocStatusId] int NULL,
    [BillDate] datetime NULL,
    [BillDueDate] datetime NULL,
    [BillQBTxnID] nvarchar(50) NULL,
    [BillQBDocNo] nvarchar(50) NULL,
    [BillSyncQB] bit NULL DEFAULT 0,
    [BillQBJETxnID] nvarchar(50) NULL,
    [ActgSyncDateTime] datetime NULL,
    [BillMemo] nvarchar(max) NULL,
    [BillAmountPaid] decimal(18,4) NULL,
    [BillIsPosted] bit NULL DEFAULT 0,
    [BillPostingDate] datetime NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [BillSourceID] int NULL,
    [BillSourceTranTypeID] int NULL,
    [IsNew] bit NULL DEFAULT 0,
    CONSTRAINT [PK_tblBill] PRIMARY KEY ([BillID], [BillTranID])
);
GO

CREATE TABLE [tblBillItem] (
    [BItemID] int IDENTITY(1,1) NOT NULL,
    [BItemSeqNo] smallint NULL,
    [BitemItemID] int NULL,
    [BItemDescription] nvarchar(max) NULL,
    [BItemQuantity] decimal(18,4) NULL,
    [BItemBillID] int NULL,
    [BItemBillTranID] int NULL,
    [BItemUOMID] int NULL,
    [Proxy] int NULL,
    [BItemConversionRate] decimal(18,4) NULL,
    [ValueAmount] decimal(18,4) NULL,
    [AssetAccountRef] int NULL,
    [COGSAccountRef] int NULL,
    [ExpenseAccountRef] int NULL,
    [BItemPOTranID] smallint NULL,
    [BItemPOID] int NULL,
    [BItemPOSeqNo] smallint NULL,
    [BItemShipDate] datetime NULL,
    [BItemClass] int NULL,
    [BItemComment] nvarchar(max) NULL,
    [BItemCostPer] decimal(18,4) NULL,
    [BItemVendorPartNo] nvarchar(255) NULL,
    [BItemMatrixID] int NULL,
    [StyleID] int NULL,
    [StyleSKU] nvarchar(255) NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblBillItem] PRIMARY KEY ([BItemID]),
    CONSTRAINT [FK_tblBillItem_tblBill] FOREIGN KEY ([BItemBillID], [BItemBillTranID]) REFERENCES [tblBill] ([BillID], [BillTranID]) ON DELETE CASCADE ON UPDATE CASCADE
);
GO

CREATE TABLE [tblBin] (
    [BinID] int IDENTITY(1,1) NOT NULL,
    [BinName] nvarchar(50) NULL,
    [LocID] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [IsDefault] bit NULL DEFAULT 0,
    [IsAvailable] bit NULL DEFAULT 0,
    CONSTRAINT [PK_tblBin] PRIMARY KEY ([BinID])
);
GO

CREATE TABLE [tblBOM] (
    [BOMID] int IDENTITY(1,1) NOT NULL,
    [ItemID] int NULL,
    [BOMVer] smallint NULL,
    [BOMInstructions] nvarchar(max) NULL,
    [IsPhantom] bit NULL DEFAULT 0,
    [QtyIsPercentage] bit NULL DEFAULT 0,
    [SumOfCosts] decimal(18,4) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [NCUnitOfMeasureID] int NULL,
    CONSTRAINT [PK_tblBOM] PRIMARY KEY ([BOMID])
);
GO

CREATE TABLE [tblBOMComponents] (
    [BOMComponentID] int IDENTITY(1,1) NOT NULL,
    [BOMProcessID] int NULL,
    [CompItemID] int NULL,
    [CompDisplayOrder] smallint NULL,
    [CompDescription] nvarchar(max) NULL,
    [QuantityPer] decimal(18,4) NULL,
    [IsCosted] bit NULL DEFAULT 0,
    [IsOneTime] bit NULL DEFAULT 0,
    [NCUnitOfMeasureID] int NULL,
    [UseUOMID] int NULL,
    [KitComponentID] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblBOMComponents] PRIMARY KEY ([BOMComponentID])
);
GO

CREATE TABLE [tblBOMComponentStyleAlt] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [BomCompId] int NULL,
    [StyleMatrixId] int NULL,
    [AltItemId] int NULL,
    [AltQtyPer] decimal(18,4) NULL,
    CONSTRAINT [PK_tblBOMComponentStyleAlt] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblBOMProcess] (
    [BOMProcessID] int IDENTITY(1,1) NOT NULL,
    [BOMID] int NULL,
    [ProcessID] int NULL,
    [DisplayOrder] smallint NULL,
    [TimeToComplete] decimal(18,4) NULL,
    [TimeUOMID] int NULL,
    [LocationID] int NULL,
    [PartsCost] decimal(18,4) NULL,
    [NonPartsCost] decimal(18,4) NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblBOMProcess] PRIMARY KEY ([BOMProcessID])
);
GO

CREATE TABLE [tblCount] (
    [CntCreatedBy] nvarchar(255) NULL,
    [CntDateCreated] datetime NULL,
    [CntModifiedBy] nvarchar(255) NULL,
    [CntLastModified] datetime NULL,
    [CntID] int NOT NULL,
    [CntDate] datetime NULL,
    [CntMemo] nvarchar(max) NULL,
    [CntLocID] int NULL,
    [CntAccountID] int NULL,
    [CntClassID] int NULL,
    [CntType] int NULL,
    [DocStatusId] int NULL,
    [Revision] smallint NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblCount] PRIMARY KEY ([CntID])
);
GO

CREATE TABLE [tblCountItem] (
    [CIID] int IDENTITY(1,1) NOT NULL,
    [CntICntID] int NULL,
    [CntIItemID] int NULL,
    [CntIBinID] int NULL,
    [CntILotSer] nvarchar(255) NULL,
    [CntICurrentQty] decimal(18,4) NULL,
    [CntINewQty] decimal(18,4) NULL,
    [CntIUserLastModified] nvarchar(255) NULL,
    [CntModifiedDate] datetime NULL,
    [NCUnitOfMeasureID] int NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblCountItem] PRIMARY KEY ([CIID])
);
GO

CREATE TABLE [tblCountry] (
    [CountryID] nvarchar(10) NOT NULL,
    [Country] nvarchar(255) NULL,
    [ShippingRatesEstimatorCountryCode] nvarchar(10) NULL,
    CONSTRAINT [PK_tblCountry] PRIMARY KEY ([CountryID])
);
GO

CREATE TABLE [tblDependency] (
    [DepID] int IDENTITY(1,1) NOT NULL,
    [DepItemID] int NULL,
    [SourceTranType] smallint NULL,
    [SourceID] int NULL,
    [SourceLineNo] smallint NULL,
    [SourceDate] datetime NULL,
    [TargetTranType] smallint NULL,
    [TargetID] int NULL,
    [TargetLineNo] smallint NULL,
    [TargetDate] datetime NULL,
    [Quantity] decimal(18,4) NULL,
    [NCUnitOfMeasureID] int NULL,
    CONSTRAINT [PK_tblDependency] PRIMARY KEY ([DepID])
);
GO

CREATE TABLE [tblItem_LotSer] (
    [TableID] int IDENTITY(1,1) NOT NULL,
    [LotSer] nvarchar(50) NULL,
    [ItemID] int NULL,
    [Expiry] datetime NULL,
    [Description] nvarchar(max) NULL,
    [DateTimeModified] datetime NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblItem_LotSer] PRIMARY KEY ([TableID])
);
GO

CREATE TABLE [tblItemAvailable] (
    [IACntr] int IDENTITY(1,1) NOT NULL,
    [ItemID] int NULL,
    [SumQty] decimal(18,4) NULL,
    [Committed] decimal(18,4) NULL,
    [Allocated] decimal(18,4) NULL,
    [InTransit] decimal(18,4) NULL,
    [RMA] decimal(18,4) NULL,
    [WIP] decimal(18,4) NULL,
    [DateTimeModified] datetime NULL,
    [BinID] int NULL,
    [NCUnitOfMeasureID] int NULL,
    [ItemLotSerId] int NULL,
    [LotSer] nvarchar(255) NULL,
    [LocID] int NULL,
    [Unavail] decimal(18,4) NULL,
    CONSTRAINT [PK_tblItemAvailable] PRIMARY KEY ([IACntr])
);
GO

CREATE TABLE [tblItemLot] (
    [ItemLotID] int IDENTITY(1,1) NOT NULL,
    [ItemLotTxnTypeID] int NULL,
    [ItemLotSourceID] int NULL,
    [ItemLotItemID] int NULL,
    [ItemLotRefNo1] int NULL,
    [ItemLotRefNo2] int NULL,
    [ItemLotRefNo3] int NULL,
    [ItemLotBinID] int NULL,
    [ItemLotQty] decimal(18,4) NULL,
    [ItemLotCreateDate] datetime NULL,
    [ValueAmount] decimal(18,5) NULL,
    CONSTRAINT [PK_tblItemLot] PRIMARY KEY ([ItemLotID])
);
GO

CREATE TABLE [tblItemLotNumbers] (
    [ILNoID] int IDENTITY(1,1) NOT NULL,
    [ILNoTxnTypeID] int NULL,
    [ILNoSourceID] int NULL,
    [ILNoItemID] int NULL,
    [ILNoRefNo1] int NULL,
    [ILNoRefNo2] int NULL,
    [ILNoRefNo3] int NULL,
    [ILNoBinID] int NULL,
    [ILNoQuantity] decimal(18,4) NULL,
    [ILNoCreateDate] datetime NULL,
    [ILNoComment] nvarchar(max) NULL,
    [ILNoNumber] nvarchar(255) NULL,
    [ILNoPartOf] nvarchar(255) NULL,
    [ILNoWarrantyTypeID] int NULL,
    [ILNoWarrantyDays] int NULL,
    [ILNoCreateTime] datetime NULL,
    [ItemLotSerId] int NULL,
    [ValueAmount] decimal(18,5) NULL,
    CONSTRAINT [PK_tblItemLotNumbers] PRIMARY KEY ([ILNoID])
);
GO

CREATE TABLE [tblItemLotValuation] (
    [TableId] int NULL,
    [RecordType] int NULL,
    [OldValue] decimal(18,4) NULL,
    [Amount] decimal(18,4) NULL,
    [SourceUseId] int NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [Quantity] decimal(18,4) NULL,
    [ValueAmount] decimal(18,4) NULL,
    [MovementStartDate] datetime NULL,
    [MovementEndDate] datetime NULL,
    [PostingDate] datetime NULL,
    [AgingDate] datetime NULL,
    [InProductionDate] datetime NULL,
    [IsSource] bit NULL DEFAULT 0,
    [IsConsumed] bit NULL DEFAULT 0,
    [IsCosted] bit NULL DEFAULT 0,
    [IsValueAdj] bit NULL DEFAULT 0,
    [IsBinOrLocMove] bit NULL DEFAULT 0,
    CONSTRAINT [PK_tblItemLotValuation] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblItemLotValuationWip] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TranType] int NULL,
    [DocNo] int NULL,
    [ItemId] int NULL,
    [LineNoOrStepId] int NULL,
    [MovementStartDate] datetime NULL,
    [ValueAmount] decimal(18,4) NULL,
    CONSTRAINT [PK_tblItemLotValuationWip] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblItemLotValuationWipDetail] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [WipId] int NULL,
    [ItemId] int NULL,
    [MovementStartDate] datetime NULL,
    [Quantity] decimal(18,4) NULL,
    [ValueAmount] decimal(18,4) NULL,
    [InventoryLedgerId] int NULL,
    CONSTRAINT [PK_tblItemLotValuationWipDetail] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblItemLotValuationWipStep] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ValWipId] int NULL,
    [WOPId] int NULL,
    [BinId] int NULL,
    [MovementDate] datetime NULL,
    [Quantity] decimal(18,4) NULL,
    CONSTRAINT [PK_tblItemLotValuationWipStep] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblItemLotValutionSourceUse] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [SourceId] int NULL,
    [UseId] int NULL,
    [Quantity] decimal(18,4) NULL,
    [Amount] decimal(18,4) NULL,
    CONSTRAINT [PK_tblItemLotValutionSourceUse] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblLocations] (
    [LocID] int IDENTITY(1,1) NOT NULL,
    [LocLocation] nvarchar(50) NULL,
    [LocCreateDate] datetime NULL,
    [LocModifiedDate] datetime NULL,
    [LocAddr1] nvarchar(50) NULL,
    [LocAddr2] nvarchar(50) NULL,
    [LocAddr3] nvarchar(50) NULL,
    [LocCity] nvarchar(50) NULL,
    [LocState] nvarchar(50) NULL,
    [LocZip] nvarchar(50) NULL,
    [LocCountry] nvarchar(50) NULL,
    [LocActive] bit NULL DEFAULT 0,
    [LocAvailable] bit NULL DEFAULT 0,
    [Notes] nvarchar(4000) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblLocations] PRIMARY KEY ([LocID])
);
GO

CREATE TABLE [tblMakeUseType] (
    [MakeUseTypeID] int IDENTITY(1,1) NOT NULL,
    [MakeUseTypeName] nvarchar(255) NULL,
    [ItemType] int NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [FullName] nvarchar(255) NULL,
    [MakeUseTypeShort] nvarchar(255) NULL,
    [IncomeAccount] int NULL,
    [COGSAccount] int NULL,
    [AssetAccount] int NULL,
    [ExpenseAccount] int NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [UnitOfMeasureID] int NULL,
    [SaleUOMID] int NULL,
    [SaleFactor] decimal(18,4) NULL,
    [PurchasesUOMID] int NULL,
    [PurchaseFactor] decimal(18,4) NULL,
    [UseUOMID] int NULL,
    [UseFactor] decimal(18,4) NULL,
    [IsSold] bit NULL DEFAULT 0,
    [IsPurchased] bit NULL DEFAULT 0,
    [IsUsed] bit NULL DEFAULT 0,
    [IsUIHidden] bit NULL DEFAULT 0,
    [CostType] int NULL,
    [DefaultProxy] int NULL,
    [UomSetId] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblMakeUseType] PRIMARY KEY ([MakeUseTypeID])
);
GO

CREATE TABLE [tblNCLedger] (
    [TxnID] int NULL,
    [ItemID] int NULL,
    [LedgerID] int IDENTITY(1,1) NOT NULL,
    [LocID] int NULL,
    [BinID] int NULL,
    [LotSer] nvarchar(255) NULL,
    [Quantity] decimal(18,4) NULL,
    [ValueAmount] decimal(18,4) NULL,
    [TxnDate] datetime NULL,
    CONSTRAINT [PK_tblNCLedger] PRIMARY KEY ([LedgerID])
);
GO

CREATE TABLE [tblNCTransactions] (
    [DocNo] int NULL,
    [TranType] int NULL,
    [ProcessID] int NULL,
    [NCTxnID] int IDENTITY(1,1) NOT NULL,
    [TxnDate] datetime NULL,
    [DateTimeCreated] datetime NULL,
    CONSTRAINT [PK_tblNCTransactions] PRIMARY KEY ([NCTxnID])
);
GO

CREATE TABLE [tblNote] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [NCNoteAbbrev] nvarchar(10) NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [Description] nvarchar(max) NULL,
    [Template] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [InModule] nvarchar(255) NULL,
    CONSTRAINT [PK_tblNote] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblPO] (
    [POID] int NOT NULL,
    [Revision] smallint NULL,
    [POTranID] int NOT NULL,
    [POIsClosed] bit NULL DEFAULT 0,
    [POVendorID] int NULL,
    [POLocationID] int NULL,
    [POOrderDate] datetime NULL,
    [POShipDate] datetime NULL,
    [POShipMethodID] int NULL,
    [POFOB] nvarchar(255) NULL,
    [PODescription] nvarchar(max) NULL,
    [POClassID] int NULL,
    [POCurrencyID] int NULL,
    [POFXRate] decimal(18,4) NULL,
    [POPayToId] int NULL,
    [POTermID] int NULL,
    [POCreatedByUser] nvarchar(255) NULL,
    [POCreatedDate] datetime NULL,
    [POLastModifiedBy] nvarchar(255) NULL,
    [POLastModified] datetime NULL,
    [POInternalNotes] nvarchar(max) NULL,
    [POSent] bit NULL DEFAULT 0,
    [POAmount] decimal(18,4) NULL,
    [POCustomerID] int NULL,
    [POCustomerShipToID] int NULL,
    [POShipAddAddr1] nvarchar(255) NULL,
    [POShipAddAddr2] nvarchar(255) NULL,
    [POShipAddAddr3] nvarchar(255) NULL,
    [POShipAddAddr4] nvarchar(255) NULL,
    [POShipAddCity] nvarchar(255) NULL,
    [POShipAddState] nvarchar(255) NULL,
    [POShipAddZip] nvarchar(255) NULL,
    [POShipAddCountry] nvarchar(255) NULL,
    [POShipAddPhone] nvarchar(255) NULL,
    [POShipAddAltPhone] nvarchar(255) NULL,
    [POShipAddFax] nvarchar(255) NULL,
    [POShipAddEmail] nvarchar(255) NULL,
    [POShipAddContact] nvarchar(255) NULL,
    [POShipAddAltContact] nvarchar(255) NULL,
    [POShipAddWebsite] nvarchar(255) NULL,
    [POCustomerPO] nvarchar(255) NULL,
    [POShippedStatus] int NULL,
    [DocStatusId] int NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [POClosedDate] datetime NULL,
    [StatusType] int NULL,
    [IsNew] bit NULL DEFAULT 0,
    CONSTRAINT [PK_tblPO] PRIMARY KEY ([POID], [POTranID])
);
GO

CREATE TABLE [tblPOItem] (
    [POICntr] int IDENTITY(1,1) NOT NULL,
    [POISeqNo] smallint NULL,
    [POIItemID] int NULL,
    [POIDescription] nvarchar(max) NULL,
    [POIQuantity] decimal(18,4) NULL,
    [POIPOID] int NULL,
    [POITranID] int NULL,
    [POIQtyShipped] decimal(18,4) NULL,
    [POIComment] nvarchar(max) NULL,
    [POIUOMID] int NULL,
    [POIConversionRate] decimal(18,4) NULL,
    [POIIsCleared] bit NULL DEFAULT 0,
    [POIIsManuallyCleared] bit NULL DEFAULT 0,
    [POICostPer] decimal(18,4) NULL,
    [POIVendorPartNo] nvarchar(255) NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblPOItem] PRIMARY KEY ([POICntr])
);
GO

CREATE TABLE [tblPriceLevel] (
    [PriceLevelID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(31) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedDateTime] datetime NULL,
    [PriceLevelTypeID] int NULL,
    [Rate] decimal(18,4) NULL,
    [NCCurrencyID] int NULL,
    [BasePriceLevel] int NULL,
    [CheckStartEndDate] bit NULL DEFAULT 0,
    [StartDate] datetime NULL,
    [EndDate] datetime NULL,
    [FindPriceBy] int NULL,
    [UseCostForBase] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    CONSTRAINT [PK_tblPriceLevel] PRIMARY KEY ([PriceLevelID])
);
GO

CREATE TABLE [tblPriceLevelDetail] (
    [PriceLevelDetailID] int IDENTITY(1,1) NOT NULL,
    [PriceLevelID] int NULL,
    [DetailID] int NULL,
    [Rate] decimal(18,4) NULL,
    [DisplayOrder] int NULL,
    CONSTRAINT [PK_tblPriceLevelDetail] PRIMARY KEY ([PriceLevelDetailID])
);
GO

CREATE TABLE [tblProblemCode] (
    [Name] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [Description] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblProblemCode] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [tblProcess] (
    [ProcessID] int NOT NULL,
    [ProcessName] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTIme] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [LocationID] int NULL,
    [ProcessDescription] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblProcess] PRIMARY KEY ([ProcessID])
);
GO

CREATE TABLE [tblRepairOrder] (
    [ROOrderDate] datetime NULL,
    [ROUserCreated] nvarchar(255) NULL,
    [RODateCreated] datetime NULL,
    [ROUserLastModified] nvarchar(255) NULL,
    [ROLastModified] datetime NULL,
    [ROID] int NOT NULL,
    [ROTranTypeID] int NOT NULL,
    [ROCustomerID] int NULL,
    [ROShipToID] int NULL,
    [ROTermID] int NULL,
    [ROSalesRepID] int NULL,
    [ROClassID] int NULL,
    [ROCustomerPO] nvarchar(25) NULL,
    [ROFedTaxableAmount] decimal(18,4) NULL,
    [ROFedTaxAmount] decimal(18,4) NULL,
    [ROStateTaxableAmount] decimal(18,4) NULL,
    [ROStateTaxAmount] decimal(18,4) NULL,
    [ROTaxID] int NULL,
    [ROShipMethodID] int NULL,
    [RODiscountIsByAmount] bit NULL DEFAULT 0,
    [ROItemDiscountID] int NULL,
    [RODiscountAmount] decimal(18,4) NULL,
    [SalesTaxCodeRef] int NULL,
    [ROAmount] decimal(18,4) NULL,
    [ROStatus] int NULL,
    [RORev] smallint NULL,
    [ROPriceLevel] int NULL,
    [ROEstCompletionDate] datetime NULL,
    [ROEstAmount] decimal(18,4) NULL,
    [ROShipDocRef] nvarchar(255) NULL,
    [ROQBTxnID] nvarchar(255) NULL,
    [ROQBDocNo] nvarchar(255) NULL,
    [ROSyncQB] bit NULL DEFAULT 0,
    [ActgSyncDateTime] datetime NULL,
    [PostingDate] datetime NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [OrderSourceId] int NULL,
    CONSTRAINT [PK_tblRepairOrder] PRIMARY KEY ([ROID], [ROTranTypeID])
);
GO

CREATE TABLE [tblRepairOrderItem] (
    [ROIID] int IDENTITY(1,1) NOT NULL,
    [ROIDisplayOrder] smallint NULL,
    [ROIItemID] int NULL,
    [ROIDesc] nvarchar(4000) NULL,
    [ROIQty] decimal(18,4) NULL,
    [ROIROID] int NULL,
    [ROIROTranTypeID] int NULL,
    [ROILotSer] nvarchar(100) NULL,
    [ROIRMATypeID] int NULL,
    [ROIWarrantyID] int NULL,
    [ROIWarrantyExpDate] datetime NULL,
    [ROIAssignedToEmployeeID] int NULL,
    [ROITechNotes] nvarchar(max) NULL,
    [ROIShipFromID] int NULL,
    [ROIBinID] int NULL,
    [ROICloseDate] datetime NULL,
    [ROIReceivedDate] datetime NULL,
    [ROIReturnDate] datetime NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [ID] int NULL,
    [ROLTROIID] int NULL,
    [ROLTTargetID] int NULL,
    [ROLTTargetTranType] int NULL,
    CONSTRAINT [PK_tblRepairOrderItem] PRIMARY KEY ([ROIID])
);
GO

CREATE TABLE [tblRepairOrderItemComponent] (
    [ROICID] int IDENTITY(1,1) NOT NULL,
    [ROICDisplayOrder] smallint NULL,
    [ROICItemID] int NULL,
    [ROICDescription] nvarchar(4000) NULL,
    [ROICActQty] decimal(18,4) NULL,
    [ROICUOM] int NULL,
    [Proxy] int NULL,
    [AssetAccountRef] int NULL,
    [COGSAccountRef] int NULL,
    [ExpenseAccountRef] int NULL,
    [ROICROIID] int NULL,
    [ROICEstQty] decimal(18,4) NULL,
    [ROICRate] decimal(18,4) NULL,
    [ROICSalesTaxCode] int NULL,
    [ROICIsTaxable] bit NULL DEFAULT 0,
    [ROICFedTaxRate] decimal(18,4) NULL,
    [ROICStateTaxRate] decimal(18,4) NULL,
    CONSTRAINT [PK_tblRepairOrderItemComponent] PRIMARY KEY ([ROICID])
);
GO

CREATE TABLE [tblRepairOrderItemProblemCode] (
    [ROIPCID] int IDENTITY(1,1) NOT NULL,
    [ROIPCROIID] int NULL,
    [ROIPCProblemCodeID] int NULL,
    [ROIPCDisplayOrder] int NULL,
    [ROIPCDescription] nvarchar(max) NULL,
    [ROIPCComments] nvarchar(255) NULL,
    CONSTRAINT [PK_tblRepairOrderItemProblemCode] PRIMARY KEY ([ROIPCID])
);
GO

CREATE TABLE [tblRepairOrderLinkedTransactions] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ROLTROIID] int NULL,
    [ROLTTargetID] int NULL,
    [ROLTTargetTranType] int NULL,
    CONSTRAINT [PK_tblRepairOrderLinkedTransactions] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [tblRMAStatus] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [IsActive] bit NULL DEFAULT 1,
    [DisplayOrder] smallint NULL,
    [TranTypeId] int NULL,
    [StatusTypeId] int NULL,
    [IsSystem] bit NULL DEFAULT 0,
    CONSTRAINT [PK_tblRMAStatus] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [tblRMAType] (
    [Name] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [RepairTypeID] int NULL,
    [IsDefault] bit NULL DEFAULT 0,
    [ID] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblRMAType] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [tblSaleOrderItemRFQ] (
    [RFQItemID] int IDENTITY(1,1) NOT NULL,
    [RFQDisplayOrder] smallint NULL,
    [RFQSOItemID] int NULL,
    [RFQCost] decimal(18,4) NULL,
    [RFQIsSelected] bit NULL DEFAULT 0,
    [RFQSOID] int NULL,
    [RFQSOTranID] smallint NULL,
    [RFQSOItemDispOrder] smallint NULL,
    [RFQVendorID] int NULL,
    [POID] int NULL,
    CONSTRAINT [PK_tblSaleOrderItemRFQ] PRIMARY KEY ([RFQItemID])
);
GO

CREATE TABLE [tblSalesOrder] (
    [SOOrderDate] datetime NULL,
    [SOUserCreated] nvarchar(255) NULL,
    [SODateCreated] datetime NULL,
    [SOUserLastModified] nvarchar(255) NULL,
    [SOLastModified] datetime NULL,
    [SOID] int IDENTITY(1,1) NOT NULL,
    [SOTranTypeID] int NULL,
    [SOCustomerID] int NULL,
    [SOShipToID] int NULL,
    [SOShipFromID] int NULL,
    [SOBillAddAddr1] nvarchar(255) NULL,
    [SOBillAddAddr2] nvarchar(255) NULL,
    [SOBillAddAddr3] nvarchar(255) NULL,
    [SOBillAddAddr4] nvarchar(255) NULL,
    [SOBillAddCity] nvarchar(255) NULL,
    [SOBillAddState] nvarchar(255) NULL,
    [SOBillAddZip] nvarchar(255) NULL,
    [SOBillAddCountry] nvarchar(255) NULL,
    [SOBillAddPhone] nvarchar(255) NULL,
    [SOBillAddAltPhone] nvarchar(255) NULL,
    [SOBillAddFax] nvarchar(255) NULL,
    [SOBillAddEmail] nvarchar(255) NULL,
    [SOBillAddContact] nvarchar(255) NULL,
    [SOBillAddAltContact] nvarchar(255) NULL,
    [SOBillAddWebsite] nvarchar(255) NULL,
    [SOShipAddAddr1] nvarchar(255) NULL,
    [SOShipAddAddr2] nvarchar(255) NULL,
    [SOShipAddAddr3] nvarchar(255) NULL,
    [SOShipAddAddr4] nvarchar(255) NULL,
    [SOShipAddCity] nvarchar(255) NULL,
    [SOShipAddState] nvarchar(255) NULL,
    [SOShipAddZip] nvarchar(255) NULL,
    [SOShipAddCountry] nvarchar(255) NULL,
    [SOShipAddPhone] nvarchar(255) NULL,
    [SOShipAddAltPhone] nvarchar(255) NULL,
    [SOShipAddFax] nvarchar(255) NULL,
    [SOShipAddEmail] nvarchar(255) NULL,
    [SOShipAddContact] nvarchar(255) NULL,
    [SOShipAddAltContact] nvarchar(255) NULL,
    [SOShipAddWebsite] nvarchar(255) NULL,
    [SOCurrencyID] int NULL,
    [SOFXRate] decimal(18,4) NULL,
    [SOTermID] int NULL,
    [SOSalesRepID] int NULL,
    [SOClassID] int NULL,
    [SOCustomerPO] nvarchar(25) NULL,
    [SOFOB] nvarchar(255) NULL,
    [SOSourceTranTypeID] smallint NULL,
    [SOSourceID] int NULL,
    [SOFedTaxableAmount] decimal(18,4) NULL,
    [SOFedTaxAmount] decimal(18,4) NULL,
    [SOStateTaxableAmount] decimal(18,4) NULL,
    [SOStateTaxAmount] decimal(18,4) NULL,
    [SOTaxID] int NULL,
    [SOStateTaxRate] decimal(18,4) NULL,
    [SOShipMethodID] int NULL,
    [SOShipPrice] decimal(18,4) NULL,
    [SOShipSalesTaxCode] int NULL,
    [DiscountIsByAmount] bit NULL DEFAULT 0,
    [SOItemDiscountID] int NULL,
    [SODiscountAmount] decimal(18,4) NULL,
    [SODiscountSalesTaxCode] int NULL,
    [OrderSourceId] int NULL,
    [SOAmount] decimal(18,4) NULL,
    [SODescription] nvarchar(max) NULL,
    [SOInternalNotes] nvarchar(max) NULL,
    [DocStatusId] int NULL,
    [SOContactID] int NULL,
    [SORev] smallint NULL,
    [SODueDate] datetime NULL,
    [SOIsClosed] bit NULL DEFAULT 0,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [SOLastShipDate] datetime NULL,
    [SOShippedStatus] int NULL,
    [SOPostingDate] datetime NULL,
    [SOClosedDate] datetime NULL,
    [SOApproved] bit NULL DEFAULT 0,
    [SOAllowBackOrder] bit NULL DEFAULT 0,
    [SOInternalShippingInstructions] nvarchar(max) NULL,
    [SOIsCreditHold] bit NULL DEFAULT 0,
    [SOPaymentAmount] decimal(18,4) NULL DEFAULT 0,
    [CustomerPO] nvarchar(255) NULL,
    [Date] datetime NULL,
    [DiscountAmount] decimal(18,4) NULL,
    [DocNo] int NULL,
    [ExchangeRate] decimal(18,4) NULL,
    [FOB] nvarchar(255) NULL,
    [InternalNotes] nvarchar(max) NULL,
    [ItemSalesTaxRate] decimal(18,4) NULL,
    [Memo] nvarchar(max) NULL,
    [OnCreditHold] bit NULL DEFAULT 0,
    [PaidAmount] decimal(18,4) NULL,
    [Revision] smallint NULL,
    [ShipAmount] decimal(18,4) NULL,
    [StatusType] int NULL,
    [TermType] int NULL,
    [TotalAmount] decimal(18,4) NULL,
    [TranType] int NULL,
    CONSTRAINT [PK_tblSalesOrder] PRIMARY KEY ([SOID])
);
GO

CREATE TABLE [tblSalesOrderItem] (
    [SOIItemID] int NULL,
    [SOISOTranTypeID] int NULL,
    [SOISOID] int NULL,
    [SOIDisplayOrder] int NULL,
    [SOICntr] int IDENTITY(1,1) NOT NULL,
    [SOIDescription] nvarchar(max) NULL,
    [SOIPrice] decimal(18,4) NULL,
    [SOISalesTaxCode] int NULL,
    [SOIIsTaxable] bit NULL DEFAULT 0,
    [SOIFedTaxRate] decimal(18,4) NULL,
    [SOIStateTaxRate] decimal(18,4) NULL,
    [SOIUOMID] int NULL,
    [SOIConversionRate] decimal(18,4) NULL,
    [SOIIsCleared] bit NULL DEFAULT 0,
    [SOIIsManuallyCleared] bit NULL DEFAULT 0,
    [SOIComment] nvarchar(max) NULL,
    [SOIStdCost] decimal(18,4) NULL,
    [SOIAvgCost] decimal(18,4) NULL,
    [SOIStdPrice] decimal(18,4) NULL,
    [SOICustomerNum] nvarchar(255) NULL,
    [Weight] decimal(18,4) NULL,
    [ImageFile] nvarchar(255) NULL,
    [SOIQuantity] decimal(18,4) NULL,
    [SOIQtyShipped] decimal(18,4) NULL,
    [DocNo] int NULL,
    [TranType] int NULL,
    [QuantityFilled] decimal(18,4) NULL,
    [LineInstructions] nvarchar(max) NULL,
    [CustomFieldTable] nvarchar(255) NULL,
    [UomConversionRate] decimal(18,4) NULL,
    [IsCleared] bit NULL DEFAULT 0,
    [IsManuallyCleared] bit NULL DEFAULT 0,
    [ItemType] int NULL,
    [ManufacturerPartNo] nvarchar(255) NULL,
    [Id] int NULL,
    [LineNo] smallint NULL,
    [Description] nvarchar(max) NULL,
    [SOIMatrixID] int NULL,
    [StyleID] int NULL,
    [StyleSKU] nvarchar(255) NULL,
    [IsPercentage] bit NULL DEFAULT 0,
    [KitGroupId] smallint NULL,
    [KitComponentID] int NULL,
    [KitSelectionID] int NULL,
    [KitItemID] int NULL,
    [SOIClass] int NULL,
    [SOIPromiseDate] datetime NULL,
    [SOIWeight] decimal(18,4) NULL,
    [SOIQtyAllocated] decimal(18,4) NULL,
    [SOIQtyCommitted] decimal(18,4) NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblSalesOrderItem] PRIMARY KEY ([SOICntr])
);
GO

CREATE TABLE [tblSalesOrderItemBOMConfig] (
    [BOMCompID] int NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [SOISOID] int NULL,
    [SOISOTranTypeID] int NULL,
    [SOIItemID] int NULL,
    [SOIDisplayOrder] smallint NULL,
    [KitCompID] int NULL,
    [Qty] decimal(18,4) NULL,
    [Price] decimal(18,4) NULL,
    [ItemID] int NULL,
    [SOIStdPrice] decimal(18,4) NULL,
    [SOIStdCost] decimal(18,4) NULL,
    CONSTRAINT [PK_tblSalesOrderItemBOMConfig] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblShipDoc] (
    [SDID] int NOT NULL,
    [SDIsShipped] bit NULL DEFAULT 0,
    [SDTranType] int NOT NULL,
    [SDCustomerID] int NULL,
    [SDDate] datetime NULL,
    [SDOrderDate] datetime NULL,
    [SDUserCreated] nvarchar(255) NULL,
    [SDDateCreated] datetime NULL,
    [SDUserLastModified] nvarchar(255) NULL,
    [SDLastModified] datetime NULL,
    [SDTranTypeID] int NULL,
    [SDShipToID] int NULL,
    [SDShipFromID] int NULL,
    [SDBillAddAddr1] nvarchar(255) NULL,
    [SDBillAddAddr2] nvarchar(255) NULL,
    [SDBillAddAddr3] nvarchar(255) NULL,
    [SDBillAddAddr4] nvarchar(255) NULL,
    [SDBillAddCity] nvarchar(255) NULL,
    [SDBillAddState] nvarchar(255) NULL,
    [SDBillAddZip] nvarchar(255) NULL,
    [SDBillAddCountry] nvarchar(255) NULL,
    [SDBillAddPhone] nvarchar(255) NULL,
    [SDBillAddAltPhone] nvarchar(255) NULL,
    [SDBillAddFax] nvarchar(255) NULL,
    [SDBillAddEmail] nvarchar(255) NULL,
    [SDBillAddContact] nvarchar(255) NULL,
    [SDBillAddAltContact] nvarchar(255) NULL,
    [SDBillAddWebsite] nvarchar(255) NULL,
    [SDShipAddAddr1] nvarchar(255) NULL,
    [SDShipAddAddr2] nvarchar(255) NULL,
    [SDShipAddAddr3] nvarchar(255) NULL,
    [SDShipAddAddr4] nvarchar(255) NULL,
    [SDShipAddCity] nvarchar(255) NULL,
    [SDShipAddState] nvarchar(255) NULL,
    [SDShipAddZip] nvarchar(255) NULL,
    [SDShipAddCountry] nvarchar(255) NULL,
    [SDShipAddPhone] nvarchar(255) NULL,
    [SDShipAddAltPhone] nvarchar(255) NULL,
    [SDShipAddFax] nvarchar(255) NULL,
    [SDShipAddEmail] nvarchar(255) NULL,
    [SDShipAddContact] nvarchar(255) NULL,
    [SDShipAddAltContact] nvarchar(255) NULL,
    [SDShipAddWebsite] nvarchar(255) NULL,
    [SDCurrencyID] int NULL,
    [SDFXRate] decimal(18,4) NULL,
    [SDTermID] int NULL,
    [SDSalesRepID] int NULL,
    [SDClassID] int NULL,
    [SDCustomerPO] nvarchar(25) NULL,
    [SDFOB] nvarchar(255) NULL,
    [SDSourceTranTypeID] smallint NULL,
    [SDSourceID] int NULL,
    [SDFedTaxableAmount] decimal(18,4) NULL,
    [SDFedTaxAmount] decimal(18,4) NULL,
    [SDStateTaxableAmount] decimal(18,4) NULL,
    [SDStateTaxAmount] decimal(18,4) NULL,
    [SDTaxID] int NULL,
    [SDStateTaxRate] decimal(18,4) NULL,
    [SDShipMethodID] int NULL,
    [SDShipPrice] decimal(18,4) NULL,
    [SDShipSalesTaxCode] int NULL,
    [DiscountIsByAmount] bit NULL DEFAULT 0,
    [SDItemDiscountID] int NULL,
    [SDDiscountAmount] decimal(18,4) NULL,
    [SDDiscountSalesTaxCode] int NULL,
    [OrderSourceId] int NULL,
    [SDAmount] decimal(18,4) NULL,
    [SDDescription] nvarchar(max) NULL,
    [SDInternalNotes] nvarchar(max) NULL,
    [DocStatusId] int NULL,
    [SDContactID] int NULL,
    [SDRev] smallint NULL,
    [SDDueDate] datetime NULL,
    [SDIsClosed] bit NULL DEFAULT 0,
    [SDTargetTranType] int NULL,
    [SDShipDocRef] nvarchar(255) NULL,
    [SDNumOfPackages] int NULL,
    [SDPaymentMethodID] int NULL,
    [SDLocationID] int NULL,
    [SDShipDate] datetime NULL,
    [SDPaymentAmount] decimal(18,4) NULL,
    [SDQBTxnID] nvarchar(50) NULL,
    [SDQBDocNo] nvarchar(50) NULL,
    [SDSyncQB] bit NULL DEFAULT 0,
    [SDQBJETxnID] nvarchar(50) NULL,
    [ActgSyncDateTime] datetime NULL,
    [SDPosted] bit NULL DEFAULT 0,
    [SDPostingDate] datetime NULL,
    [SDSOID] int NULL,
    [SDSOTranTypeID] int NULL,
    [SDDocStatusId] int NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblShipDoc] PRIMARY KEY ([SDID], [SDTranType])
);
GO

CREATE TABLE [tblShipDocItem] (
    [SDICntr] int IDENTITY(1,1) NOT NULL,
    [SDIDisplayOrder] smallint NULL,
    [SDISOILItemID] int NULL,
    [SDIDescription] nvarchar(max) NULL,
    [SDIQuantity] decimal(18,4) NULL,
    [SDISDID] int NULL,
    [SDISDTranTypeID] int NULL,
    [SDIUOMID] int NULL,
    [SDIStdCost] decimal(18,4) NULL,
    [Proxy] int NULL,
    [SDIConversionRate] decimal(18,4) NULL,
    [ValueAmount] decimal(18,4) NULL,
    [AssetAccountRef] int NULL,
    [COGSAccountRef] int NULL,
    [ExpenseAccountRef] int NULL,
    [SDISOILSOTranTypeID] smallint NULL,
    [SDISOILSOID] int NULL,
    [SDISOILDisplayOrder] smallint NULL,
    [SDISOILShipDate] datetime NULL,
    [SDIAddSeqNo] int NULL,
    [SDIClass] int NULL,
    [SDIComment] nvarchar(max) NULL,
    [SDIPrice] decimal(18,4) NULL,
    [SDISalesTaxCode] int NULL,
    [SDIIsTaxable] bit NULL DEFAULT 0,
    [SDIFedTaxRate] decimal(18,4) NULL,
    [SDIStateTaxRate] decimal(18,4) NULL,
    [SDICost] decimal(18,4) NULL,
    [SDIStdPrice] decimal(18,4) NULL,
    [SDICustomerNum] nvarchar(255) NULL,
    [SDIMatrixID] int NULL,
    [StyleID] int NULL,
    [StyleSKU] nvarchar(255) NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblShipDocItem] PRIMARY KEY ([SDICntr]),
    CONSTRAINT [FK_tblShipDocItem_tblShipDoc] FOREIGN KEY ([SDISDID], [SDISDTranTypeID]) REFERENCES [tblShipDoc] ([SDID], [SDTranType]) ON DELETE CASCADE ON UPDATE CASCADE
);
GO

CREATE TABLE [tblShipDocPkgItems] (
    [PkgItemId] int IDENTITY(1,1) NOT NULL,
    [PkgId] int NULL,
    [ItemId] int NULL,
    [LineNumber] smallint NULL,
    [LotSer] nvarchar(255) NULL,
    [Qty] decimal(18,4) NULL,
    [SeqNo] int NULL,
    CONSTRAINT [PK_tblShipDocPkgItems] PRIMARY KEY ([PkgItemId])
);
GO

CREATE TABLE [tblShipDocPkgs] (
    [PkgId] int NOT NULL,
    [SDID] int NULL,
    [TranTypeId] int NULL,
    [SeqNo] int NULL,
    [PkgCode] nvarchar(255) NULL,
    [TrackingNo] nvarchar(255) NULL,
    [Length] decimal(18,4) NULL,
    [Width] decimal(18,4) NULL,
    [Height] decimal(18,4) NULL,
    [Weight] decimal(18,4) NULL,
    [UserCreated] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [PackageTypeID] int NULL,
    [Cost] decimal(18,4) NULL,
    [ItemId] int NULL,
    [LineNumber] smallint NULL,
    [LotSer] nvarchar(255) NULL,
    [PkgItemId] int NULL,
    [Qty] decimal(18,4) NULL,
    CONSTRAINT [PK_tblShipDocPkgs] PRIMARY KEY ([PkgId])
);
GO

CREATE TABLE [tblStates] (
    [StateID] nvarchar(10) NOT NULL,
    [State] nvarchar(255) NULL,
    [StateCountryID] nvarchar(10) NULL,
    CONSTRAINT [PK_tblStates] PRIMARY KEY ([StateID])
);
GO

CREATE TABLE [tblStyle] (
    [StyleID] int IDENTITY(1,1) NOT NULL,
    [StyleName] nvarchar(255) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [DateTimeModified] datetime NULL,
    [StyleType] int NULL,
    [StyleDescription] nvarchar(max) NULL,
    [StyleItemPrice] decimal(18,4) NULL,
    [StyleItemCost] decimal(18,4) NULL,
    [StyleItemID] int NULL,
    [StyleItemLinkOption] int NULL,
    [AppendAttributes] bit NULL DEFAULT 0,
    [Separator] nvarchar(255) NULL,
    [CopyBOM] bit NULL DEFAULT 0,
    [IncludeAttributeName] bit NULL DEFAULT 0,
    [FirstItemProxy] bit NULL DEFAULT 0,
    [TemplateItemFirstStyleItem] bit NULL DEFAULT 0,
    [StyleItemGroupID] int NULL,
    [StyleItemVendorID] int NULL,
    [LineId] int NULL,
    [UomConversionRate] decimal(18,4) NULL,
    [IsSingle] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblStyle] PRIMARY KEY ([StyleID])
);
GO

CREATE TABLE [tblStyleAttributes] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [StyleID] int NULL,
    [AttributeID] int NULL,
    [DisplayOrder] smallint NULL,
    CONSTRAINT [PK_tblStyleAttributes] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblStyleMatrix] (
    [StyleMatrixID] int IDENTITY(1,1) NOT NULL,
    [DateTimeModified] datetime NULL,
    [StyleID] int NULL,
    [X] int NULL,
    [Y] int NULL,
    [Z] int NULL,
    [A] int NULL,
    [B] int NULL,
    [C] int NULL,
    [D] int NULL,
    [E] int NULL,
    [F] int NULL,
    [ItemID] int NULL,
    [Cost] decimal(18,4) NULL,
    [Price] decimal(18,4) NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblStyleMatrix] PRIMARY KEY ([StyleMatrixID])
);
GO

CREATE TABLE [tblTransfer] (
    [TfrPreparedBy] nvarchar(255) NULL,
    [TfrDateCreated] datetime NULL,
    [TfrModifiedBy] nvarchar(255) NULL,
    [TfrLastModified] datetime NULL,
    [TfrID] int NOT NULL,
    [TfrMemo] nvarchar(max) NULL,
    [TfrFromLocationID] int NULL,
    [TfrToLocationID] int NULL,
    [TfrDate] datetime NULL,
    [TfrShipDocRef] nvarchar(50) NULL,
    [TfrTotalWeight] decimal(18,4) NULL,
    [TfrNumOfPackages] int NULL,
    [TfrShipMethodID] int NULL,
    [TfrIsShipped] bit NULL DEFAULT 0,
    [ClosedDate] datetime NULL,
    [DocStatusId] int NULL,
    [Revision] smallint NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblTransfer] PRIMARY KEY ([TfrID])
);
GO

CREATE TABLE [tblTransferItem] (
    [TfrItemID] int IDENTITY(1,1) NOT NULL,
    [TfrItemSeqNo] smallint NULL,
    [TfrItemItemID] int NULL,
    [TfrItemDescription] nvarchar(max) NULL,
    [TfrItemQuantity] decimal(18,4) NULL,
    [TfrItemTfrID] int NULL,
    [NCUnitOfMeasureID] int NULL,
    [Proxy] int NULL,
    [ValueAmount] decimal(18,4) NULL,
    [AssetAccountRef] int NULL,
    [COGSAccountRef] int NULL,
    [ExpenseAccountRef] int NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblTransferItem] PRIMARY KEY ([TfrItemID])
);
GO

CREATE TABLE [tblUnitOfMeasure] (
    [UOMID] int IDENTITY(1,1) NOT NULL,
    [UOMMeasure] nvarchar(50) NULL,
    [UOMDateModified] datetime NULL,
    [UOMShort] nvarchar(5) NULL,
    [UOMActive] bit NULL DEFAULT 0,
    [UOMIsDateTime] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblUnitOfMeasure] PRIMARY KEY ([UOMID])
);
GO

CREATE TABLE [tblUOMSet] (
    [IsActive] bit NULL DEFAULT 1,
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [UserCreated] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [UomId] int NULL,
    CONSTRAINT [PK_tblUOMSet] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblUomSetDetail] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [UomSetId] int NULL,
    [UomId] int NULL,
    [Conversion] decimal(18,4) NULL,
    [IsPrimary] bit NULL DEFAULT 0,
    [IsPurchaseAs] bit NULL DEFAULT 0,
    [IsSoldAs] bit NULL DEFAULT 0,
    [IsUsedAs] bit NULL DEFAULT 0,
    [IsProducedAs] bit NULL DEFAULT 0,
    [IsShippedAs] bit NULL DEFAULT 0,
    CONSTRAINT [PK_tblUomSetDetail] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblValAdj] (
    [ValAdjCreatedBy] nvarchar(255) NULL,
    [ValAdjDateCreated] datetime NULL,
    [ValAdjModifiedBy] nvarchar(255) NULL,
    [ValAdjLastModified] datetime NULL,
    [ValAdjID] int NOT NULL,
    [ValAdjDate] datetime NULL,
    [ValAdjMemo] nvarchar(max) NULL,
    [ValAdjAccountID] int NULL,
    [ValAdjClassID] int NULL,
    [ValAdjVendorID] int NULL,
    [ValAdjSourceTranType] smallint NULL,
    [ValAdjSourceID] int NULL,
    [DocStatusId] int NULL,
    [ValAdjQBAdjTxnID] nvarchar(255) NULL,
    [ValAdjQBBillTxnID] nvarchar(255) NULL,
    [ValAdjSyncQB] bit NULL DEFAULT 0,
    [ActgSyncDateTime] datetime NULL,
    [ClosedDate] datetime NULL,
    [Revision] smallint NULL,
    [ValAdjRef] nvarchar(50) NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblValAdj] PRIMARY KEY ([ValAdjID])
);
GO

CREATE TABLE [tblValAdjItem] (
    [VAICntr] int IDENTITY(1,1) NOT NULL,
    [VAIDisplayOrder] smallint NULL,
    [VAIItemID] int NULL,
    [VAIDescription] nvarchar(max) NULL,
    [VAIValAdjID] int NULL,
    [NCUnitOfMeasureID] int NULL,
    [Proxy] int NULL,
    [VAIAmount] decimal(18,4) NULL,
    [AssetAccountRef] int NULL,
    [COGSAccountRef] int NULL,
    [ExpenseAccountRef] int NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblValAdjItem] PRIMARY KEY ([VAICntr])
);
GO

CREATE TABLE [tblVendorAddresses] (
    [AddAddr1] nvarchar(50) NULL,
    [AddAddr2] nvarchar(50) NULL,
    [AddAddr3] nvarchar(50) NULL,
    [AddAddr4] nvarchar(50) NULL,
    [AddCity] nvarchar(50) NULL,
    [AddState] nvarchar(50) NULL,
    [AddZip] nvarchar(50) NULL,
    [AddCountry] nvarchar(50) NULL,
    [AddPhone] nvarchar(50) NULL,
    [AddAltPhone] nvarchar(50) NULL,
    [AddFax] nvarchar(50) NULL,
    [AddEmail] nvarchar(1023) NULL,
    [AddContact] nvarchar(50) NULL,
    [AddAltContact] nvarchar(50) NULL,
    [SeqNo] int IDENTITY(1,1) NOT NULL,
    [AddTitle] nvarchar(50) NULL,
    [AddDefault] bit NULL DEFAULT 0,
    [AddIsActive] bit NULL DEFAULT 0,
    [VendorID] int NULL,
    [AddCntr] AS ([SeqNo]),
    CONSTRAINT [PK_tblVendorAddresses] PRIMARY KEY ([SeqNo])
);
GO

CREATE TABLE [tblWarrantyType] (
    [Name] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [CreatedDateTime] datetime NULL,
    [ModifiedBy] nvarchar(255) NULL,
    [ModifiedDateTime] datetime NULL,
    [Description] nvarchar(max) NULL,
    [Days] int NULL,
    [ID] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_tblWarrantyType] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [tblWOComponent] (
    [WOCID] int IDENTITY(1,1) NOT NULL,
    [WOCDisplayOrder] smallint NULL,
    [WOCItemID] int NULL,
    [WOCQtyUsed] decimal(18,4) NULL,
    [WOCUOMID] int NULL,
    [WOCStandardCost] decimal(18,4) NULL,
    [Proxy] int NULL,
    [WOCConvRate] decimal(18,4) NULL,
    [ValueAmount] decimal(18,4) NULL,
    [AssetAccountRef] int NULL,
    [COGSAccountRef] int NULL,
    [ExpenseAccountRef] int NULL,
    [WOPID] int NULL,
    [WOProcessID] int NULL,
    [WOCDesc] nvarchar(max) NULL,
    [WOCQtyRequired] decimal(18,4) NULL,
    [WOCAvgCost] decimal(18,4) NULL,
    [WOCIsCosted] bit NULL DEFAULT 0,
    [IsOneTime] bit NULL DEFAULT 0,
    [WOCClass] int NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [AppTypeId] int NULL,
    [Id] int NULL,
    [LastSyncJob] datetime NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [UserCreated] nvarchar(255) NULL,
    [UserLastModified] nvarchar(255) NULL,
    CONSTRAINT [PK_tblWOComponent] PRIMARY KEY ([WOCID])
);
GO

CREATE TABLE [tblWOProcess] (
    [WOPID] int IDENTITY(1,1) NOT NULL,
    [WOID] int NULL,
    [WOProcessID] int NULL,
    [WOPDisplayOrder] int NULL,
    [WOPLocID] int NULL,
    [WOPTimeUOMID] int NULL,
    [WOPTimeToBudget] decimal(18,4) NULL,
    [WOPTimeToActual] decimal(18,4) NULL,
    [WOPDateTimeStarted] datetime NULL,
    [WOPDateTimeEnded] datetime NULL,
    [WOPNotes] nvarchar(max) NULL,
    [WOPStatus] int NULL,
    [ProcessStatusId] int NULL,
    CONSTRAINT [PK_tblWOProcess] PRIMARY KEY ([WOPID])
);
GO

CREATE TABLE [tblWorkOrder] (
    [ValueAmount] decimal(18,4) NULL,
    [ActgSyncDateTime] datetime NULL,
    [WOSyncQB] bit NULL DEFAULT 1,
    [WOQBTxnID] nvarchar(255) NULL,
    [WODocNo] int NULL,
    [WOTranType] int NULL,
    [WOID] int IDENTITY(1,1) NOT NULL,
    [WODate] datetime NULL,
    [WODueDate] datetime NULL,
    [WOFinishedDate] datetime NULL,
    [WOItemID] int NULL,
    [WOQtyOrdered] decimal(18,4) NULL,
    [WOQtyProduced] decimal(18,4) NULL,
    [WODateCreated] datetime NULL,
    [WOLastModified] datetime NULL,
    [WOCreatedBy] nvarchar(255) NULL,
    [WOModifiedBy] nvarchar(255) NULL,
    [WOMemo] nvarchar(max) NULL,
    [WONotes] nvarchar(max) NULL,
    [WOStatus] int NULL,
    [WOLastLocID] int NULL,
    [WOClass] int NULL,
    [DocStatusId] int NULL,
    [WOLastStepId] int NULL,
    [Revision] smallint NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblWorkOrder] PRIMARY KEY ([WOID])
);
GO

CREATE TABLE [Term] (
    [NCTermID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [AccountID] int NULL,
    [AccountsPayID] int NULL,
    [TermType] int NULL,
    [DiscountPct] decimal(18,4) NULL,
    [StdDueDays] smallint NULL,
    [StdDiscountDays] smallint NULL,
    [DayOfMonthDue] smallint NULL,
    [DueNextMonthDays] smallint NULL,
    [DiscountDayOfMonth] smallint NULL,
    [QBTermType] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    CONSTRAINT [PK_Term] PRIMARY KEY ([NCTermID])
);
GO

CREATE TABLE [User] (
    [NCUserID] int IDENTITY(1,1) NOT NULL,
    [Username] nvarchar(50) NULL,
    [UserCreated] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [DateTimeModified] datetime NULL,
    [RoleId] int NULL,
    [UserGroupId] int NULL,
    [Salutation] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [MiddleName] nvarchar(255) NULL,
    [LastName] nvarchar(255) NULL,
    [Addr1] nvarchar(255) NULL,
    [Addr2] nvarchar(255) NULL,
    [Addr3] nvarchar(255) NULL,
    [Addr4] nvarchar(255) NULL,
    [City] nvarchar(255) NULL,
    [State] nvarchar(255) NULL,
    [Zip] nvarchar(255) NULL,
    [Country] nvarchar(255) NULL,
    [Email] nvarchar(200) NULL,
    [Phone] nvarchar(50) NULL,
    [AltPhone] nvarchar(50) NULL,
    [Fax] nvarchar(50) NULL,
    [SalesRepID] int NULL,
    [EmpId] int NULL,
    [TimeZoneId] int NULL,
    [Position] nvarchar(50) NULL,
    [IsSyncing] bit NULL DEFAULT 0,
    [LocationFilterJson] nvarchar(max) NULL,
    [SalesRepFilterJson] nvarchar(max) NULL,
    [EmailIntegrationSettingsJson] nvarchar(max) NULL,
    [EmailIntType] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [Prefs] nvarchar(max) NULL,
    [Password] nvarchar(255) NULL,
    [EmailStartSyncDateTime] datetime NULL,
    [LastEmailSyncDateTime] datetime NULL,
    CONSTRAINT [PK_User] PRIMARY KEY ([NCUserID])
);
GO

CREATE TABLE [UserGroup] (
    [Name] nvarchar(50) NULL,
    [UserCreated] nvarchar(255) NULL,
    [DateTimeCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [DateTimeModified] datetime NULL,
    [UserListJson] nvarchar(max) NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_UserGroup] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Vendor] (
    [NCVendorID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [ListID] nvarchar(255) NULL,
    [Addr1] nvarchar(255) NULL,
    [Addr2] nvarchar(255) NULL,
    [Addr3] nvarchar(255) NULL,
    [Addr4] nvarchar(255) NULL,
    [City] nvarchar(255) NULL,
    [State] nvarchar(255) NULL,
    [Zip] nvarchar(255) NULL,
    [Country] nvarchar(255) NULL,
    [Salutation] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [MiddleName] nvarchar(255) NULL,
    [LastName] nvarchar(255) NULL,
    [CompanyName] nvarchar(41) NULL,
    [NameOnCheck] nvarchar(41) NULL,
    [AccountNumber] nvarchar(99) NULL,
    [Notes] nvarchar(4000) NULL,
    [Type] int NULL,
    [TermsRef] int NULL,
    [CreditLimit] decimal(18,4) NULL,
    [TaxID] nvarchar(25) NULL,
    [TenNineNineEligible] bit NULL DEFAULT 0,
    [ProxyID] int NULL,
    [AccountPayable] int NULL,
    [Currency] int NULL,
    [UserCreated] nvarchar(255) NULL,
    [TimeCreated] datetime NULL,
    [UserLastModified] nvarchar(255) NULL,
    [TimeModified] datetime NULL,
    [EditSequence] nvarchar(255) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [IsActive] bit NULL DEFAULT 1,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    [Phone] nvarchar(255) NULL,
    [AltPhone] nvarchar(255) NULL,
    [Fax] nvarchar(255) NULL,
    [Email] nvarchar(255) NULL,
    [Contact] nvarchar(255) NULL,
    [AltContact] nvarchar(255) NULL,
    [Website] nvarchar(255) NULL,
    CONSTRAINT [PK_Vendor] PRIMARY KEY ([NCVendorID])
);
GO

CREATE TABLE [VendorType] (
    [NCVendorTypeID] int IDENTITY(1,1) NOT NULL,
    [TimeCreated] datetime NULL,
    [TimeModified] datetime NULL,
    [FullName] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [ListID] nvarchar(50) NULL,
    [EditSequence] nvarchar(50) NULL,
    [SyncQB] bit NULL DEFAULT 1,
    [Parent] nvarchar(255) NULL,
    [ParentID] int NULL,
    [SubLevel] int NULL,
    [Description] nvarchar(max) NULL,
    [ProxyRef] int NULL,
    [PrefVendorRef] int NULL,
    [Price] decimal(18,4) NULL,
    CONSTRAINT [PK_VendorType] PRIMARY KEY ([NCVendorTypeID])
);
GO

CREATE TABLE [tblSalesOrderItemLoc] (
    [SOILCustomerID] int NULL,
    [SOILKitQuantity] int NULL,
    [SOILCntr] int IDENTITY(1,1) NOT NULL,
    [SOILSOID] int NULL,
    [SOILSOTranTypeID] int NULL,
    [SOILSOIItemID] int NULL,
    [SOILSOIDisplayOrder] int NULL,
    [SOILSOIDShipDate] datetime NULL,
    [SOILAddSeqNo] int NULL,
    [SOILQuantity] decimal(18,4) NULL,
    [SOILShipped] decimal(18,4) NULL,
    [SOILItemID] int NULL,
    [SOILDisplayOrder] smallint NULL,
    [SOILShipToID] int NULL,
    [SOILShipDate] datetime NULL,
    CONSTRAINT [PK_tblSalesOrderItemLoc] PRIMARY KEY ([SOILCntr])
);
GO

CREATE TABLE [tblSalesOrderItemDate] (
    [SOIDCntr] int IDENTITY(1,1) NOT NULL,
    [SOIDSOID] int NULL,
    [SOIDSOTranTypeID] int NULL,
    [SOIDSOIDisplayOrder] int NULL,
    [SOIDSOIItemID] int NULL,
    [SOIDShipDate] datetime NULL,
    [Quantity] decimal(18,4) NULL,
    [PromiseDate] datetime NULL,
    CONSTRAINT [PK_tblSalesOrderItemDate] PRIMARY KEY ([SOIDCntr])
);
GO

CREATE TABLE [tblSalesOrderShipDate] (
    [SOIDQuantity] decimal(18,4) NULL,
    [SOIDShipDate] datetime NULL,
    [SOIDCntr] int IDENTITY(1,1) NOT NULL,
    [SOIDSOID] int NULL,
    [SOIDSOTranTypeID] int NULL,
    [SOIDSOIItemID] int NULL,
    [SOIDSOIDisplayOrder] int NULL,
    [PromiseDate] datetime NULL,
    [Quantity] decimal(18,4) NULL,
    [NCCustom1] nvarchar(255) NULL,
    [NCCustom2] nvarchar(255) NULL,
    [NCCustom3] nvarchar(255) NULL,
    [NCCustom4] nvarchar(255) NULL,
    [NCCustom5] nvarchar(255) NULL,
    CONSTRAINT [PK_tblSalesOrderShipDate] PRIMARY KEY ([SOIDCntr])
);
GO

CREATE TABLE [tblSalesOrderItemRFQ] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [SOID] int NULL,
    [SOTranTypeID] int NULL,
    [SOIDisplayOrder] int NULL,
    [ItemID] int NULL,
    [VendorID] int NULL,
    [POID] int NULL,
    [POTranTypeID] int NULL,
    [Quantity] decimal(18,4) NULL,
    [Price] decimal(18,4) NULL,
    [DateTimeCreated] datetime NULL,
    CONSTRAINT [PK_tblSalesOrderItemRFQ] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [tblMRO] (
    [MROID] int NOT NULL,
    [MROTranType] int NULL,
    [MRODate] datetime NULL,
    [MROLocationID] int NULL,
    [MRODescription] nvarchar(max) NULL,
    [DocStatusId] int NULL,
    [MROUserCreated] nvarchar(255) NULL,
    [MRODateCreated] datetime NULL,
    [MROUserLastModified] nvarchar(255) NULL,
    [MROLastModified] datetime NULL,
    CONSTRAINT [PK_tblMRO] PRIMARY KEY ([MROID])
);
GO

CREATE TABLE [tblMROItem] (
    [MROICntr] int IDENTITY(1,1) NOT NULL,
    [MROIID] int NULL,
    [MROITranType] int NULL,
    [MROIDisplayOrder] smallint NULL,
    [MROIItemID] int NULL,
    [MROIDescription] nvarchar(max) NULL,
    [MROIQuantity] decimal(18,4) NULL,
    [MROIUOMID] int NULL,
    [MROIConversionRate] decimal(18,4) NULL,
    [MROIBinID] int NULL,
    CONSTRAINT [PK_tblMROItem] PRIMARY KEY ([MROICntr])
);
GO

CREATE TABLE [tblMRS] (
    [MRSID] int NOT NULL,
    [MRSTranType] int NULL,
    [MRSDate] datetime NULL,
    [MRSLocationID] int NULL,
    [MRSDescription] nvarchar(max) NULL,
    [DocStatusId] int NULL,
    [MRSUserCreated] nvarchar(255) NULL,
    [MRSDateCreated] datetime NULL,
    [MRSUserLastModified] nvarchar(255) NULL,
    [MRSLastModified] datetime NULL,
    CONSTRAINT [PK_tblMRS] PRIMARY KEY ([MRSID])
);
GO

CREATE TABLE [tblMRSItem] (
    [MRSICntr] int IDENTITY(1,1) NOT NULL,
    [MRSIID] int NULL,
    [MRSITranType] int NULL,
    [MRSIDisplayOrder] smallint NULL,
    [MRSIItemID] int NULL,
    [MRSIDescription] nvarchar(max) NULL,
    [MRSIQuantity] decimal(18,4) NULL,
    [MRSIUOMID] int NULL,
    [MRSIConversionRate] decimal(18,4) NULL,
    [MRSIBinID] int NULL,
    CONSTRAINT [PK_tblMRSItem] PRIMARY KEY ([MRSICntr])
);
GO

CREATE TABLE [tblNCItemSubLedger] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ItemID] int NULL,
    [LocID] int NULL,
    [BinID] int NULL,
    [LotSer] nvarchar(255) NULL,
    [DocNo] int NULL,
    [TranType] int NULL,
    [TxnDate] datetime NULL,
    [Quantity] decimal(18,4) NULL,
    [ValueAmount] decimal(18,4) NULL,
    CONSTRAINT [PK_tblNCItemSubLedger] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [tblAssignProcess] (
    [APCounter] int IDENTITY(1,1) NOT NULL,
    [APTranTypeID] int NULL,
    [APDocNo] int NULL,
    [APLineNo] int NULL,
    [APDateTimeCreated] datetime NULL,
    [APDateTimeModified] datetime NULL,
    CONSTRAINT [PK_tblAssignProcess] PRIMARY KEY ([APCounter])
);
GO

CREATE TABLE [refChartAppMenu] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ChartId] int NULL,
    [MenuId] int NULL,
    [DisplayOrder] int NULL,
    CONSTRAINT [PK_refChartAppMenu] PRIMARY KEY ([Id])
);
GO

-- the saved list and form layouts (FenneNix SavedLayoutService)
CREATE TABLE [SavedLayout] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [RecordType] int NULL,
    [LayoutType] int NULL,
    [ParentType] int NULL,
    [Name] nvarchar(255) NULL,
    [UserId] int NULL,
    [IsLastViewed] bit NULL DEFAULT 0,
    [IsActive] bit NULL DEFAULT 1,
    [LayoutJson] nvarchar(max) NULL,
    CONSTRAINT [PK_SavedLayout] PRIMARY KEY ([Id])
);
GO
