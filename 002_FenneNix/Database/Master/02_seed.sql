-- Seed of the master/config database: countries and states, the sample company as tenant 1 and its administrator's login
-- (the same e-mail and password as the tenant database's login; PasswordEncrypted = Password.ComputeSaltedHash(password, PasswordSalt)).
INSERT INTO [refCountry] ([CountryID],[Country]) VALUES ('US','United States'),('CA','Canada'),('MX','Mexico'),('GB','United Kingdom'),('AU','Australia'),('DE','Germany'),('FR','France');
GO
INSERT INTO [refStates] ([StateID],[State],[StateCountryID],[Rate]) VALUES
('AL','Alabama','US',0),('AK','Alaska','US',0),('AZ','Arizona','US',0),('AR','Arkansas','US',0),('CA','California','US',0),('CO','Colorado','US',0),
('CT','Connecticut','US',0),('DE','Delaware','US',0),('DC','District of Columbia','US',0),('FL','Florida','US',0),('GA','Georgia','US',0),('HI','Hawaii','US',0),
('ID','Idaho','US',0),('IL','Illinois','US',0),('IN','Indiana','US',0),('IA','Iowa','US',0),('KS','Kansas','US',0),('KY','Kentucky','US',0),('LA','Louisiana','US',0),
('ME','Maine','US',0),('MD','Maryland','US',0),('MA','Massachusetts','US',0),('MI','Michigan','US',0),('MN','Minnesota','US',0),('MS','Mississippi','US',0),
('MO','Missouri','US',0),('MT','Montana','US',0),('NE','Nebraska','US',0),('NV','Nevada','US',0),('NH','New Hampshire','US',0),('NJ','New Jersey','US',0),
('NM','New Mexico','US',0),('NY','New York','US',0),('NC','North Carolina','US',0),('ND','North Dakota','US',0),('OH','Ohio','US',0),('OK','Oklahoma','US',0),
('OR','Oregon','US',0),('PA','Pennsylvania','US',0),('RI','Rhode Island','US',0),('SC','South Carolina','US',0),('SD','South Dakota','US',0),('TN','Tennessee','US',0),
('TX','Texas','US',0),('UT','Utah','US',0),('VT','Vermont','US',0),('VA','Virginia','US',0),('WA','Washington','US',0),('WV','West Virginia','US',0),
('WI','Wisconsin','US',0),('WY','Wyoming','US',0);
GO
INSERT INTO [Tenant] ([CompanyName],[Zip],[DBName],[DBServerId],[StorageServerId],[IsActive],[CreatedDateTime],[Email],[Phone],[Country],[State],[City],[Addr1],
    [TenantGuid],[Street],[StateCode],[CountryCode],[TaxCountryCode],[DateTimeCreated],[DateTimeModified],[TrialStartDate],[TimeZoneId],[IsRecording])
VALUES ('ELVODEX Sample Company','62701','ELVODEX',1,1,1,GETDATE(),'admin@elvodex.local','555-0100','US','IL','Springfield','1 Main Street',
    NEWID(),'1 Main Street','IL','US','US',GETDATE(),GETDATE(),GETDATE(),6,0);
GO
INSERT INTO [Login] ([UserTypeId],[UnqiueId],[Email],[PasswordEncrypted],[PasswordSalt],[FullName],[TimeZoneId],[IsActive],[CreatedDateTime],[LastModifiedDateTime],[IsLocked],[LoginAttemptsFailed],[IsLoggedIn])
VALUES (470,38,'admin@elvodex.local','PSdl6uxtIlj9fiztAymE1nppJhLYxZ4PN/RxPwLj5D4=',12345,'Admin User',6,1,GETDATE(),GETDATE(),0,0,0);
GO
INSERT INTO [TenantLogin] ([TenantId],[LoginId],[IsActive],[IsLoggedIn],[UserTypeId],[UniqueId]) VALUES (1,1,1,0,470,38);
GO
-- QuickBooks (app type Shipping, as the sync jobs' order source is) installed for tenant 1: its TenantApp 1 is the tenant's OrderSource AppTenantId
INSERT INTO [App] ([Name],[AppType],[Publisher],[IsActive],[IsCommingSoon],[DisplayOrder],[CreatedDated],[IsSystem]) VALUES ('QuickBooks',3,'Intuit',1,0,1,GETDATE(),1);
GO
INSERT INTO [TenantApp] ([TenantId],[AppId],[IsActive],[InstalledDateTime]) VALUES (1,1,1,GETDATE());
GO
