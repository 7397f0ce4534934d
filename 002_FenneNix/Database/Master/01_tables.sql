-- ELVODEX master/config database (Settings.Default.MasterContr): logins, tenants, contracts, apps, jobs.
-- Plain T-SQL for SQL Server (and the SQL Server stand-in under stubs/SqlServer).

CREATE TABLE [App] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [AppGuid] uniqueidentifier NULL,
    [AppType] smallint NULL,
    [Publisher] nvarchar(255) NULL,
    [PublisherURL] nvarchar(255) NULL,
    [PublisherPhone] nvarchar(255) NULL,
    [PublisherEmail] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    [IsCommingSoon] bit NULL DEFAULT 0,
    [DisplayOrder] smallint NULL,
    [CreatedDated] datetime NULL,
    [LogoUri] nvarchar(255) NULL,
    [IsSystem] bit NULL DEFAULT 0,
    [ConnectionSettings] nvarchar(max) NULL,
    [DecCS] nvarchar(max) NULL,
    CONSTRAINT [PK_App] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [JobSchedule] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [DateCreated] datetime NULL,
    [TennantAppId] int NULL,
    [StartedDateTime] datetime2 NULL,
    [FinishedDateTime] datetime2 NULL,
    [JobId] int NULL,
    [AdditionalInfo] nvarchar(255) NULL,
    CONSTRAINT [PK_JobSchedule] PRIMARY KEY ([Id])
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

CREATE TABLE [LoginSession] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [LoginId] int NULL,
    [SessionId] nvarchar(255) NULL,
    [LoginDateTime] datetime NULL,
    [IPAddress] nvarchar(255) NULL,
    CONSTRAINT [PK_LoginSession] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [MaintenanceWindow] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ExpectedStartDate] datetime NULL,
    [ExpectedDuration] int NULL,
    [DateTimeStarted] datetime NULL,
    [DateTimeCompleted] datetime NULL,
    [Comment] nvarchar(max) NULL,
    [Version] nvarchar(255) NULL,
    [CurrentState] int NULL,
    CONSTRAINT [PK_MaintenanceWindow] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [PendingSignup] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [SignupGuid] uniqueidentifier NULL,
    [Email] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [LastName] nvarchar(255) NULL,
    [DatetimeSent] datetime NULL,
    [DatetimeCompletedSignup] datetime NULL,
    [TenantId] int NULL,
    [Referrer] nvarchar(255) NULL,
    [SignupInfo] nvarchar(255) NULL,
    [MarketingId] int NULL,
    CONSTRAINT [PK_PendingSignup] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [refCountry] (
    [CountryID] nvarchar(10) NOT NULL,
    [Country] nvarchar(255) NULL,
    CONSTRAINT [PK_refCountry] PRIMARY KEY ([CountryID])
);
GO

CREATE TABLE [refStates] (
    [StateID] nvarchar(10) NOT NULL,
    [State] nvarchar(255) NULL,
    [StateCountryID] nvarchar(10) NULL,
    [Rate] decimal(18,4) NULL,
    CONSTRAINT [PK_refStates] PRIMARY KEY ([StateID])
);
GO

CREATE TABLE [Tenant] (
    [CompanyName] nvarchar(255) NULL,
    [Zip] nvarchar(255) NULL,
    [Id] int IDENTITY(1,1) NOT NULL,
    [DBName] nvarchar(255) NULL,
    [DBServerId] int NULL,
    [StorageServerId] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [CreatedDateTime] datetime NULL,
    [Email] nvarchar(255) NULL,
    [Phone] nvarchar(50) NULL,
    [Country] nvarchar(100) NULL,
    [State] nvarchar(100) NULL,
    [City] nvarchar(100) NULL,
    [Addr1] nvarchar(255) NULL,
    [TenantGuid] uniqueidentifier NULL,
    [Street] nvarchar(255) NULL,
    [Floor] nvarchar(50) NULL,
    [StateCode] nvarchar(10) NULL,
    [CountryCode] nvarchar(10) NULL,
    [TaxCountryCode] nvarchar(10) NULL,
    [DateTimeCreated] datetime NULL,
    [DateTimeModified] datetime NULL,
    [TrialStartDate] datetime NULL,
    [TimeZoneId] smallint NULL,
    [OLD_CustomerID] int NULL,
    [IsRecording] bit NULL DEFAULT 0,
    [LastReRecord] datetime NULL,
    [MarketingId] int NULL,
    [InActivityNotified] datetime NULL,
    CONSTRAINT [PK_Tenant] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TenantContract] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TenantId] int NULL,
    [StartDate] datetime NULL,
    [EndDate] datetime NULL,
    [CancelDate] datetime NULL,
    [IsConfirmed] bit NULL DEFAULT 0,
    [ConfirmedAmount] decimal(18,4) NULL,
    [GatewayId] nvarchar(255) NULL,
    [Email] nvarchar(255) NULL,
    [CardFirstName] nvarchar(255) NULL,
    [CardLastName] nvarchar(255) NULL,
    [CardAddress] nvarchar(255) NULL,
    [CardZip] nvarchar(255) NULL,
    [CardXXXX] nvarchar(255) NULL,
    [CardExpMonth] smallint NULL,
    [CardExpYear] smallint NULL,
    [AppId] int NULL,
    [Amount] decimal(18,4) NULL,
    [BillingCycle] int NULL,
    [Users] int NULL,
    [CreatedDateTime] datetime NULL,
    CONSTRAINT [PK_TenantContract] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TenantContractItem] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ContractId] int NULL,
    [ItemId] int NULL,
    [Quantity] decimal(18,4) NULL,
    [Price] decimal(18,4) NULL,
    [TaxRate] decimal(18,4) NULL,
    [AppId] int NULL,
    [Description] nvarchar(max) NULL,
    [Amount] decimal(18,4) NULL,
    CONSTRAINT [PK_TenantContractItem] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TenantInvoice] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TenantId] int NULL,
    [ContractId] int NULL,
    [Date] datetime NULL,
    [TaxAmount] decimal(18,4) NULL,
    [TotalAmount] decimal(18,4) NULL,
    [PaidAmount] decimal(18,4) NULL,
    [DueDate] datetime NULL,
    [Amount] decimal(18,4) NULL,
    [Description] nvarchar(max) NULL,
    CONSTRAINT [PK_TenantInvoice] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TenantInvoiceItem] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [InvoiceId] int NULL,
    [ItemId] int NULL,
    [Quantity] decimal(18,4) NULL,
    [Price] decimal(18,4) NULL,
    [TaxRate] decimal(18,4) NULL,
    [Description] nvarchar(max) NULL,
    [Amount] decimal(18,4) NULL,
    CONSTRAINT [PK_TenantInvoiceItem] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TenantLogin] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TenantId] int NULL,
    [LoginId] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [IsLoggedIn] bit NULL DEFAULT 0,
    [UserTypeId] int NULL,
    [UniqueId] int NULL,
    CONSTRAINT [PK_TenantLogin] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TenantPayment] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TenantId] int NULL,
    [Date] datetime NULL,
    [Amount] decimal(18,4) NULL,
    [CardName] nvarchar(255) NULL,
    [CardXXXX] nvarchar(255) NULL,
    [CardAddress] nvarchar(255) NULL,
    [CardZip] nvarchar(255) NULL,
    [CardExpMonth] smallint NULL,
    [CardExpYear] smallint NULL,
    [CheckNo] nvarchar(255) NULL,
    [Email] nvarchar(255) NULL,
    [AccountingTxnId] nvarchar(255) NULL,
    [GatewayTxnId] nvarchar(255) NULL,
    CONSTRAINT [PK_TenantPayment] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TenantPaymentApplied] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [InvoiceId] int NULL,
    [PaymentId] int NULL,
    [Applied] decimal(18,4) NULL,
    CONSTRAINT [PK_TenantPaymentApplied] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [UtilityController] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [IsEnabled] bit NULL DEFAULT 0,
    [Status] nvarchar(255) NULL,
    [DateTimeModified] datetime NULL,
    CONSTRAINT [PK_UtilityController] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [UtilityHealth] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [UtilityId] int NULL,
    [Message] nvarchar(max) NULL,
    [IsHealthy] bit NULL DEFAULT 0,
    [TimeStamp] datetime NULL,
    CONSTRAINT [PK_UtilityHealth] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TenantApp] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [TenantId] int NULL,
    [AppId] int NULL,
    [IsActive] bit NULL DEFAULT 1,
    [InstalledDateTime] datetime NULL,
    [Settings] nvarchar(max) NULL,
    CONSTRAINT [PK_TenantApp] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [ContractItem] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [AppId] int NULL,
    [BillType] int NULL,
    [Price] decimal(18,4) NULL,
    CONSTRAINT [PK_ContractItem] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [StorageServer] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [Url] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT 1,
    CONSTRAINT [PK_StorageServer] PRIMARY KEY ([Id])
);
GO
