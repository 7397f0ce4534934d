-- Seed data the program reads before a user can do anything: reference tables, company preferences,
-- one company, one location (with its default bin), one role, one user and its login.
-- Synced lists (Currency, Term ...) are seeded with SyncQB = 1: the services read them only where SyncQB <> '0'.

-- refNCFieldType: one row per DataTypeEnum value (FenneNix.DataTypeEnum, ncString = 1 ...)
INSERT INTO [refNCFieldType] ([TypeID],[TypeName],[TypeControl],[SQLType],[RptFieldType],[DisplayName],[RptFieldFormat]) VALUES
(1,'ncString','TextBox','nvarchar(255)','String','Text',NULL),
(2,'ncDate','DatePicker','datetime','DateTime','Date','d'),
(3,'ncInt','TextBox','int','Int32','Whole Number','N0'),
(4,'ncCost','TextBox','decimal(18,4)','Decimal','Cost','N4'),
(5,'ncYesNo','CheckBox','bit','Boolean','Yes/No',NULL),
(6,'ncQuantity','TextBox','decimal(18,4)','Decimal','Quantity','N2'),
(7,'ncSelect','DropDownList','nvarchar(255)','String','Selection List',NULL),
(8,'ncPrice','TextBox','decimal(18,4)','Decimal','Price','N2'),
(9,'ncAmount','TextBox','decimal(18,4)','Decimal','Amount','N2'),
(10,'ncDatetime','DateTimePicker','datetime','DateTime','Date and Time','g'),
(11,'ncMemo','TextArea','nvarchar(max)','String','Memo',NULL),
(12,'ncImage','Image','nvarchar(255)','String','Image',NULL),
(13,'ncPassword','Password','nvarchar(255)','String','Password',NULL),
(14,'ncEmail','Email','nvarchar(255)','String','Email',NULL),
(15,'ncPercent','TextBox','decimal(18,4)','Decimal','Percent','P2'),
(16,'ncUrl','Url','nvarchar(255)','String','Web Address',NULL);
GO

-- refTranType: the record types (FenneNix.RecordTypeEnum) that are documents or synced lists, in sync order
INSERT INTO [refTranType] ([TxnTypeID],[TxnTypeName],[TxnTypeQBName],[TxnTypeDisplayOrder],[TxnTypeActive],[ObjName],[IsTxn],[ListID],[ListName],[LineFactor],[LotFactor],[SyncQOrder],[RoleGroup],[NCTable],[ParentTxnTypeId]) VALUES
(1,'Adjustment','InventoryAdjustment',10,1,'Adjustment',1,0,NULL,1,1,210,'Warehouse','tblAdj',0),
(2,'Receiver','Bill',11,1,'Receiver',1,0,NULL,1,1,220,'Purchasing','tblBill',0),
(3,'Work Order','BuildAssembly',12,1,'WorkOrder',1,0,NULL,1,1,230,'Production','tblWorkOrder',0),
(4,'Shipping Document','Invoice',13,1,'ShipDoc',1,0,NULL,-1,-1,240,'Sales','tblShipDoc',0),
(5,'Transfer','Transfer',14,1,'Transfer',1,0,NULL,0,0,250,'Warehouse','tblTransfer',0),
(6,'Purchase Order','PurchaseOrder',15,1,'PurchaseOrder',1,0,NULL,0,0,200,'Purchasing','tblPO',0),
(7,'Sales Order','SalesOrder',16,1,'SalesOrder',1,0,NULL,0,0,190,'Sales','tblSalesOrder',0),
(8,'Vendor Return','VendorCredit',17,1,'VendorReturn',1,0,NULL,-1,-1,260,'Purchasing','tblBill',2),
(9,'Disassembly','BuildAssembly',18,1,'Disassembly',1,0,NULL,1,1,270,'Production','tblWorkOrder',3),
(10,'Customer Return','CreditMemo',19,1,'CustomerReturn',1,0,NULL,1,1,280,'Sales','tblShipDoc',4),
(13,'Quote','Estimate',20,1,'Quote',1,0,NULL,0,0,180,'Sales','tblSalesOrder',7),
(21,'Value Adjustment','InventoryAdjustment',21,1,'ValueAdjustment',1,0,NULL,0,0,290,'Warehouse','tblValAdj',0),
(22,'Count','InventoryAdjustment',22,1,'Count',1,0,NULL,1,1,300,'Warehouse','tblCount',0),
(100,'Item','Item',30,1,'Item',0,100,'Items',0,0,60,'Lists','ItemInventory',0),
(120,'Customer','Customer',31,1,'Customer',0,120,'Customers',0,0,70,'Lists','Customer',0),
(130,'Vendor','Vendor',32,1,'Vendor',0,130,'Vendors',0,0,80,'Lists','Vendor',0),
(170,'Currency','Currency',33,1,'Currency',0,170,'Currencies',0,0,10,'Lists','Currency',0),
(190,'Term','StandardTerms',34,1,'Term',0,190,'Terms',0,0,20,'Lists','Term',0),
(200,'Payment Method','PaymentMethod',35,1,'PaymentMethod',0,200,'Payment Methods',0,0,30,'Lists','PaymentMethod',0),
(250,'Ship Method','ShipMethod',36,1,'ShipMethod',0,250,'Ship Methods',0,0,40,'Lists','ShipMethod',0),
(270,'Discount','ItemDiscount',37,1,'Discount',0,270,'Discounts',0,0,55,'Lists','ItemDiscount',0),
(280,'Price Level','PriceLevel',38,1,'PriceLevel',0,280,'Price Levels',0,0,65,'Lists','tblPriceLevel',0),
(320,'Sales Tax Code','SalesTaxCode',39,1,'SalesTaxCode',0,320,'Sales Tax Codes',0,0,45,'Lists','SalesTaxCode',0),
(350,'Account','Account',40,1,'Account',0,350,'Accounts',0,0,5,'Lists','Account',0),
(370,'Sales Rep','SalesRep',41,1,'SalesRep',0,370,'Sales Reps',0,0,50,'Lists','SalesRep',0),
(380,'Class','Class',42,1,'Class',0,380,'Classes',0,0,15,'Lists','Class',0),
(390,'Item Sales Tax','ItemSalesTax',43,1,'ItemSalesTax',0,390,'Item Sales Taxes',0,0,47,'Lists','ItemSalesTax',0),
(640,'Repair Order','SalesOrder',23,1,'RepairOrder',1,0,NULL,0,0,310,'Sales','tblRepairOrder',0),
(660,'Payment','ReceivePayment',24,1,'Payment',1,0,NULL,0,0,320,'Sales','Payment',0),
(670,'Refund','Check',25,1,'Refund',1,0,NULL,0,0,330,'Sales','Payment',660);
GO

-- document statuses: refDocStatusType (FenneNix.StatusTypeEnum), what each applies to, and the editable
-- status list per document type (tblRMAStatus; DisplayOrder 1 = the status a new document starts in)
INSERT INTO [refDocStatusType] ([Id],[Name],[Description],[CanReplicate],[IsClosed],[IsSystem],[DisplayOrder],[IsActive]) VALUES
(10,'Open',NULL,1,0,1,0,1),(4,'Waiting',NULL,1,0,1,1,1),(5,'Ready',NULL,1,0,1,2,1),(6,'In Production',NULL,0,0,1,3,1),(7,'Finished',NULL,0,1,1,4,1),(8,'History',NULL,0,1,1,5,1),
(100,'Processing',NULL,1,0,1,10,1),(200,'Credit Hold',NULL,1,0,1,20,1),(300,'Payment Pending',NULL,1,0,1,30,1),(310,'Released',NULL,1,0,1,31,1),
(400,'Approved',NULL,1,0,1,40,1),(410,'Picked',NULL,0,0,1,41,1),(450,'Presented',NULL,1,0,1,45,1),(460,'Pending Return',NULL,1,0,1,46,1),
(480,'Sent',NULL,1,0,1,48,1),(490,'In Transit',NULL,0,0,1,49,1),(530,'Shipped',NULL,0,1,1,53,1),(540,'Returned',NULL,0,1,1,54,1),
(550,'Received',NULL,0,1,1,55,1),(595,'Voided',NULL,0,1,1,59,1),(600,'Closed',NULL,0,1,1,60,1),(610,'Closed Lost',NULL,0,1,1,61,1),(620,'Closed Won',NULL,0,1,1,62,1);
GO
INSERT INTO [refDocStatusAppliesTo] ([DocStatusTypeId],[AppliesToTranTypeId]) VALUES
(100,7),(200,7),(300,7),(400,7),(410,7),(595,7),(600,7),
(100,13),(600,13),
(10,6),(100,6),(310,6),(480,6),(490,6),(550,6),(595,6),(600,6),
(100,4),(530,4),(595,4),
(450,10),(460,10),(540,10),(595,10),
(100,2),(550,2),(595,2),
(100,8),(550,8),(595,8),
(4,3),(5,3),(6,3),(7,3),(8,3),
(4,9),(5,9),(6,9),(7,9),(8,9),
(100,640),(600,640),
(100,500),(610,500),(620,500),
(100,1),(600,1),(100,5),(490,5),(600,5),(100,21),(600,21),(100,22),(600,22);
GO
INSERT INTO [tblRMAStatus] ([Name],[CreatedBy],[CreatedDateTime],[ModifiedBy],[ModifiedDateTime],[IsActive],[DisplayOrder],[TranTypeId],[StatusTypeId],[IsSystem])
SELECT S.[Name], 'System', GETDATE(), 'System', GETDATE(), 1,
       CASE WHEN S.[Id] IN (100, 4, 450) THEN 1 ELSE 2 END, A.[AppliesToTranTypeId], S.[Id], 1
FROM [refDocStatusAppliesTo] A INNER JOIN [refDocStatusType] S ON S.[Id] = A.[DocStatusTypeId]
ORDER BY A.[AppliesToTranTypeId], S.[Id];
GO
-- a purchase order cloned (purchaseorderController.saveclone) is saved in the status of type Unspecified (StatusTypeEnum)
INSERT INTO [refDocStatusType] ([Id],[Name],[Description],[CanReplicate],[IsClosed],[IsSystem],[DisplayOrder],[IsActive]) VALUES (1010,'Unspecified',NULL,1,0,1,101,1);
INSERT INTO [refDocStatusAppliesTo] ([DocStatusTypeId],[AppliesToTranTypeId]) VALUES (1010,6);
INSERT INTO [tblRMAStatus] ([Name],[CreatedBy],[CreatedDateTime],[ModifiedBy],[ModifiedDateTime],[IsActive],[DisplayOrder],[TranTypeId],[StatusTypeId],[IsSystem])
SELECT S.[Name], 'System', GETDATE(), 'System', GETDATE(), 1, 2, 6, S.[Id], 1 FROM [refDocStatusType] S WHERE S.[Id] = 1010;
GO
-- a ship doc on terms paid before shipping waits for its payment and is picked once paid (shipDocService.UpdateStatus)
INSERT INTO [refDocStatusAppliesTo] ([DocStatusTypeId],[AppliesToTranTypeId]) VALUES (300,4),(410,4);
INSERT INTO [tblRMAStatus] ([Name],[CreatedBy],[CreatedDateTime],[ModifiedBy],[ModifiedDateTime],[IsActive],[DisplayOrder],[TranTypeId],[StatusTypeId],[IsSystem])
SELECT S.[Name], 'System', GETDATE(), 'System', GETDATE(), 1, 2, 4, S.[Id], 1 FROM [refDocStatusType] S WHERE S.[Id] IN (300, 410);
GO
-- a quote closes won (converted to a sales order, QuoteService/SalesOrderBase) or lost
INSERT INTO [refDocStatusAppliesTo] ([DocStatusTypeId],[AppliesToTranTypeId]) VALUES (610,13),(620,13);
INSERT INTO [tblRMAStatus] ([Name],[CreatedBy],[CreatedDateTime],[ModifiedBy],[ModifiedDateTime],[IsActive],[DisplayOrder],[TranTypeId],[StatusTypeId],[IsSystem])
SELECT S.[Name], 'System', GETDATE(), 'System', GETDATE(), 1, 2, 13, S.[Id], 1 FROM [refDocStatusType] S WHERE S.[Id] IN (610, 620) ORDER BY S.[Id];
GO
-- a repair order is approved before its components are allocated and its linked documents made (RepairOrder.CanProcess)
INSERT INTO [refDocStatusAppliesTo] ([DocStatusTypeId],[AppliesToTranTypeId]) VALUES (400,640);
INSERT INTO [tblRMAStatus] ([Name],[CreatedBy],[CreatedDateTime],[ModifiedBy],[ModifiedDateTime],[IsActive],[DisplayOrder],[TranTypeId],[StatusTypeId],[IsSystem])
SELECT S.[Name], 'System', GETDATE(), 'System', GETDATE(), 1, 2, 640, S.[Id], 1 FROM [refDocStatusType] S WHERE S.[Id] = 400;
-- a ship doc a fulfilment batch fills starts picked (ShipDocService.CreateFromFulfillmentSO)
INSERT INTO [refDocStatusAppliesTo] ([DocStatusTypeId],[AppliesToTranTypeId]) VALUES (410,4);
INSERT INTO [tblRMAStatus] ([Name],[CreatedBy],[CreatedDateTime],[ModifiedBy],[ModifiedDateTime],[IsActive],[DisplayOrder],[TranTypeId],[StatusTypeId],[IsSystem])
SELECT S.[Name], 'System', GETDATE(), 'System', GETDATE(), 1, 2, 4, S.[Id], 1 FROM [refDocStatusType] S WHERE S.[Id] = 410;
GO
-- a request for quotes of a quote or sales order (QuoteRFQ, 25) starts Processing (QuoteRFQService.CreateFromSalesOrderBase:
-- DocStatusService.LoadDefault, DisplayOrder 1), is sent, and closed (its editor's StatusRef: QuoteRFQEditModel.LoadLookupLists)
INSERT INTO [refDocStatusAppliesTo] ([DocStatusTypeId],[AppliesToTranTypeId]) VALUES (100,25),(480,25),(600,25);
INSERT INTO [tblRMAStatus] ([Name],[CreatedBy],[CreatedDateTime],[ModifiedBy],[ModifiedDateTime],[IsActive],[DisplayOrder],[TranTypeId],[StatusTypeId],[IsSystem])
SELECT S.[Name], 'System', GETDATE(), 'System', GETDATE(), 1, CASE WHEN S.[Id] = 100 THEN 1 ELSE 2 END, 25, S.[Id], 1 FROM [refDocStatusType] S WHERE S.[Id] IN (100, 480, 600) ORDER BY S.[Id];
GO

-- small fixed lists
INSERT INTO [refPaymentType] ([PaymentTypeID],[PaymentType]) VALUES (1,'Cash'),(2,'Check'),(3,'Credit Card'),(4,'Electronic Transfer'),(5,'Other');
GO
INSERT INTO [refPriceLevelType] ([PriceLevelTypeID],[PriceLevelTypeName],[Description],[IsVendorPrice]) VALUES
(10,'Company Wide','Every price raised or lowered by the rate',0),
(20,'Customer Discount','Customer discount off the base price',0),
(30,'Customer Markup','Customer markup over the base price',0),
(40,'Customer Item Price','A fixed price per item',0),
(50,'Item Markup','A markup per item',0),
(60,'Volume Discount','Discount by quantity breaks',0),
(70,'Add On Prices','An add-on price per item',0),
(80,'Customer Item Discount','A discount per item',0),
(90,'Currency Price','A price per item in the level''s currency',0),
(100,'Customer Item By Percentage','A percentage per item',0),
(110,'Customer Pricing Group','A group of price levels',0),
(120,'Customer Stacked Percentages','Percentages applied in turn',0),
(130,'Volume Discount By Price','A price by quantity breaks',0),
(140,'Vendor Discount','Vendor cost per item',1);
UPDATE [refPriceLevelType] SET [EntityPriceType] = CASE WHEN [IsVendorPrice] = 1 THEN 2 ELSE 0 END;   -- PriceLevelEntityTypeEnum: Customer, Item, Vendor
GO
-- the repair types of the RMA type page (FenneNix.RepairTypeEnum) and the carriers of the carrier-account page (ShippingCarrierType)
INSERT INTO [refRepairType] ([ID],[Name]) VALUES (1,'Repair'),(2,'Return and repair for customer'),(3,'Return and repair for stock'),(4,'Return and replace'),(5,'Internal');
GO
INSERT INTO [ShippingCarrier] ([Name]) VALUES ('FedEx');
INSERT INTO [ShippingCarrier] ([Name]) VALUES ('UPS');
INSERT INTO [ShippingCarrier] ([Name]) VALUES ('USPS');
INSERT INTO [ShippingCarrier] ([Name]) VALUES ('Canada Post');
GO
-- one account a carrier the estimator rates (ShippingRateEstimator: FedEx, UPS, USPS), for the carrier stand-in its servers point at
INSERT INTO [ShippingCarrierAccount] ([Nickname],[ShippingCarrierID],[Username],[Password],[AccessKey],[DeveloperKey],[AccountNumber],[MeterNumber],[IsDefault],[IsResidential],[IsActive],[CreatedBy],[CreatedDate]) VALUES
('FedEx',1,'elvodex','elvodex',NULL,'elvodex-key','510087000','118000000',0,0,1,'System',GETDATE()),
('UPS',2,'elvodex','elvodex','elvodex-access','','A1B2C3','',1,0,1,'System',GETDATE()),
('USPS',3,'ELVODEX01','',NULL,NULL,'',NULL,0,0,1,'System',GETDATE());
GO
INSERT INTO [refTermType] ([ID],[Name],[Desc],[displayorder]) VALUES (1,'Standard','Due a number of days after the invoice',1),(2,'Date Driven','Due on a day of the month',2);
GO
INSERT INTO [refTimeZone] ([Id],[Name],[UseDaylightTime],[GmtAdjustment]) VALUES
(1,'(GMT-10:00) Hawaii',0,-10),(2,'(GMT-09:00) Alaska',1,-9),(3,'(GMT-08:00) Pacific Time (US & Canada)',1,-8),
(4,'(GMT-07:00) Arizona',0,-7),(5,'(GMT-07:00) Mountain Time (US & Canada)',1,-7),(6,'(GMT-06:00) Central Time (US & Canada)',1,-6),
(7,'(GMT-05:00) Eastern Time (US & Canada)',1,-5),(8,'(GMT-04:00) Atlantic Time (Canada)',1,-4),(9,'(GMT) Greenwich Mean Time',0,0),
(10,'(GMT+01:00) Central European Time',1,1),(11,'(GMT+02:00) Eastern European Time',1,2),(12,'(GMT+05:30) India',0,5),
(13,'(GMT+08:00) China',0,8),(14,'(GMT+09:00) Japan',0,9),(15,'(GMT+10:00) Sydney',1,10);
GO
INSERT INTO [tblCountry] ([CountryID],[Country]) VALUES ('US','United States'),('CA','Canada'),('MX','Mexico'),('GB','United Kingdom'),('AU','Australia'),('DE','Germany'),('FR','France');
GO
INSERT INTO [tblStates] ([StateID],[State],[StateCountryID]) VALUES
('AL','Alabama','US'),('AK','Alaska','US'),('AZ','Arizona','US'),('AR','Arkansas','US'),('CA','California','US'),('CO','Colorado','US'),
('CT','Connecticut','US'),('DE','Delaware','US'),('DC','District of Columbia','US'),('FL','Florida','US'),('GA','Georgia','US'),('HI','Hawaii','US'),
('ID','Idaho','US'),('IL','Illinois','US'),('IN','Indiana','US'),('IA','Iowa','US'),('KS','Kansas','US'),('KY','Kentucky','US'),('LA','Louisiana','US'),
('ME','Maine','US'),('MD','Maryland','US'),('MA','Massachusetts','US'),('MI','Michigan','US'),('MN','Minnesota','US'),('MS','Mississippi','US'),
('MO','Missouri','US'),('MT','Montana','US'),('NE','Nebraska','US'),('NV','Nevada','US'),('NH','New Hampshire','US'),('NJ','New Jersey','US'),
('NM','New Mexico','US'),('NY','New York','US'),('NC','North Carolina','US'),('ND','North Dakota','US'),('OH','Ohio','US'),('OK','Oklahoma','US'),
('OR','Oregon','US'),('PA','Pennsylvania','US'),('RI','Rhode Island','US'),('SC','South Carolina','US'),('SD','South Dakota','US'),('TN','Tennessee','US'),
('TX','Texas','US'),('UT','Utah','US'),('VT','Vermont','US'),('VA','Virginia','US'),('WA','Washington','US'),('WV','West Virginia','US'),
('WI','Wisconsin','US'),('WY','Wyoming','US');
GO
INSERT INTO [AccountType] ([NCAccountTypeID],[AccountType],[DisplayOrder],[Visible]) VALUES
('AccountsPayable','AccountsPayable',1,1),('AccountsReceivable','AccountsReceivable',2,1),('Bank','Bank',3,1),('CostOfGoodsSold','CostOfGoodsSold',4,1),('CreditCard','CreditCard',5,1),('Equity','Equity',6,1),
('Expense','Expense',7,1),('FixedAsset','FixedAsset',8,1),('Income','Income',9,1),('LongTermLiability','LongTermLiability',10,1),('OtherAsset','OtherAsset',11,1),('OtherCurrentAsset','OtherCurrentAsset',12,1),
('OtherCurrentLiability','OtherCurrentLiability',13,1),('OtherExpense','OtherExpense',14,1),('OtherIncome','OtherIncome',15,1),('NonPosting','NonPosting',16,1);
GO

-- company preferences: the schema version the updater writes (PriteNex/DatabaseUpdaterClass.cs) and the defaults the pages read
INSERT INTO [CompanyPreference] ([PreferenceName],[PreferenceValue],[ShowDialog],[DateTimeModified],[PreferenceTextValue]) VALUES
('ELVODEX_Version','7.1.3',0,GETDATE(),NULL),
('QtyDecimal','2',0,GETDATE(),NULL),
('PriceDecimal','2',0,GETDATE(),NULL),
('CostDecimal','2',0,GETDATE(),NULL),
('EnableUOMSets','0',0,GETDATE(),NULL),
('EnableFX','0',0,GETDATE(),NULL),
('AllowNegInv','0',0,GETDATE(),NULL),
('RMA_In_Avail','1',0,GETDATE(),NULL),
('InTran_In_Avail','1',0,GETDATE(),NULL),
('MonthEndYear','12',0,GETDATE(),NULL),
('DisableProductionMenu','0',0,GETDATE(),NULL),
('BOMPrimaryUOMId','2',0,GETDATE(),NULL),
-- the carrier servers ShippingRateEstimator reads (UPS/FedEx/USPS), pointed at the carrier stand-in deploy/start.sh runs
('UPSAPIServer','http://127.0.0.1:19596/ups/Rate',0,GETDATE(),NULL),
('UPSAPITimeServer','http://127.0.0.1:19596/ups/TimeInTransit',0,GETDATE(),NULL),
('FedExAPIServer','http://127.0.0.1:19596/fedex/web-services',0,GETDATE(),NULL),
('USPSAPIServer','http://127.0.0.1:19596/usps/ShippingAPI.dll',0,GETDATE(),NULL);
GO
-- each preference the company preference pages show, with the value the program takes when it is not set (the pages
-- show it instead of a blank, which SavePrefs cannot save); text preferences without a default stay unset
INSERT INTO [CompanyPreference] ([PreferenceName],[PreferenceValue],[ShowDialog],[DateTimeModified],[PreferenceTextValue]) VALUES
('StandardCostInHomeCurrency','0',0,GETDATE(),NULL),
('IncludeCurrentMonthIn12MonthTrailing','0',0,GETDATE(),NULL),
('ServerUtcOffset','0',0,GETDATE(),NULL),
('IgnoreSecurityEscapeString','0',0,GETDATE(),NULL),
('PrintSuiteOnSeperateLine','1',0,GETDATE(),NULL),
('UpdateKitPrice','0',0,GETDATE(),NULL),
('AllowEditGroup','0',0,GETDATE(),NULL),
('CascadeAccounts','0',0,GETDATE(),NULL),
('NewItemsTrackLots','0',0,GETDATE(),NULL),
('AllowDuplicateUPCs','0',0,GETDATE(),NULL),
('GetNextItemOrderByTableID','0',0,GETDATE(),NULL),
('EnableKitRules','0',0,GETDATE(),NULL),
('AllowPercentageForBOMComponents','0',0,GETDATE(),NULL),
('ManageMultipleBarcodePerItemMeasureQty','0',0,GETDATE(),NULL),
('EnableMultiplePromiseDatesPO','0',0,GETDATE(),NULL),
('LimitItemsByVendor','0',0,GETDATE(),NULL),
('CreateShipDocForDropShipPO','0',0,GETDATE(),NULL),
('POAutoFillOnReceive','1',0,GETDATE(),NULL),
('DenyReceivingMoreThanOrdered','0',0,GETDATE(),NULL),
('UpdatePurchaseCost','0',0,GETDATE(),NULL),
('WarnProcess','0',0,GETDATE(),NULL),
('AVReq','0',0,GETDATE(),NULL),
('CCXXXX','0',0,GETDATE(),NULL),
('Gateway_TestMode','0',0,GETDATE(),NULL),
('AOM_ScanGS1','0',0,GETDATE(),NULL),
('AOM_RecognizeScan','0',0,GETDATE(),NULL),
('AOM_ShipOrder_AutoScan','0',0,GETDATE(),NULL),
('AOM_ShipOrder_AutoFill','0',0,GETDATE(),NULL),
('AOM_ShipOrder_AutoFillItem','0',0,GETDATE(),NULL),
('AOM_ShipOrder_HideAvailableButton','0',0,GETDATE(),NULL),
('AOM_ReceiveOrder_AutoScann','0',0,GETDATE(),NULL),
('AOM_ReceiveOrder_SeekItem','0',0,GETDATE(),NULL),
('AOM_ReceiveOrder_ScanBin','0',0,GETDATE(),NULL),
('AOM_Count_AutoScan','0',0,GETDATE(),NULL),
('AOM_Count_AutoCheck','0',0,GETDATE(),NULL),
('AOM_Count_HideCurrentQty','0',0,GETDATE(),NULL),
('AOM_WHS_AutoScan','0',0,GETDATE(),NULL),
('AOM_WHS_ClearCache','0',0,GETDATE(),NULL),
('ROQBAssignInvNo','0',0,GETDATE(),NULL),
('ROOnlyShowSoldSerials','0',0,GETDATE(),NULL),
('UniqueCustPO','0',0,GETDATE(),NULL),
('WarnCreditLimit','0',0,GETDATE(),NULL),
('DoNotAllowBO','0',0,GETDATE(),NULL),
('SOEnableMultipleShipDates','0',0,GETDATE(),NULL),
('PreventDuplicateAccountNo','0',0,GETDATE(),NULL),
('RoundingOption','0',0,GETDATE(),NULL),
('RoundUpTo','0',0,GETDATE(),NULL),
('RoundingAddDeduct','0',0,GETDATE(),NULL),
('RoundingAddDeductDir','1',0,GETDATE(),NULL),
('SORFQEnabled','0',0,GETDATE(),NULL),
('LimitItemsByCustomerNo','0',0,GETDATE(),NULL),
('UseLastCustomerPrice','0',0,GETDATE(),NULL),
('UseMarkupAsStandard','0',0,GETDATE(),NULL),
('KitPricing','0',0,GETDATE(),NULL),
('MoveAttFromQOtoSO','0',0,GETDATE(),NULL),
('EnforceShipMethod','0',0,GETDATE(),NULL),
('AutoAllocateWOOnCreate','0',0,GETDATE(),NULL),
('WarnFinishIfUnallocated','0',0,GETDATE(),NULL),
('ChangeWOStatusToReadyWhenAllocated','1',0,GETDATE(),NULL),
('AutoFillBOMInst','1',0,GETDATE(),NULL),
('CheckAvailableOnWOPick','0',0,GETDATE(),NULL),
('DenyMoreThanOrdered','0',0,GETDATE(),NULL),
('DenyMoreThanOrderedAllowNewLines','0',0,GETDATE(),NULL),
('ShipDocKitsDenyPartial','0',0,GETDATE(),NULL),
('AutoFillBOShip','1',0,GETDATE(),NULL),
('DontAddToExistingShipDocs','1',0,GETDATE(),NULL),
('NextWO','1',0,GETDATE(),NULL),
('NextPO','1',0,GETDATE(),NULL),
('NextBill','1',0,GETDATE(),NULL),
('NextAdj','1',0,GETDATE(),NULL),
('NextDis','1',0,GETDATE(),NULL),
('NextCM','1',0,GETDATE(),NULL),
('NextTxf','1',0,GETDATE(),NULL),
('NextSO','1',0,GETDATE(),NULL),
('NextSD','1',0,GETDATE(),NULL),
('NextCR','1',0,GETDATE(),NULL),
('NextQuote','1',0,GETDATE(),NULL),
('ShowLotSerExpiry','0',0,GETDATE(),NULL),
('ShowLotSerPartOf','0',0,GETDATE(),NULL),
('IncrementDupLotSer','0',0,GETDATE(),NULL),
('UpdatePaymentDateOnCapture','0',0,GETDATE(),NULL),
('DefaultExpiryDays','0',0,GETDATE(),NULL),
('GetNextLotOrderByTableID','1',0,GETDATE(),NULL),
('AllowDupLots','0',0,GETDATE(),NULL),
('WarnLotSerDuplicated','0',0,GETDATE(),NULL),
('BlockAdjLotDups','0',0,GETDATE(),NULL),
('AllowIntraItemDupSer','1',0,GETDATE(),NULL),
('IncrementByOne','2',0,GETDATE(),NULL),
('ScanGS1Barcodes','0',0,GETDATE(),NULL),
('ActivityDueDateDaysToAdd','0',0,GETDATE(),NULL),
('ActivitySendEmailOnCreate','1',0,GETDATE(),NULL),
('ActivitySetAlarmOnCreate','0',0,GETDATE(),NULL),
('ActivityReminderMinsToAdd','15',0,GETDATE(),NULL),
('EnableCalendarEvents','1',0,GETDATE(),NULL),
('UseEncryptedPasswords','0',0,GETDATE(),NULL),
('QBVer','US',0,GETDATE(),NULL),
('UseCustTaxCodes','0',0,GETDATE(),NULL),
('BlockPaymentsFromQB','0',0,GETDATE(),NULL),
('SaveRecAsReceipt','0',0,GETDATE(),NULL),
('InvoiceSendMethod','0',0,GETDATE(),NULL);
GO

-- the card gateway types PaymentGatewayTypeEnum names (the gateway page's list), and one gateway whose Emulator URL is the
-- Authorize.Net stand-in deploy/start.sh runs (merchant login / key the stand-in accepts)
INSERT INTO [Gateway] ([ID],[Gateway]) VALUES (1,'Authorize.Net'),(6,'PayflowPro'),(7,'USAePay'),(61,'QuickBooks Merchant Services'),(67,'BluePay');
GO
INSERT INTO [Gateways] ([Nickname],[GatewayID],[APIKey],[Username],[Password],[EmulatorURL],[EmailReceipts],[IsDefault],[UseForeignCurrencyAmount],[DefaultTranType],[IsActive])
VALUES ('Cards (local stand-in)',1,'secret','merchant','secret','http://127.0.0.1:19590/gateway/transact.dll',0,0,0,3,1);
GO

-- the company, its home currency, base unit of measure, one location with its default bin; its e-mail setting names the
-- SMTP stand-in deploy/start.sh runs (port 19525) and a user (EmailSender sends from it; Mono's SmtpClient needs one), the
-- password as EmailSender reads it (CryptoHelper.EncryptData of "smtp-stand-in" with EmailSender's key)
-- its id is SystemConsts.CompanyId (4), by which the form templates (TemplateProcessorModel) and the shipping estimator load it
SET IDENTITY_INSERT [Company] ON;
INSERT INTO [Company] ([NCCompanyID],[CompanyName],[SmtpPort],[SmtpHost],[SmtpUserName],[SmtpPassword],[SmtpUseSSL],[DefaultFromEmail],[Addr1],[Addr2],[Addr3],[City],[State],[PostalCode],[Country],[Phone],[Fax],[Email],[SyncQB],[CompanyLogo],[Website],[IsAwsHosted])
VALUES (4,'ELVODEX Sample Company',19525,'127.0.0.1','admin@elvodex.local','bUjUHHn3vR00rR4HLB9al8JQlJCR/z7Zxs223QP1zrg=',0,'admin@elvodex.local','1 Main Street',NULL,NULL,'Springfield','IL','62701','US','555-0100',NULL,'admin@elvodex.local',1,NULL,NULL,0);
SET IDENTITY_INSERT [Company] OFF;
GO
-- the company's QuickBooks connection (the tray connector): the order source sync jobs are queued for (master TenantApp 1)
INSERT INTO [OrderSource] ([Name],[AppTypeId],[AppTenantId],[AppId],[IsDefault],[IsActive],[TimeCreated]) VALUES ('QuickBooks',3,1,1,0,1,GETDATE());
GO
INSERT INTO [Currency] ([TimeCreated],[TimeModified],[Name],[ExchangeRate],[Symbol],[Code],[IsActive],[ListID],[EditSequence],[SyncQB])
VALUES (GETDATE(),GETDATE(),'US Dollar',1,'$','USD',1,NULL,NULL,1);
GO
INSERT INTO [tblUnitOfMeasure] ([UOMMeasure],[UOMDateModified],[UOMShort],[UOMActive],[UOMIsDateTime],[IsActive]) VALUES ('Each',GETDATE(),'ea',1,0,1);
-- the time unit of production steps (UOMIsDateTime: the unit's length in minutes, 0 for a unit that is no time; AssemblyItemService
-- gives a new BOM's step the hour, the step editor offers the time units and preselects BOMPrimaryUOMId)
INSERT INTO [tblUnitOfMeasure] ([UOMMeasure],[UOMDateModified],[UOMShort],[UOMActive],[UOMIsDateTime],[IsActive]) VALUES ('Hour',GETDATE(),'hr',1,60,1);
GO
-- one record of each setup list (profile/e edits them): a term, a manufacturer, a user group, a production step, an FOB,
-- a sales tax code, a ship method, a payment method, a package type, a problem code, a warranty type, an RMA type, a lead status, an employee,
-- a sales rep, a vendor type, a customer type, a class, an item sales tax, a UOM set
INSERT INTO [Term] ([Name],[StdDueDays],[TermType],[QBTermType],[IsActive],[SyncQB]) VALUES ('Net 30',30,1,1,1,1);
INSERT INTO [Term] ([Name],[StdDueDays],[TermType],[QBTermType],[IsActive],[SyncQB]) VALUES ('Paid in Advance',0,2,1,1,1); -- paid up front: its documents carry their payments and refunds (TermPayTypeEnum)
INSERT INTO [Manufacturers] ([Manufacturer],[IsActive]) VALUES ('Acme Tools',1);
INSERT INTO [UserGroup] ([Name],[IsActive]) VALUES ('Warehouse',1);
INSERT INTO [tblProcess] ([ProcessID],[ProcessName],[LocationID],[IsActive]) VALUES (1,'Assembly',10,1);
INSERT INTO [FOB] ([FOB],[IsActive]) VALUES ('Origin',1);
INSERT INTO [SalesTaxCode] ([Name],[IsTaxable],[IsActive],[SyncQB]) VALUES ('Tax',1,1,1); -- QuickBooks' taxable code: the order's item sales tax applies
INSERT INTO [ShipMethod] ([Name],[IsActive],[SyncQB]) VALUES ('UPS Ground',1,1);
INSERT INTO [PaymentMethod] ([Name],[IsActive],[SyncQB]) VALUES ('Check',1,1);
INSERT INTO [PackageType] ([Name],[IsActive]) VALUES ('Box',1);
INSERT INTO [tblProblemCode] ([Name],[IsActive]) VALUES ('Damaged',1);
INSERT INTO [tblWarrantyType] ([Name],[IsActive]) VALUES ('Standard',1);
INSERT INTO [tblRMAType] ([Name],[RepairTypeID],[IsActive]) VALUES ('Return',4,1);   -- repair type 4, return and replace: a customer's repair order line
INSERT INTO [LeadStatus] ([Name],[IsActive]) VALUES ('New',1);
INSERT INTO [Employee] ([Name],[FirstName],[LastName],[IsActive],[SyncQB]) VALUES ('Pat Smith','Pat','Smith',1,1);
-- a sales rep is named after the record it links (SalesRepService.Save: listTypeID that record's type, uniqueId its id) and a
-- name is one rep's only: the seeded rep links an employee of its own (450, EmployeeOrOtherName), Pat Smith is left to link
INSERT INTO [Employee] ([Name],[FirstName],[LastName],[IsActive],[SyncQB]) VALUES ('Lee Jones','Lee','Jones',1,1);
INSERT INTO [SalesRep] ([Name],[Initial],[listTypeID],[uniqueId],[IsActive],[SyncQB]) VALUES ('Lee Jones','LJ',450,2,1,1);
INSERT INTO [VendorType] ([Name],[FullName],[IsActive],[SyncQB]) VALUES ('Supplier','Supplier',1,1);
INSERT INTO [CustomerType] ([Name],[FullName],[IsActive],[SyncQB]) VALUES ('Retail','Retail',1,1);
INSERT INTO [Class] ([Name],[FullName],[IsActive],[SyncQB]) VALUES ('General','General',1,1);
INSERT INTO [ItemSalesTax] ([Name],[TaxRate],[IsActive],[SyncQB]) VALUES ('State Tax',0.0625,1,1); -- 6.25%: percents are kept as fractions (FormParsingHelper, SalesTaxCode.CalcTargetSalesTax)
INSERT INTO [tblUOMSet] ([Name],[UomId],[IsActive]) VALUES ('Each',1,1);
GO
-- the activity types: one system-defined type of each kind ActivityTypeEnum names (ActivityType.Type, column ActivityEnum),
-- which activities (TypeRef) and alerts (ActivityTypeRef) are given
INSERT INTO [ActivityType] ([ActivityEnum],[Name],[IsSystemDefined],[Subject],[IsActive],[UserCreated],[TimeCreated]) VALUES
(1,'Event',1,NULL,1,'System',GETDATE()),(2,'Task',1,NULL,1,'System',GETDATE()),(3,'Email',1,NULL,1,'System',GETDATE()),
(4,'Log',1,NULL,1,'System',GETDATE()),(5,'Note',1,NULL,1,'System',GETDATE()),(6,'Telephone',1,NULL,1,'System',GETDATE());
GO
-- the activity statuses a new task (SystemConsts.ActivityOpen, 1) and a new event, log or note (ActivityClosed, 2) are given
-- (ActivityBaseHelper.ApplyRules), which a task's save reads its IsClosed from
INSERT INTO [ActivityStatus] ([IsClosed],[Name],[IsSystemDefined],[IsActive],[UserCreated],[TimeCreated]) VALUES
(0,'Open',1,1,'System',GETDATE()),(1,'Closed',1,1,'System',GETDATE());
GO
-- the main location is id SystemConsts.DefaultLocation (10): a new step's and count's location, a work order's, ship doc's
-- or reorder's fallback, the one LocationService keeps from deletion
SET IDENTITY_INSERT [tblLocations] ON;
INSERT INTO [tblLocations] ([LocID],[LocLocation],[LocCreateDate],[LocModifiedDate],[LocAddr1],[LocCity],[LocState],[LocZip],[LocCountry],[LocActive],[LocAvailable],[Notes],[IsActive])
VALUES (10,'Main Warehouse',GETDATE(),GETDATE(),'1 Main Street','Springfield','IL','62701','US',1,1,NULL,1);
SET IDENTITY_INSERT [tblLocations] OFF;
GO
INSERT INTO [tblBin] ([BinName],[LocID],[IsActive],[IsDefault],[IsAvailable]) VALUES ('Default',10,1,1,1);
GO
-- item groups (tblMakeUseType; ItemType = FenneNix.ItemTypeEnum): group 1 is the style-matrix group (SystemConsts.StyleItemGroupId,
-- hidden), then the default group of each item type: the item page adds an item from its group, ItemGroupService keeps one default a type
INSERT INTO [tblMakeUseType] ([MakeUseTypeName],[FullName],[MakeUseTypeShort],[ItemType],[IsDefault],[UnitOfMeasureID],[SaleUOMID],[SaleFactor],[PurchasesUOMID],[PurchaseFactor],[UseUOMID],[UseFactor],[IsSold],[IsPurchased],[IsUsed],[IsUIHidden],[IsActive],[CreatedBy],[CreatedDateTime]) VALUES
('Style','Style','STY',10,0,1,1,1,1,1,1,1,1,1,1,1,1,'System',GETDATE()),
('Parts','Parts','PRT',10,1,1,1,1,1,1,1,1,1,1,1,0,1,'System',GETDATE()),
('Services','Services','SRV',20,1,1,1,1,1,1,1,1,1,1,0,0,1,'System',GETDATE()),
('Jobs','Jobs','JOB',25,1,1,1,1,1,1,1,1,1,0,0,0,1,'System',GETDATE()),
('Non-inventory parts','Non-inventory parts','NIP',30,1,1,1,1,1,1,1,1,1,1,1,0,1,'System',GETDATE()),
('Other charges','Other charges','OTH',40,1,1,1,1,1,1,1,1,1,1,0,0,1,'System',GETDATE()),
('Assemblies','Assemblies','ASM',45,1,1,1,1,1,1,1,1,1,0,1,0,1,'System',GETDATE()),
('Kits','Kits','KIT',70,1,1,1,1,1,1,1,1,1,0,0,0,1,'System',GETDATE());
GO

-- custom-field slots: columns NCCustom1..5 of each table; QBField NULL = free slot
INSERT INTO [refCustomFieldTables] ([TableId],[TableName],[TableDisplay],[IsActive],[AutoFillFrom],[FillType],[CanCopyFrom],[CanBeQBMapped],[CustomFields],[CanShowCustomFields]) VALUES
(1,'ItemInventory','Items',1,NULL,0,0,0,5,1),
(2,'Customer','Customers',1,NULL,0,0,0,5,1),
(3,'Vendor','Vendors',1,NULL,0,0,0,5,1),
(4,'Contact','Contacts',1,NULL,0,0,0,5,1),
(5,'Employee','Employees',1,NULL,0,0,0,5,1),
(6,'tblLocations','Locations',1,NULL,0,0,0,5,1),
(7,'tblSalesOrder','Sales Orders',1,NULL,0,0,0,5,1),
(8,'tblSalesOrderItem','Sales Order Lines',1,NULL,0,1,0,5,1),
(9,'tblSalesOrderShipDate','Sales Order Ship Dates',1,NULL,0,0,0,5,1),
(10,'tblPO','Purchase Orders',1,NULL,0,0,0,5,1),
(11,'tblPOItem','Purchase Order Lines',1,NULL,0,1,0,5,1),
(12,'tblShipDoc','Shipping Documents',1,NULL,0,0,0,5,1),
(13,'tblShipDocItem','Shipping Document Lines',1,NULL,0,1,0,5,1),
(14,'tblBill','Receivers',1,NULL,0,0,0,5,1),
(15,'tblBillItem','Receiver Lines',1,NULL,0,1,0,5,1),
(16,'tblAdj','Adjustments',1,NULL,0,0,0,5,1),
(17,'tblAdjItem','Adjustment Lines',1,NULL,0,1,0,5,1),
(18,'tblTransfer','Transfers',1,NULL,0,0,0,5,1),
(19,'tblTransferItem','Transfer Lines',1,NULL,0,1,0,5,1),
(20,'tblValAdj','Value Adjustments',1,NULL,0,0,0,5,1),
(21,'tblValAdjItem','Value Adjustment Lines',1,NULL,0,1,0,5,1),
(22,'tblWorkOrder','Work Orders',1,NULL,0,0,0,5,1),
(23,'tblWOComponent','Work Order Components',1,NULL,0,0,0,5,1),
(24,'tblRepairOrder','Repair Orders',1,NULL,0,0,0,5,1),
(25,'tblRepairOrderItem','Repair Order Lines',1,NULL,0,1,0,5,1),
(26,'tblItem_LotSer','Lots and Serial Numbers',1,NULL,0,0,0,5,1),
(27,'tblCount','Counts',1,NULL,0,0,0,5,1),
(28,'tblCountItem','Count Lines',1,NULL,0,1,0,5,1);
GO

INSERT INTO [refCustomFields] ([DateTimeModified],[NCTable],[NCField],[QBField],[NCFieldTypeID],[FieldSize],[AllowNegative],[IsRequired]) VALUES
(GETDATE(),'ItemInventory','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'ItemInventory','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'ItemInventory','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'ItemInventory','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'ItemInventory','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'Customer','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'Customer','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'Customer','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'Customer','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'Customer','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'Vendor','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'Vendor','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'Vendor','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'Vendor','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'Vendor','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'Contact','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'Contact','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'Contact','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'Contact','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'Contact','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'Employee','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'Employee','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'Employee','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'Employee','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'Employee','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblLocations','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblLocations','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblLocations','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblLocations','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblLocations','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrder','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrder','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrder','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrder','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrder','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderItem','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderItem','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderItem','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderItem','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderItem','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderShipDate','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderShipDate','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderShipDate','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderShipDate','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblSalesOrderShipDate','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblPO','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblPO','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblPO','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblPO','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblPO','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblPOItem','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblPOItem','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblPOItem','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblPOItem','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblPOItem','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblShipDoc','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblShipDoc','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblShipDoc','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblShipDoc','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblShipDoc','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblShipDocItem','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblShipDocItem','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblShipDocItem','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblShipDocItem','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblShipDocItem','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblBill','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblBill','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblBill','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblBill','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblBill','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblBillItem','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblBillItem','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblBillItem','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblBillItem','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblBillItem','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblAdj','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblAdj','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblAdj','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblAdj','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblAdj','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblAdjItem','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblAdjItem','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblAdjItem','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblAdjItem','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblAdjItem','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblTransfer','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblTransfer','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblTransfer','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblTransfer','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblTransfer','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblTransferItem','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblTransferItem','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblTransferItem','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblTransferItem','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblTransferItem','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblValAdj','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblValAdj','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblValAdj','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblValAdj','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblValAdj','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblValAdjItem','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblValAdjItem','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblValAdjItem','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblValAdjItem','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblValAdjItem','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblWorkOrder','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblWorkOrder','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblWorkOrder','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblWorkOrder','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblWorkOrder','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblWOComponent','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblWOComponent','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblWOComponent','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblWOComponent','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblWOComponent','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrder','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrder','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrder','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrder','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrder','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrderItem','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrderItem','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrderItem','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrderItem','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblRepairOrderItem','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblItem_LotSer','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblItem_LotSer','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblItem_LotSer','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblItem_LotSer','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblItem_LotSer','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblCount','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblCount','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblCount','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblCount','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblCount','NCCustom5',NULL,1,50,0,0),
(GETDATE(),'tblCountItem','NCCustom1',NULL,1,50,0,0),
(GETDATE(),'tblCountItem','NCCustom2',NULL,1,50,0,0),
(GETDATE(),'tblCountItem','NCCustom3',NULL,1,50,0,0),
(GETDATE(),'tblCountItem','NCCustom4',NULL,1,50,0,0),
(GETDATE(),'tblCountItem','NCCustom5',NULL,1,50,0,0);
GO

-- the application's pages and menus (ELVODEX.MenuConst ids): top-level groups (MenuTypeId 1), list pages (2) and edit / detail pages (3)
INSERT INTO [refAppMenu] ([Id],[Uri],[Caption],[Description],[ParentId],[IsCustom],[ImageUri],[DisplayOrder],[RecordTypeId],[SubGrouping],[InActive],[IsPublic],[IsDetailPage],[MenuTypeId]) VALUES
(1,'/','Home',NULL,NULL,0,NULL,1,0,NULL,0,0,0,1),
(3,'/sales','Sales',NULL,NULL,0,NULL,2,0,NULL,0,0,0,1),
(4,'/purchasing','Purchasing',NULL,NULL,0,NULL,3,0,NULL,0,0,0,1),
(5,'/production','Production',NULL,NULL,0,NULL,4,0,NULL,0,0,0,1),
(6,'/warehouse','Warehouse',NULL,NULL,0,NULL,5,0,NULL,0,0,0,1),
(7,'/reports','Reports',NULL,NULL,0,NULL,6,0,NULL,0,0,0,1),
(9,'/companypref','Admin',NULL,NULL,0,NULL,7,0,NULL,0,0,0,1),
(10,'/profile','Profile',NULL,NULL,0,NULL,8,0,NULL,0,0,0,1),
(19,'/vendor/edit','Vendor Edit',NULL,4,0,NULL,1,130,NULL,0,0,1,3),
(50,'/vendor/Details','Vendor Detail',NULL,4,0,NULL,2,130,NULL,0,0,1,3),
(41,'/lists/fl/ProductionCenter','Production Center',NULL,5,0,NULL,1,400,'OpenList',0,0,0,2),
(43,'/companypref/company','Companyinfo',NULL,9,0,NULL,1,0,NULL,0,0,0,2),
(44,'/companypref','Preferences',NULL,9,0,NULL,2,0,NULL,0,0,0,2),
(45,'/customfield','Custom Fields',NULL,9,0,NULL,3,701,NULL,0,0,0,2),
(51,'/customer','Customer',NULL,3,0,NULL,1,120,'OpenList',0,0,0,2),
(52,'/customer/edit','Customer Edit',NULL,3,0,NULL,2,120,NULL,0,0,1,3),
(53,'/customer/Details','Customer Detail',NULL,3,0,NULL,3,120,NULL,0,0,1,3),
(54,'/lead','Lead',NULL,3,0,NULL,4,500,'OpenList',0,0,0,2),
(55,'/lead/edit','Lead Edit',NULL,3,0,NULL,5,500,NULL,0,0,1,3),
(56,'/lead/Details','Lead Detail',NULL,3,0,NULL,6,500,NULL,0,0,1,3),
(57,'/item','Item',NULL,6,0,NULL,1,100,'OpenList',0,0,1,3),
(58,'/item/Add','Item Edit',NULL,6,0,NULL,2,100,NULL,0,0,1,3),
(59,'/item/Details','Item Detail',NULL,6,0,NULL,3,100,NULL,0,0,1,3),
(63,'/location','Location',NULL,6,0,NULL,4,150,'OpenList',0,0,0,2),
(64,'/location/edit','Location Edit',NULL,6,0,NULL,5,150,NULL,0,0,1,3),
(65,'/location/Details','Location Detail',NULL,6,0,NULL,6,150,NULL,0,0,1,3),
(66,'/import','Import',NULL,9,0,NULL,4,750,NULL,0,0,0,2),
(67,'/quote','Quote',NULL,3,0,NULL,7,13,'OpenList',0,0,0,2),
(68,'/quote/edit','Quote Edit',NULL,3,0,NULL,8,13,NULL,0,0,1,3),
(69,'/quote/Details','Quote Display',NULL,3,0,NULL,9,13,NULL,0,0,1,3),
(70,'/role','Role',NULL,9,0,NULL,5,800,'OpenList',0,0,0,2),
(71,'/role/edit','Role Edit',NULL,9,0,NULL,6,800,NULL,0,0,1,3),
(72,'/salesorder','Salesorder',NULL,3,0,NULL,10,7,'OpenList',0,0,0,2),
(73,'/salesorder/Add','Salesorder Edit',NULL,3,0,NULL,11,7,NULL,0,0,1,3),
(74,'/salesorder/Details','Salesorder Display',NULL,3,0,NULL,12,7,NULL,0,0,1,3),
(75,'/purchaseorder','Purchaseorder',NULL,4,0,NULL,3,6,'OpenList',0,0,0,2),
(76,'/purchaseorder/Add','Purchaseorder Edit',NULL,4,0,NULL,4,6,NULL,0,0,1,3),
(77,'/purchaseorder/Details','Purchaseorder Detail',NULL,4,0,NULL,5,6,NULL,0,0,1,3),
(80,'/lists/fl/Currency','Currency',NULL,9,0,NULL,7,170,'OpenList',0,0,0,2),
(82,'/workorder','Workorder',NULL,5,0,NULL,2,3,'OpenList',0,0,0,2),
(83,'/workorder/Add','Workorder Edit',NULL,5,0,NULL,3,3,NULL,0,0,1,3),
(84,'/workorder/Details','Workorder Detail',NULL,5,0,NULL,4,3,NULL,0,0,1,3),
(85,'/disassembly','Disassembly',NULL,5,0,NULL,5,9,'OpenList',0,0,0,2),
(86,'/disassembly/Add','Disassembly Edit',NULL,5,0,NULL,6,9,NULL,0,0,1,3),
(87,'/disassembly/Details','Disassembly Detail',NULL,5,0,NULL,7,9,NULL,0,0,1,3),
(88,'/user','User',NULL,9,0,NULL,8,470,'OpenList',0,0,0,2),
(89,'/user/edit','User Edit',NULL,9,0,NULL,9,470,NULL,0,0,1,3),
(90,'/shipdoc','Shipdoc',NULL,3,0,NULL,13,4,'OpenList',0,0,0,2),
(91,'/shipdoc/Add','Shipdoc Edit',NULL,3,0,NULL,14,4,NULL,0,0,1,3),
(92,'/shipdoc/Details','Shipdoc Detail',NULL,3,0,NULL,15,4,NULL,0,0,1,3),
(93,'/customerreturn','Customerreturn',NULL,3,0,NULL,16,10,'OpenList',0,0,0,2),
(94,'/customerreturn/Add','Customer Return Edit',NULL,3,0,NULL,17,10,NULL,0,0,1,3),
(95,'/customerreturn/Details','Customer Return Detail',NULL,3,0,NULL,18,10,NULL,0,0,1,3),
(96,'/lists/fl/Receiver','Receiver',NULL,4,0,NULL,6,2,'OpenList',0,0,0,2),
(97,'/receiver/Add','Receiver Edit',NULL,4,0,NULL,7,2,NULL,0,0,1,3),
(98,'/receiver/Details','Receiver Detail',NULL,4,0,NULL,8,2,NULL,0,0,1,3),
(99,'/vendorreturn','Vendorreturn',NULL,4,0,NULL,9,8,'OpenList',0,0,0,2),
(100,'/vendorreturn/Add','Vendorreturn Edit',NULL,4,0,NULL,10,8,NULL,0,0,1,3),
(101,'/vendorreturn/Details','Vendorreturn Detail',NULL,4,0,NULL,11,8,NULL,0,0,1,3),
(102,'/adjustment','Adjustment',NULL,6,0,NULL,7,1,'OpenList',0,0,0,2),
(103,'/adjustment/edit','Adjustment Edit',NULL,6,0,NULL,8,1,NULL,0,0,1,3),
(104,'/adjustment/Details','Adjustment Detail',NULL,6,0,NULL,9,1,NULL,0,0,1,3),
(105,'/count','Count',NULL,6,0,NULL,10,22,'OpenList',0,0,0,2),
(106,'/count/edit','Count Edit',NULL,6,0,NULL,11,22,NULL,0,0,1,3),
(107,'/count/Details','Count Detail',NULL,6,0,NULL,12,22,NULL,0,0,1,3),
(108,'/activity','Activity',NULL,3,0,NULL,19,1050,'OpenList',0,0,0,2),
(109,'/contact','Contact',NULL,3,0,NULL,20,122,'OpenList',0,0,0,2),
(123,'/contact/edit','Contact Edit',NULL,3,0,NULL,21,122,NULL,0,0,1,3),
(124,'/contact/Details','Contact Details',NULL,3,0,NULL,22,122,NULL,0,0,1,3),
(125,'/bom','Kit Edit',NULL,5,0,NULL,8,0,NULL,0,0,1,3),
(126,'/bom','Bom',NULL,5,0,NULL,9,140,'OpenList',0,0,0,2),
(127,'/bom/Detail','Bom Edit',NULL,5,0,NULL,10,140,NULL,0,0,1,3),
(140,'/bom/Detail','Bom Detail',NULL,5,0,NULL,11,140,NULL,0,0,1,3),
(142,'/lists/fl/UOMSet','Unit of Measure Sets',NULL,6,0,NULL,13,162,NULL,0,0,0,2),
(143,'/import','Create Import',NULL,9,0,NULL,10,0,NULL,0,0,0,2),
(150,'/emailedittemplate','Emailtempalte',NULL,9,0,NULL,11,0,NULL,0,0,0,2),
(151,'/formtemplate','Fromtemplate',NULL,9,0,NULL,12,0,NULL,0,0,0,2),
(152,'/emailedittemplate','Emailtempalte Edit',NULL,9,0,NULL,13,0,NULL,0,0,1,3),
(153,'/formtemplate','Fromtemplate Edit',NULL,9,0,NULL,14,0,NULL,0,0,1,3),
(155,'/lists/fl/SalesOrderLineItem','Salesorderitemline',NULL,3,0,NULL,23,0,NULL,0,0,1,3),
(156,'/lists/fl/ShipDocLineItem','Shipdocitemline',NULL,3,0,NULL,24,0,NULL,0,0,1,3),
(157,'/salesorder','Shipping Estimator',NULL,3,0,NULL,25,0,NULL,0,0,0,2), -- the estimator is no page: it estimates an order's shipping (shippingrates/GetRates takes the sales doc open in the session)
(158,'/lists/fl/PurchaseOrderLineItem','Purchaseorderline',NULL,4,0,NULL,12,0,NULL,0,0,1,3),
(159,'/lists/fl/ReceiverLineItem','Receiverline',NULL,4,0,NULL,13,0,NULL,0,0,1,3),
(160,'/lists/fl/AdjustmentLineItem','Adjustmentitemline',NULL,6,0,NULL,14,0,NULL,0,0,1,3),
(161,'/lists/fl/WorkOrderComponent','Workordercomponentline',NULL,5,0,NULL,12,0,NULL,0,0,1,3),
(163,'/lists/fl/DocStatus','Document Statuses',NULL,9,0,NULL,15,630,'OpenList',0,0,0,2),
(165,'/reports/ViewReport','Report View',NULL,7,0,NULL,1,0,NULL,0,0,0,2),
(166,'/reports/CustomizeReport','Report Customize',NULL,7,0,NULL,2,0,NULL,0,0,0,2),
(167,'/reports/NewReport','Report New',NULL,7,0,NULL,3,0,NULL,0,0,0,2),
(171,'/transfer/edit','Transfer Edit',NULL,6,0,NULL,15,5,NULL,0,0,1,3),
(172,'/lists/fl/Transfer','Transfer Details',NULL,6,0,NULL,16,5,NULL,0,0,1,3),
(173,'/lists/fl/TransferLineItem','Transferitemline',NULL,6,0,NULL,17,0,NULL,0,0,1,3),
(175,'/companypref/ecommerce','Ecommerceintegration',NULL,9,0,NULL,16,0,NULL,0,0,0,2),
(176,'/companypref/ecommerce','Ecommerceintegration Edit',NULL,9,0,NULL,17,0,NULL,0,0,1,3),
(177,'/companypref/ecommerce','Ecommerceintegration Carts',NULL,9,0,NULL,18,0,NULL,0,0,0,2),
(180,'/repairorder','Repairorder',NULL,3,0,NULL,26,640,'OpenList',0,0,0,2),
(181,'/repairorder/Add','Repairorder Edit',NULL,3,0,NULL,27,640,NULL,0,0,1,3),
(183,'/lists/fl/RepairOrderItemComponent','Repairordercomponentitem',NULL,5,0,NULL,13,0,NULL,0,0,1,3),
(185,'/emailint','Emailsettings',NULL,9,0,NULL,19,0,NULL,0,0,0,2),
(186,'/lists/ProfileList/ActivityType','Profile Activitytype',NULL,10,0,NULL,1,0,NULL,0,0,0,2),
(17,'/lists/ProfileList/Step','Profile Step',NULL,5,0,NULL,14,0,NULL,0,0,0,2),
(187,'/layouteditor','Layouteditor',NULL,9,0,NULL,20,0,NULL,0,0,0,2),
(188,'/layouteditor','Layouteditor Edit',NULL,9,0,NULL,21,0,NULL,0,0,1,3),
(190,'/lotorserial','Lotserial List',NULL,6,0,NULL,18,1100,'OpenList',0,0,0,2),
(191,'/lotorserial/edit','Lotserial Edit',NULL,6,0,NULL,19,1100,NULL,0,0,1,3),
(192,'/lotorserial/Details','Lotserial Details',NULL,6,0,NULL,20,1100,NULL,0,0,1,3),
(197,'/valueadjustment','Valueadjustment List',NULL,6,0,NULL,21,21,'OpenList',0,0,0,2),
(198,'/valueadjustment/edit','Valueadjustment Edit',NULL,6,0,NULL,22,21,NULL,0,0,1,3),
(199,'/valueadjustment/Details','Valueadjustment Details',NULL,6,0,NULL,23,21,NULL,0,0,1,3),
(200,'/lists/fl/ValueAdjustmentLineItem','Valueadjustmentitemline',NULL,6,0,NULL,24,0,NULL,0,0,1,3),
(201,'/companypref/shipping','Shippingintegration',NULL,9,0,NULL,22,0,NULL,0,0,0,2),
(202,'/lists/fl/Alert','Alert',NULL,9,0,NULL,23,0,NULL,0,0,0,2),
(203,'/lists/fl/Alert','Alert Edit Add',NULL,9,0,NULL,24,0,NULL,0,0,1,3),
(206,'/companypref/accounting','Accountingintegration',NULL,9,0,NULL,25,0,NULL,0,0,0,2),
(208,'/lists/fl/SyncJob','Syncjob',NULL,9,0,NULL,26,0,NULL,0,0,0,2),
(209,'/lists/fl/SyncQueue','Syncqueue',NULL,9,0,NULL,27,0,NULL,0,0,0,2),
(210,'/companypref/accounting','Accountingintegration Edit',NULL,9,0,NULL,28,0,NULL,0,0,1,3),
(212,'/companypref/ecommerce','Ecommerceintegration Jobs',NULL,9,0,NULL,29,0,NULL,0,0,0,2),
(215,'/reorderanalysis','Reorderanalysis',NULL,4,0,NULL,14,495,'OpenList',0,0,0,2),
(216,'/reorderanalysis','Reorderanalysis Edit',NULL,4,0,NULL,15,495,NULL,0,0,1,3),
(219,'/reorderanalysis/Details','Reorderanalysis Details',NULL,4,0,NULL,16,495,NULL,0,0,1,3),
(221,'/fulfillmentbatch','Fulfillmentbatch',NULL,3,0,NULL,28,20,'OpenList',0,0,0,2),
(222,'/fulfillmentbatch/Details','Fulfillmentbatch Details',NULL,3,0,NULL,29,20,NULL,0,0,1,3),
(223,'/fulfillmentbatch/edit','Fulfillmentbatch Edit',NULL,3,0,NULL,30,20,NULL,0,0,1,3),
(224,'/label','Labeltemplate',NULL,6,0,NULL,25,0,NULL,0,0,0,2),
(225,'/label','Labeltemplate Edit',NULL,6,0,NULL,26,0,NULL,0,0,1,3),
(228,'/companypref/printnode','Printnodeintegration',NULL,9,0,NULL,30,0,NULL,0,0,0,2);
GO
-- one administrator: role, user and the login the web application's sign-in page checks
-- (LoginService.Load(email) / IsPasswordValid: PasswordEncrypted = Password.ComputeSaltedHash(password, PasswordSalt));
-- the user is the company's administrator account, user id SystemConsts.AdminUserId (38), that the role, user, custom field
-- and preference pages let in
INSERT INTO [refRole] ([Name],[CreatedBy],[CreatedDate],[ModifiedBy],[ModifiedDate],[IsCustom],[Description],[JsonExceptions],[Type],[CanManageProfileLists],[CanEditActivityHistory],[IsActive])
VALUES ('Administrator','System',GETDATE(),'System',GETDATE(),0,'Full access to every page',NULL,470,1,1,1);
GO
SET IDENTITY_INSERT [User] ON;
INSERT INTO [User] ([NCUserID],[Username],[UserCreated],[DateTimeCreated],[UserLastModified],[DateTimeModified],[RoleId],[UserGroupId],[FirstName],[LastName],[Email],[TimeZoneId],[Position],[IsSyncing],[EmailIntType],[IsActive])
VALUES (38,'admin','System',GETDATE(),'System',GETDATE(),1,NULL,'Admin','User','admin@elvodex.local',6,'Administrator',0,0,1);
SET IDENTITY_INSERT [User] OFF;
GO
INSERT INTO [Login] ([UserTypeId],[UnqiueId],[Email],[PasswordEncrypted],[PasswordSalt],[FullName],[TimeZoneId],[IsActive],[CreatedDateTime],[LastModifiedDateTime],[ResetPasswordGuid],[ResetPassTimeStamp],[IsLocked],[LoginAttemptsFailed],[IsLoggedIn])
VALUES (470,38,'admin@elvodex.local','PSdl6uxtIlj9fiztAymE1nppJhLYxZ4PN/RxPwLj5D4=',12345,'Admin User',6,1,GETDATE(),GETDATE(),NULL,NULL,0,0,0);
GO

-- the default full-list layout of the setup lists (profile lists) that have a Name and no FullName, which NCListModel.SetListType
-- sorts on: terms, manufacturers, user groups, steps, FOBs, sales tax codes, ship methods, package types, problem codes,
-- warranty types, RMA types, price levels, lead statuses, item sales taxes, employees, style attributes; and of currencies, units
-- of measure, payment methods, item groups and sales reps, whose default (LayoutEditorModel.GetDefaultListLayout) gives no page size (no rows)
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(190,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(400,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(130,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),  -- vendors: NCListModel.SetAccountParameters sorts on FullName, which Vendor has not
(220,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(471,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(240,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(260,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(320,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(250,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(690,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(600,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(610,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(620,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(280,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(510,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(390,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(450,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(430,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(170,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(160,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(200,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(180,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(370,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}');
GO

-- the report designer's definitions (ReportGroupingService.BuildDataSources, NCReport): the groupings the reports page lists
-- (RoleGroup as the roles name them: General, Sales, Purchasing, Production, Warehouse), the data sources (IncludedTypes =
-- RecordTypeEnum values whose services give table and columns) and, per grouping, its sources in run order, each later one
-- joined to an earlier one ({TA} = the joined table, {FT} = the table it joins to)
INSERT INTO [refReportGrouping] ([Name],[DisplayOrder],[RoleGroup],[IsActive]) VALUES  -- Id 1..6 in this order
('Sales Orders',1,'Sales',1),('Purchase Orders',2,'Purchasing',1),('Shipments',3,'Warehouse',1),
('Items',4,'General',1),('Customers',5,'Sales',1),('Vendors',6,'Purchasing',1);
GO
INSERT INTO [refReportSource] ([Id],[Name],[IncludedTypes],[PointerSQL]) VALUES
(1,'Sales Orders','7',''),(2,'Sales Order Lines','1000',''),(3,'Purchase Orders','6',''),(4,'Purchase Order Lines','1040',''),
(5,'Shipments','4',''),(6,'Shipment Lines','1070',''),(7,'Items','100',''),(8,'Customers','120',''),(9,'Vendors','130','');
GO
INSERT INTO [refReportSourceGrouping] ([ReportGroupingId],[ReportSourceId],[JoinToSourceId],[CustomJoin],[RunOrder],[JoinType]) VALUES
(1,1,0,NULL,1,0),(1,2,1,'{TA}.[SOISOID] = {FT}.[SOID] AND {TA}.[SOISOTranTypeID] = {FT}.[SOTranTypeID]',2,1),
(2,3,0,NULL,1,0),(2,4,3,'{TA}.[POIPOID] = {FT}.[POID] AND {TA}.[POITranID] = {FT}.[POTranID]',2,1),
(3,5,0,NULL,1,0),(3,6,5,'{TA}.[SDISDID] = {FT}.[SDID] AND {TA}.[SDISDTranTypeID] = {FT}.[SDTranType]',2,1),
(4,7,0,NULL,1,0),(5,8,0,NULL,1,0),(6,9,0,NULL,1,0);
GO

-- the company's default full-list layout (SavedLayout, UserId 0, last viewed) of the document lists whose record type
-- LayoutEditorModel.GetDefaultListLayout / NCListModel.SetListType leave to their Name or FullName/IsActive default (the documents
-- have DocNo: number, customer or vendor (an order's item, a count's location, a transfer's locations), date, status, total;
-- the activities' full list is the CRM center's below)
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(7,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"CustomerRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"},{"DisplayOrder":5,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(13,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"CustomerRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"},{"DisplayOrder":5,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(4,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"CustomerRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"},{"DisplayOrder":5,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(10,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"CustomerRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"},{"DisplayOrder":5,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(8,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"VendorRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"},{"DisplayOrder":5,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(3,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"ItemRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(9,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"ItemRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(22,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"LocationRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(21,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"Date"},{"DisplayOrder":3,"PropertyName":"StatusRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(640,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"CustomerRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"},{"DisplayOrder":5,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(2,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"VendorRef.Name"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"},{"DisplayOrder":5,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(5,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"FromLocationRef.Name"},{"DisplayOrder":3,"PropertyName":"ToLocationRef.Name"},{"DisplayOrder":4,"PropertyName":"Date"},{"DisplayOrder":5,"PropertyName":"StatusRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(162,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(495,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1100,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"LotOrSerialNo"}],"Sorts":{"Fields":[{"PropertyName":"LotOrSerialNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(20,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Id"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(140,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Id"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(2480,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(2400,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Id"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}');
GO
-- the documents of a record as its details page lists them (lists/childList, layout type ChildList, parent type: LayoutEditorModel.
-- ApplySystemFiltersToList): a customer's sales orders and ship docs, an order's ship docs, a purchase order's receivers
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(7,6,120,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"Date"},{"DisplayOrder":3,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(4,6,120,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"Date"},{"DisplayOrder":3,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(4,6,7,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"Date"},{"DisplayOrder":3,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(2,6,6,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"Date"},{"DisplayOrder":3,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}');
GO
-- a ship doc's packages (its Package tab: lists/childList, layout type ChildList, parent type ShipDoc; Package has no Name,
-- FullName or IsActive for SetListType's default): those of ship docs (TranType), of the ship doc's number (NCListModel's parent filter)
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(695,6,4,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"PackageNo"},{"DisplayOrder":2,"PropertyName":"PackageTypeRef.Name"},{"DisplayOrder":3,"PropertyName":"TrackingNo"},{"DisplayOrder":4,"PropertyName":"Weight"}],"Sorts":{"Fields":[{"PropertyName":"PackageNo","Direction":"Asc"}]},"Filters":{"Fields":[{"PropertyName":"TranType","Operator":"ncEqualTo","FilterValueArray":"4","FieldType":"ncInt","IsHidden":true}]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}');
GO
-- a reorder analysis's suggestions as its details page lists them (lists/childList, parent ReorderAnalysis: its last run's items,
-- LayoutEditorModel.ApplySystemFiltersToList): its Items and Start ordering tabs; a repair order's lines (repairorder/ItemChildList, PopUp)
-- and its lines' problem codes (repairorder/CodeChildList, PopUp)
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(497,6,495,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"VendorRef.Name"},{"DisplayOrder":3,"PropertyName":"Available"},{"DisplayOrder":4,"PropertyName":"OnOrder"},{"DisplayOrder":5,"PropertyName":"Required"},{"DisplayOrder":6,"PropertyName":"ReorderPoint"},{"DisplayOrder":7,"PropertyName":"ReorderAmount"},{"DisplayOrder":8,"PropertyName":"MaxQty"},{"DisplayOrder":9,"PropertyName":"SuggestedOrderQuantity"},{"DisplayOrder":10,"PropertyName":"OrderQuantity"},{"DisplayOrder":11,"PropertyName":"Cost"},{"DisplayOrder":12,"PropertyName":"DocNo"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}'),
(494,6,495,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"VendorRef.Name"},{"DisplayOrder":3,"PropertyName":"Cost"},{"DisplayOrder":4,"PropertyName":"SuggestedOrderQuantity"},{"DisplayOrder":5,"PropertyName":"OrderQuantity"},{"DisplayOrder":6,"PropertyName":"DocNo"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}'),
(2350,37,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"LotOrSerialNo"},{"DisplayOrder":3,"PropertyName":"Quantity"},{"DisplayOrder":4,"PropertyName":"RMATypeRef.Name"},{"DisplayOrder":5,"PropertyName":"ReceivedDate"},{"DisplayOrder":6,"PropertyName":"ClosedDate"}],"Sorts":{"Fields":[{"PropertyName":"LineNo","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}'),
(2370,37,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ProblemCodeRef.Name"},{"DisplayOrder":2,"PropertyName":"Description"},{"DisplayOrder":3,"PropertyName":"Comments"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}');
GO

-- a work order's time entries (its Time entries tab: lists/childList, parent WorkOrder): who, step, start, end, hours, memo
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(1025,6,3,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"EmployeeOrVendorRef.Name"},{"DisplayOrder":2,"PropertyName":"LineNoOrStepId"},{"DisplayOrder":3,"PropertyName":"StartDate"},{"DisplayOrder":4,"PropertyName":"EndDate"},{"DisplayOrder":5,"PropertyName":"Hours"},{"DisplayOrder":6,"PropertyName":"Memo"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}');
GO

-- a quote's and a sales order's requests for quotes (their RFQ tab: lists/childList, parent Quote or SalesOrder,
-- LayoutEditor's INSELECT_QUOTE_RFQ / INSELECT_SO_RFQ): number, vendor, status, total
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(25,6,13,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"VendorRef.Name"},{"DisplayOrder":3,"PropertyName":"StatusRef.Name"},{"DisplayOrder":4,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}'),
(25,6,7,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"VendorRef.Name"},{"DisplayOrder":3,"PropertyName":"StatusRef.Name"},{"DisplayOrder":4,"PropertyName":"TotalAmount"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}');
GO

-- default list layouts of line-item lists: work order components (NCListModel.SetDefaultWorkOrderComponentParameters'
-- columns), transfer lines (LayoutEditorModel.GetDefaultListLayout's), repair order components and sales order lines (as the
-- purchase order lines' SetDefaultPurchaseOrderLineParameters, with the quantity filled, price and amount;
-- the purchase order lines' own, with the quantity received), which NCListModel.SetListType leaves to its FullName/IsActive
-- default; and of the document statuses (Name, no FullName)
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(1170,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"Description"},{"DisplayOrder":3,"PropertyName":"QuantityPer"},{"DisplayOrder":4,"PropertyName":"QuantityRequired"},{"DisplayOrder":5,"PropertyName":"Quantity"},{"DisplayOrder":6,"PropertyName":"UomRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"LineNo","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1095,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"Description"},{"DisplayOrder":3,"PropertyName":"Quantity"},{"DisplayOrder":4,"PropertyName":"UomRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"LineNo","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(2360,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"Description"},{"DisplayOrder":3,"PropertyName":"EstQuantity"},{"DisplayOrder":4,"PropertyName":"Quantity"},{"DisplayOrder":5,"PropertyName":"UomRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"LineNo","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1000,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"Description"},{"DisplayOrder":3,"PropertyName":"Quantity"},{"DisplayOrder":4,"PropertyName":"QuantityFilled"},{"DisplayOrder":5,"PropertyName":"UomRef.Name"},{"DisplayOrder":6,"PropertyName":"Price"},{"DisplayOrder":7,"PropertyName":"PriceExt"}],"Sorts":{"Fields":[{"PropertyName":"LineNo","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1040,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"Description"},{"DisplayOrder":3,"PropertyName":"Quantity"},{"DisplayOrder":4,"PropertyName":"QuantityFilled"},{"DisplayOrder":5,"PropertyName":"UomRef.Name"},{"DisplayOrder":6,"PropertyName":"Cost"},{"DisplayOrder":7,"PropertyName":"CostExt"}],"Sorts":{"Fields":[{"PropertyName":"LineNo","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(630,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"},{"DisplayOrder":2,"PropertyName":"RecordType"},{"DisplayOrder":3,"PropertyName":"StatusType"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}');
GO

-- default layouts of the lists the pages ask for by their own layout type and parent type (NCListModel.LoadListParameters,
-- else SetListType's FullName default, a column they lack): a customer's, lead's or vendor's addresses (address/ChildList,
-- Minimal), a kit's components (kit/ChildList, Default1), a location's bins (bins/ChildList, Embedded: a child list), an item's lots
-- (lotorserial/ChildList), the activities of a customer, lead, sales order, quote, purchase order or work order (activity/ChildList,
-- a child list), the CRM center's and the activity list's (FullList: the open ones, those related to no record too) and the
-- activity types' full list
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(121,33,120,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"},{"DisplayOrder":2,"PropertyName":"Addr1"},{"DisplayOrder":3,"PropertyName":"City"},{"DisplayOrder":4,"PropertyName":"State"},{"DisplayOrder":5,"PropertyName":"Zip"},{"DisplayOrder":6,"PropertyName":"IsPrimary"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(121,33,500,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"},{"DisplayOrder":2,"PropertyName":"Addr1"},{"DisplayOrder":3,"PropertyName":"City"},{"DisplayOrder":4,"PropertyName":"State"},{"DisplayOrder":5,"PropertyName":"Zip"},{"DisplayOrder":6,"PropertyName":"IsPrimary"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(131,33,130,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"},{"DisplayOrder":2,"PropertyName":"Addr1"},{"DisplayOrder":3,"PropertyName":"City"},{"DisplayOrder":4,"PropertyName":"State"},{"DisplayOrder":5,"PropertyName":"Zip"},{"DisplayOrder":6,"PropertyName":"IsPrimary"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(850,16,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"},{"DisplayOrder":2,"PropertyName":"Type"},{"DisplayOrder":3,"PropertyName":"Description"},{"DisplayOrder":4,"PropertyName":"IsActive"}],"Sorts":{"Fields":[{"PropertyName":"DisplayOrder","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(151,6,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"},{"DisplayOrder":2,"PropertyName":"IsDefault"},{"DisplayOrder":3,"PropertyName":"IsAvailable"},{"DisplayOrder":4,"PropertyName":"IsActive"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1100,6,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"LotOrSerialNo"},{"DisplayOrder":2,"PropertyName":"ExpirationDate"},{"DisplayOrder":3,"PropertyName":"Description"}],"Sorts":{"Fields":[{"PropertyName":"LotOrSerialNo","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1050,6,120,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"BaseType"},{"DisplayOrder":2,"PropertyName":"Subject"},{"DisplayOrder":3,"PropertyName":"DueDate"},{"DisplayOrder":4,"PropertyName":"Description"},{"DisplayOrder":5,"PropertyName":"AssignedToRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DueDate","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1050,6,500,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"BaseType"},{"DisplayOrder":2,"PropertyName":"Subject"},{"DisplayOrder":3,"PropertyName":"DueDate"},{"DisplayOrder":4,"PropertyName":"Description"},{"DisplayOrder":5,"PropertyName":"AssignedToRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DueDate","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1050,6,7,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"BaseType"},{"DisplayOrder":2,"PropertyName":"Subject"},{"DisplayOrder":3,"PropertyName":"DueDate"},{"DisplayOrder":4,"PropertyName":"Description"},{"DisplayOrder":5,"PropertyName":"AssignedToRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DueDate","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1050,6,13,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"BaseType"},{"DisplayOrder":2,"PropertyName":"Subject"},{"DisplayOrder":3,"PropertyName":"DueDate"},{"DisplayOrder":4,"PropertyName":"Description"},{"DisplayOrder":5,"PropertyName":"AssignedToRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DueDate","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1050,6,6,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"BaseType"},{"DisplayOrder":2,"PropertyName":"Subject"},{"DisplayOrder":3,"PropertyName":"DueDate"},{"DisplayOrder":4,"PropertyName":"Description"},{"DisplayOrder":5,"PropertyName":"AssignedToRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DueDate","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1050,6,3,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"BaseType"},{"DisplayOrder":2,"PropertyName":"Subject"},{"DisplayOrder":3,"PropertyName":"DueDate"},{"DisplayOrder":4,"PropertyName":"Description"},{"DisplayOrder":5,"PropertyName":"AssignedToRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DueDate","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(1050,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"BaseType"},{"DisplayOrder":2,"PropertyName":"Subject"},{"DisplayOrder":3,"PropertyName":"DueDate"},{"DisplayOrder":4,"PropertyName":"Description"},{"DisplayOrder":5,"PropertyName":"AssignedToRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DueDate","Direction":"Desc"}]},"Filters":{"Fields":[{"PropertyName":"IsClosed","Operator":"ncEqualTo","FilterValueArray":"0","FieldType":"ncYesNo","IsHidden":true}]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(775,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"Name"},{"DisplayOrder":2,"PropertyName":"Subject"},{"DisplayOrder":3,"PropertyName":"IsActive"}],"Sorts":{"Fields":[{"PropertyName":"Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}');
-- the steps of a BOM as its page embeds them (bom/ChildList, a child list filtered by the BOM): step, time, unit, location
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(141,6,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"StepRef.Name"},{"DisplayOrder":2,"PropertyName":"TimeToComplete"},{"DisplayOrder":3,"PropertyName":"UomRef.Name"},{"DisplayOrder":4,"PropertyName":"LocationRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DisplayOrder","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}');
-- the stock list (lists/fl/Inventory, the warehouse page's Inventory and the Search inventory quick links; Inventory has no
-- Name, FullName or IsActive for SetListType's default): by item, bin and location; a repair order's History tab (repairorder/HistoryChildList,
-- RepairHistory, PopUp): the other repair orders of its lines' items and lot or serial numbers (NCListModel's filter)
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(1110,0,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"BinRef.Name"},{"DisplayOrder":3,"PropertyName":"LocationRef.Name"},{"DisplayOrder":4,"PropertyName":"LotOrSerialNo"},{"DisplayOrder":5,"PropertyName":"OnHand"},{"DisplayOrder":6,"PropertyName":"Available"}],"Sorts":{"Fields":[{"PropertyName":"ItemRef.Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}'),
(2380,37,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"DocNo"},{"DisplayOrder":2,"PropertyName":"Date"},{"DisplayOrder":3,"PropertyName":"CustomerRef.Name"},{"DisplayOrder":4,"PropertyName":"StatusRef.Name"}],"Sorts":{"Fields":[{"PropertyName":"DocNo","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}');
-- an item's stock as its page's Inventory tab lists it (lists/childList, parent Item; NCListModel's filter by the item):
-- location, bin, lot or serial, on hand, available
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(1110,6,100,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"LocationRef.Name"},{"DisplayOrder":2,"PropertyName":"BinRef.Name"},{"DisplayOrder":3,"PropertyName":"LotOrSerialNo"},{"DisplayOrder":4,"PropertyName":"OnHand"},{"DisplayOrder":5,"PropertyName":"Available"}],"Sorts":{"Fields":[{"PropertyName":"LocationRef.Name","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}');
-- a document's Payments tab (payment/ChildList, FullList): an order's payment links (CustomerLedgerOrderLinkPayment,
-- parent SalesOrder), a ship doc's (CustomerLedgerAppliedPayment, parent ShipDoc): the payment or credit, its date, tender, amount, applied,
-- refunded; the stock available to a ship doc line (lineitem/GetAvailableInventory, LookUp): bin, lot, available, on hand
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(1193,0,7,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"PaymentRef.Name"},{"DisplayOrder":2,"PropertyName":"PaymentTranType"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"TenderType"},{"DisplayOrder":5,"PropertyName":"Amount"},{"DisplayOrder":6,"PropertyName":"AppliedAmount"},{"DisplayOrder":7,"PropertyName":"RefundAmount"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}'),
(1196,0,4,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"PaymentRef.Name"},{"DisplayOrder":2,"PropertyName":"PaymentTranType"},{"DisplayOrder":3,"PropertyName":"Date"},{"DisplayOrder":4,"PropertyName":"TenderType"},{"DisplayOrder":5,"PropertyName":"Amount"},{"DisplayOrder":6,"PropertyName":"AppliedAmount"},{"DisplayOrder":7,"PropertyName":"RefundAmount"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}'),
(1110,31,1070,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"BinRef.Name"},{"DisplayOrder":2,"PropertyName":"LotOrSerialNo"},{"DisplayOrder":3,"PropertyName":"Available"},{"DisplayOrder":4,"PropertyName":"OnHand"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}');
-- a count's lines as its page's Items tab lists them (countitem/ChildList, a child list filtered by the count; without a
-- layout SetListType's IsActive/FullName default made "WHERE =@IsActive ... ORDER BY Asc"): item, bin, lot, in system, counted;
-- a sales order line's promise dates (orderlineitemdate/ChildList, parent SalesOrderLineItem; without it a FullName column only)
INSERT INTO [SavedLayout] ([RecordType],[LayoutType],[ParentType],[Name],[UserId],[IsLastViewed],[IsActive],[LayoutJson]) VALUES
(23,6,0,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"ItemRef.Name"},{"DisplayOrder":2,"PropertyName":"BinRef.Name"},{"DisplayOrder":3,"PropertyName":"LotOrSerialNo"},{"DisplayOrder":4,"PropertyName":"QuantityInSystem"},{"DisplayOrder":5,"PropertyName":"QuantityCounted"}],"Sorts":{"Fields":[{"PropertyName":"Id","Direction":"Desc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}'),
(340,6,1000,'Default',0,1,1,N'{"Columns":[{"DisplayOrder":1,"PropertyName":"PromiseDate"},{"DisplayOrder":2,"PropertyName":"Quantity"},{"DisplayOrder":3,"PropertyName":"QuantityFilled"}],"Sorts":{"Fields":[{"PropertyName":"PromiseDate","Direction":"Asc"}]},"Filters":{"Fields":[]},"Pagings":{"RecordsPerPage":50,"PageNumber":1}}');
-- printing (TemplateProcessorController, utils/GetTemplateId, formTemplate, label): the form designer's themes (CssTheme,
-- FormContainerPreviewModel.ProcessStyleCSS: 1 Modern, 2 No Style, with the rules its EditColor and EditItemColor find and
-- append to, the colours of StyleSheetClass.SetStyleSheet); a letter sheet of 2 x 4 in labels (SavedLabelSize 1,
-- LabelContainerPreviewModel's default) and an item label on it (SavedTemplate, TemplateType 3: the label designer's units,
-- LabelDesign Type 100 = Item); the default form template of each document whose details page prints (TemplateType 1,
-- IsDefault: FormTemplateService.GetTemplateDefaultId), Razor text run on TemplateProcessorModel (TemplateHelper's DATA/LINEITEM)
INSERT INTO [CssTheme] ([Name],[StyleSheetText]) VALUES
('Modern','body{font-family:Arial,sans-serif} h1.formEdit_Title{color:#fff} div.editable_color_top{border-top:4px solid #2c5781} h1.editable_color{background:#2c5781} div.editable_color_bottom{border-bottom:4px solid #2c5781} tr.editable_color{background:#2c5781} h3.editable_color{color:#2c5781} label.editable_color{color:white;font-weight:bold} .editable_font{font-family:Arial} .editable_logo{position:absolute} div.editable_margin{padding:10px} th{color:white}'),
('No Style','body{font-family:Arial,sans-serif} h1.editable_color{color:#2c5781;font-weight:bold} h3.editable_color{color:#2c5781} label.editable_color{color:DarkGrey;font-weight:bold} .editable_logo{position:absolute} div.editable_margin{padding:10px}');
INSERT INTO [SavedLabelSize] ([Name],[PageWidth],[PageHeight],[LeftMargin],[TopMargin],[Rows],[Columns],[LabelWidth],[LabelHeight],[HorizantalPitch],[VerticalPitch],[ColumnDirection],[IsSystem],[UnitOfMeasurement],[IsActive])
VALUES ('Letter 2 x 4 in',8.5,11,0.16,0.5,5,2,4,2,0.19,0,1,1,0,1);
INSERT INTO [SavedTemplate] ([FormatType],[TemplateType],[Name],[Description],[IsCustom],[RecordType],[IncludeLineItems],[IncludeLineItemDetails],[SavedLabelSizeId],[IsDefault],[IsActive],[FormContainerJson])
VALUES (1,3,N'Item label',N'Name, description, price and barcode of an item',0,100,0,0,1,0,1,N'[{"Type":0,"PropertyName":"Name","Caption":"Name","ShowLabel":true,"LabelDesign":{"Type":100,"Position":{"X":5,"Y":5},"Size":{"Width":180,"Height":20},"Font":{"font":"Arial","size":"12px"}}},{"Type":0,"PropertyName":"Description","Caption":"Description","ShowLabel":true,"LabelDesign":{"Type":100,"Position":{"X":5,"Y":30},"Size":{"Width":180,"Height":20},"Font":{"font":"Arial","size":"12px"}}},{"Type":0,"PropertyName":"Price","Caption":"Price","ShowLabel":true,"LabelDesign":{"Type":100,"Position":{"X":5,"Y":55},"Size":{"Width":180,"Height":20},"Font":{"font":"Arial","size":"12px"}}},{"Type":8,"PropertyName":"Name","Caption":"Name","ShowLabel":true,"Symbology":"1","LabelDesign":{"Type":100,"Position":{"X":5,"Y":80},"Size":{"Width":180,"Height":40},"Font":{"font":"Arial","size":"12px"}}}]');
GO
INSERT INTO [SavedTemplate] ([FormatType],[TemplateType],[Name],[Description],[IsCustom],[TemplateText],[RecordType],[IsDefault],[IsRawHtmlMethod],[IsActive]) VALUES
(1,1,N'Sales Order',N'The default sales order form',0,N'@using ELVODEX
<html><head><title>Sales Order @Html.DATA("SalesOrder.DocNo")</title></head><body>
<h1>@Html.DATA("Company.CompanyName")</h1>
<h2>Sales Order @Html.DATA("SalesOrder.DocNo")</h2>
<p>Date: @Html.DATA("SalesOrder.Date")</p>
<p>Customer: @Html.DATA("SalesOrder.CustomerRef")</p>
<table><tr><th>Item</th><th>Description</th><th>Quantity</th><th>Price</th><th>Amount</th></tr>
@foreach (FenneNix.LineItem line in ((dynamic)Model.Objects["SalesOrder"]).LineItems)
{
<tr><td>@Html.LINEITEM(line, "ItemRef")</td><td>@Html.LINEITEM(line, "Description")</td><td>@Html.LINEITEM(line, "Quantity")</td><td>@Html.LINEITEM(line, "Price")</td><td>@Html.LINEITEM(line, "PriceExt")</td></tr>
}
</table>
<p>Total: @Html.DATA("SalesOrder.TotalAmount")</p>
</body></html>',7,1,1,1),
(1,1,N'Quote',N'The default quote form',0,N'@using ELVODEX
<html><head><title>Quote @Html.DATA("Quote.DocNo")</title></head><body>
<h1>@Html.DATA("Company.CompanyName")</h1>
<h2>Quote @Html.DATA("Quote.DocNo")</h2>
<p>Date: @Html.DATA("Quote.Date")</p>
<p>Customer: @Html.DATA("Quote.CustomerRef")</p>
<table><tr><th>Item</th><th>Description</th><th>Quantity</th><th>Price</th><th>Amount</th></tr>
@foreach (FenneNix.LineItem line in ((dynamic)Model.Objects["Quote"]).LineItems)
{
<tr><td>@Html.LINEITEM(line, "ItemRef")</td><td>@Html.LINEITEM(line, "Description")</td><td>@Html.LINEITEM(line, "Quantity")</td><td>@Html.LINEITEM(line, "Price")</td><td>@Html.LINEITEM(line, "PriceExt")</td></tr>
}
</table>
<p>Total: @Html.DATA("Quote.TotalAmount")</p>
</body></html>',13,1,1,1),
(1,1,N'Ship Doc',N'The default ship doc form',0,N'@using ELVODEX
<html><head><title>Ship Doc @Html.DATA("ShipDoc.DocNo")</title></head><body>
<h1>@Html.DATA("Company.CompanyName")</h1>
<h2>Ship Doc @Html.DATA("ShipDoc.DocNo")</h2>
<p>Date: @Html.DATA("ShipDoc.Date")</p>
<p>Customer: @Html.DATA("ShipDoc.CustomerRef")</p>
<table><tr><th>Item</th><th>Description</th><th>Quantity</th><th>Price</th><th>Amount</th></tr>
@foreach (FenneNix.LineItem line in ((dynamic)Model.Objects["ShipDoc"]).LineItems)
{
<tr><td>@Html.LINEITEM(line, "ItemRef")</td><td>@Html.LINEITEM(line, "Description")</td><td>@Html.LINEITEM(line, "Quantity")</td><td>@Html.LINEITEM(line, "Price")</td><td>@Html.LINEITEM(line, "PriceExt")</td></tr>
}
</table>
<p>Total: @Html.DATA("ShipDoc.TotalAmount")</p>
</body></html>',4,1,1,1),
(1,1,N'Customer Return',N'The default customer return form',0,N'@using ELVODEX
<html><head><title>Customer Return @Html.DATA("CustomerReturn.DocNo")</title></head><body>
<h1>@Html.DATA("Company.CompanyName")</h1>
<h2>Customer Return @Html.DATA("CustomerReturn.DocNo")</h2>
<p>Date: @Html.DATA("CustomerReturn.Date")</p>
<p>Customer: @Html.DATA("CustomerReturn.CustomerRef")</p>
<table><tr><th>Item</th><th>Description</th><th>Quantity</th><th>Price</th><th>Amount</th></tr>
@foreach (FenneNix.LineItem line in ((dynamic)Model.Objects["CustomerReturn"]).LineItems)
{
<tr><td>@Html.LINEITEM(line, "ItemRef")</td><td>@Html.LINEITEM(line, "Description")</td><td>@Html.LINEITEM(line, "Quantity")</td><td>@Html.LINEITEM(line, "Price")</td><td>@Html.LINEITEM(line, "PriceExt")</td></tr>
}
</table>
<p>Total: @Html.DATA("CustomerReturn.TotalAmount")</p>
</body></html>',10,1,1,1),
(1,1,N'Purchase Order',N'The default purchase order form',0,N'@using ELVODEX
<html><head><title>Purchase Order @Html.DATA("PurchaseOrder.DocNo")</title></head><body>
<h1>@Html.DATA("Company.CompanyName")</h1>
<h2>Purchase Order @Html.DATA("PurchaseOrder.DocNo")</h2>
<p>Date: @Html.DATA("PurchaseOrder.Date")</p>
<p>Vendor: @Html.DATA("PurchaseOrder.VendorRef")</p>
<table><tr><th>Item</th><th>Description</th><th>Quantity</th><th>Cost</th><th>Amount</th></tr>
@foreach (FenneNix.LineItem line in ((dynamic)Model.Objects["PurchaseOrder"]).LineItems)
{
<tr><td>@Html.LINEITEM(line, "ItemRef")</td><td>@Html.LINEITEM(line, "Description")</td><td>@Html.LINEITEM(line, "Quantity")</td><td>@Html.LINEITEM(line, "Cost")</td><td>@Html.LINEITEM(line, "CostExt")</td></tr>
}
</table>
<p>Total: @Html.DATA("PurchaseOrder.TotalAmount")</p>
</body></html>',6,1,1,1),
(1,1,N'Receiver',N'The default receiver form',0,N'@using ELVODEX
<html><head><title>Receiver @Html.DATA("Receiver.DocNo")</title></head><body>
<h1>@Html.DATA("Company.CompanyName")</h1>
<h2>Receiver @Html.DATA("Receiver.DocNo")</h2>
<p>Date: @Html.DATA("Receiver.Date")</p>
<p>Vendor: @Html.DATA("Receiver.VendorRef")</p>
<table><tr><th>Item</th><th>Description</th><th>Quantity</th><th>Cost</th><th>Amount</th></tr>
@foreach (FenneNix.LineItem line in ((dynamic)Model.Objects["Receiver"]).LineItems)
{
<tr><td>@Html.LINEITEM(line, "ItemRef")</td><td>@Html.LINEITEM(line, "Description")</td><td>@Html.LINEITEM(line, "Quantity")</td><td>@Html.LINEITEM(line, "Cost")</td><td>@Html.LINEITEM(line, "CostExt")</td></tr>
}
</table>
<p>Total: @Html.DATA("Receiver.TotalAmount")</p>
</body></html>',2,1,1,1),
(1,1,N'Vendor Return',N'The default vendor return form',0,N'@using ELVODEX
<html><head><title>Vendor Return @Html.DATA("VendorReturn.DocNo")</title></head><body>
<h1>@Html.DATA("Company.CompanyName")</h1>
<h2>Vendor Return @Html.DATA("VendorReturn.DocNo")</h2>
<p>Date: @Html.DATA("VendorReturn.Date")</p>
<p>Vendor: @Html.DATA("VendorReturn.VendorRef")</p>
<table><tr><th>Item</th><th>Description</th><th>Quantity</th><th>Cost</th><th>Amount</th></tr>
@foreach (FenneNix.LineItem line in ((dynamic)Model.Objects["VendorReturn"]).LineItems)
{
<tr><td>@Html.LINEITEM(line, "ItemRef")</td><td>@Html.LINEITEM(line, "Description")</td><td>@Html.LINEITEM(line, "Quantity")</td><td>@Html.LINEITEM(line, "Cost")</td><td>@Html.LINEITEM(line, "CostExt")</td></tr>
}
</table>
<p>Total: @Html.DATA("VendorReturn.TotalAmount")</p>
</body></html>',8,1,1,1);
GO

-- dashboards (charts)
-- The charts of the sales, purchasing and production dashboards (DashBoardModel.Load: ChartService.GetChartsForPage lists
-- refChartAppMenu by menu id, then the refChart rows it names; with no link its "Id IN ()" filter is NULL and the page fails).
-- Each chart is a bar chart (ChartType 1) resting on a saved report (SaveReportId): X_Key is the report's date column
-- (grouped by month), Y_Key its summed value, Filter_Key its date filter (the chart's period); RptJson as NCReport reads it.
-- Work orders get a report source and grouping (Production) of their own for the production dashboard's chart.
INSERT INTO [refReportSource] ([Id],[Name],[IncludedTypes],[PointerSQL]) VALUES (10,'Work Orders','3','');
GO
INSERT INTO [refReportGrouping] ([Name],[DisplayOrder],[RoleGroup],[IsActive]) VALUES ('Work Orders',7,'Production',1);
GO
INSERT INTO [refReportSourceGrouping] ([ReportGroupingId],[ReportSourceId],[JoinToSourceId],[CustomJoin],[RunOrder],[JoinType])
SELECT [Id],10,0,NULL,1,0 FROM [refReportGrouping] WHERE [Name] = 'Work Orders';
GO
INSERT INTO [SavedReport] ([Name],[GroupingId],[RenderType],[RptJson],[UserId],[CreatorOnly],[IsCustom],[IsActive])
SELECT 'Sales Orders by Month',[Id],2,N'{"DataSources":[{"SourceKey":"7","JoinKey":""}],"Columns":[{"Key":"d45b0a7d-0000-4000-8000-000000000011","ReportDataSourceKey":"7?","PropertyName":"Date","Alias":"Month","DateDisplayInterval":"month"},{"Key":"d45b0a7d-0000-4000-8000-000000000012","ReportDataSourceKey":"7?","PropertyName":"TotalAmount","Alias":"Amount","SummaryType":"Sum"}],"Filters":{"Fields":[{"Key":"d45b0a7d-0000-4000-8000-000000000013","ReportDataSourceKey":"7?","PropertyName":"Date","FieldType":"ncDate","DateMacro":"year","FilterValueArray":""},{"Key":"d45b0a7d-0000-4000-8000-000000000014","ReportDataSourceKey":"7?","PropertyName":"TranType","FieldType":"ncInt","FilterValueArray":"7"}]},"Sorts":{"Fields":[]}}',0,0,0,1 FROM [refReportGrouping] WHERE [Name] = 'Sales Orders';
INSERT INTO [SavedReport] ([Name],[GroupingId],[RenderType],[RptJson],[UserId],[CreatorOnly],[IsCustom],[IsActive])
SELECT 'Purchase Orders by Month',[Id],2,N'{"DataSources":[{"SourceKey":"6","JoinKey":""}],"Columns":[{"Key":"d45b0a7d-0000-4000-8000-000000000021","ReportDataSourceKey":"6?","PropertyName":"Date","Alias":"Month","DateDisplayInterval":"month"},{"Key":"d45b0a7d-0000-4000-8000-000000000022","ReportDataSourceKey":"6?","PropertyName":"TotalAmount","Alias":"Amount","SummaryType":"Sum"}],"Filters":{"Fields":[{"Key":"d45b0a7d-0000-4000-8000-000000000023","ReportDataSourceKey":"6?","PropertyName":"Date","FieldType":"ncDate","DateMacro":"year","FilterValueArray":""},{"Key":"d45b0a7d-0000-4000-8000-000000000024","ReportDataSourceKey":"6?","PropertyName":"TranType","FieldType":"ncInt","FilterValueArray":"6"}]},"Sorts":{"Fields":[]}}',0,0,0,1 FROM [refReportGrouping] WHERE [Name] = 'Purchase Orders';
INSERT INTO [SavedReport] ([Name],[GroupingId],[RenderType],[RptJson],[UserId],[CreatorOnly],[IsCustom],[IsActive])
SELECT 'Work Orders by Month',[Id],2,N'{"DataSources":[{"SourceKey":"3","JoinKey":""}],"Columns":[{"Key":"d45b0a7d-0000-4000-8000-000000000031","ReportDataSourceKey":"3?","PropertyName":"Date","Alias":"Month","DateDisplayInterval":"month"},{"Key":"d45b0a7d-0000-4000-8000-000000000032","ReportDataSourceKey":"3?","PropertyName":"Id","Alias":"Orders","SummaryType":"Count"}],"Filters":{"Fields":[{"Key":"d45b0a7d-0000-4000-8000-000000000033","ReportDataSourceKey":"3?","PropertyName":"Date","FieldType":"ncDate","DateMacro":"year","FilterValueArray":""}]},"Sorts":{"Fields":[]}}',0,0,0,1 FROM [refReportGrouping] WHERE [Name] = 'Work Orders';
-- the sales orders of a month of 'Sales Orders by Month' (its DetailsReportId): the viewer's row details (reports.ViewDetails)
-- run it over the summary's filters and the row's month; viewed alone it lists the sales orders (TranType 7, as the summary
-- does: the source holds quotes too)
INSERT INTO [SavedReport] ([Name],[GroupingId],[RenderType],[RptJson],[UserId],[CreatorOnly],[IsCustom],[IsActive])
SELECT 'Sales Order Details',[Id],1,N'{"DataSources":[{"SourceKey":"7","JoinKey":""}],"Columns":[{"Key":"d45b0a7d-0000-4000-8000-000000000041","ReportDataSourceKey":"7?","PropertyName":"DocNo"},{"Key":"d45b0a7d-0000-4000-8000-000000000042","ReportDataSourceKey":"7?","PropertyName":"Date"},{"Key":"d45b0a7d-0000-4000-8000-000000000043","ReportDataSourceKey":"7?","PropertyName":"TotalAmount"}],"Filters":{"Fields":[{"Key":"d45b0a7d-0000-4000-8000-000000000044","ReportDataSourceKey":"7?","PropertyName":"TranType","FieldType":"ncInt","FilterValueArray":"7"}]},"Sorts":{"Fields":[]}}',0,0,0,1 FROM [refReportGrouping] WHERE [Name] = 'Sales Orders';
UPDATE [SavedReport] SET [DetailsReportId] = (SELECT [Id] FROM [SavedReport] WHERE [Name] = 'Sales Order Details') WHERE [Name] = 'Sales Orders by Month';
GO
INSERT INTO [refChart] ([ChartType],[GroupByType],[UnitType],[SaveReportId],[X_Key],[Y_Key],[Filter_Key])
SELECT 1,0,0,[Id],'d45b0a7d-0000-4000-8000-000000000011','d45b0a7d-0000-4000-8000-000000000012','d45b0a7d-0000-4000-8000-000000000013' FROM [SavedReport] WHERE [Name] = 'Sales Orders by Month';
INSERT INTO [refChart] ([ChartType],[GroupByType],[UnitType],[SaveReportId],[X_Key],[Y_Key],[Filter_Key])
SELECT 1,0,0,[Id],'d45b0a7d-0000-4000-8000-000000000021','d45b0a7d-0000-4000-8000-000000000022','d45b0a7d-0000-4000-8000-000000000023' FROM [SavedReport] WHERE [Name] = 'Purchase Orders by Month';
INSERT INTO [refChart] ([ChartType],[GroupByType],[UnitType],[SaveReportId],[X_Key],[Y_Key],[Filter_Key])
SELECT 1,0,2,[Id],'d45b0a7d-0000-4000-8000-000000000031','d45b0a7d-0000-4000-8000-000000000032','d45b0a7d-0000-4000-8000-000000000033' FROM [SavedReport] WHERE [Name] = 'Work Orders by Month';
GO
-- menu 3 /sales, 4 /purchasing, 5 /production (and its /production/IndexC)
INSERT INTO [refChartAppMenu] ([ChartId],[MenuId],[DisplayOrder])
SELECT c.[Id],CASE r.[Name] WHEN 'Sales Orders by Month' THEN 3 WHEN 'Purchase Orders by Month' THEN 4 ELSE 5 END,1
FROM [refChart] c INNER JOIN [SavedReport] r ON c.[SaveReportId] = r.[Id]
WHERE r.[Name] IN ('Sales Orders by Month','Purchase Orders by Month','Work Orders by Month');
GO
