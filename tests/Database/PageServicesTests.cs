using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using FenneNix;
using Xunit;

namespace Tests.Database
{
    /// <summary>Every FenneNix data service the web application's pages use (a DataServiceAttributes&lt;T&gt; or DataServiceNonFields&lt;T&gt;
    /// service that 003_ELVODEX names, or whose entity is the type argument of its NCListModel / GenericEditorModel) lists its entity
    /// on the shipped schema the way the list pages do (PagedList, page 1; List for the reference lists), and loads what it listed.</summary>
    public class PageServicesTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public PageServicesTests(DatabaseFixture fx) { this.fx = fx; }

        static Type EntityOf(Type service)
        {
            for (var b = service.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && (b.GetGenericTypeDefinition() == typeof(DataServiceAttributes<>) || b.GetGenericTypeDefinition() == typeof(DataServiceNonFields<>)))
                    return b.GetGenericArguments()[0];
            return null;
        }

        static List<Type> ServicesOfThePages()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "ELVODEX.sln"))) dir = dir.Parent;
            var names = new HashSet<string>();
            foreach (var f in Directory.EnumerateFiles(Path.Combine(dir.FullName, "003_ELVODEX", "src"), "*.*", SearchOption.AllDirectories)
                                       .Where(f => f.EndsWith(".cs") || f.EndsWith(".cshtml")))
            {
                string text = File.ReadAllText(f);
                foreach (Match m in Regex.Matches(text, @"\b[A-Z]\w*Service\b")) names.Add(m.Value);
                foreach (Match m in Regex.Matches(text, @"\b(?:GenericEditorModel|NCListModel)<(\w+)>")) names.Add("<" + m.Groups[1].Value + ">");
            }
            Type[] all;
            try { all = typeof(SessionInfo).Assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
            return all.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && EntityOf(t) != null
                                  && t.GetConstructor(new[] { typeof(SessionInfo) }) != null
                                  && (names.Contains(t.Name) || names.Contains("<" + EntityOf(t).Name + ">")))
                      .OrderBy(t => t.Name).ToList();
        }

        [Fact]
        public void EachServiceOfThePagesListsAndLoadsItsEntity()
        {
            // the first CacheManager use reloads the configuration under Mono, dropping the fixture's DatabaseConnection: take it first
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            var services = ServicesOfThePages();
            Assert.True(services.Count > 150, services.Count + " services found");
            var failures = new List<string>();
            int loaded = 0;
            foreach (var type in services)
            {
                string step = "list";
                try
                {
                    dynamic svc = Activator.CreateInstance(type, fx.Session());
                    bool paged = type.GetMethod("PagedList", new[] { typeof(Filter), typeof(Sort), typeof(Paging) }) != null;   // reference lists (DataServiceNonFields) list whole
                    var list = paged ? (IList)svc.PagedList(new Filter(), new Sort(), new Paging { PageNumber = 1, RecordsPerPage = 20 }) : (IList)svc.List();
                    var idProperty = EntityOf(type).GetProperty("Id") ?? EntityOf(type).GetProperty("DocNo") ?? EntityOf(type).GetProperty("ID");   // documents load by DocNo
                    // addresses load through their customer / vendor (Load(int) refuses on these two)
                    if (list.Count == 0 || idProperty == null || type == typeof(CustomerAddressService) || type == typeof(VendorAddressService)) continue;
                    step = "load";
                    int id = Convert.ToInt32(idProperty.GetValue(list[0]));
                    object record = ((dynamic)Activator.CreateInstance(type, fx.Session())).Load(id);
                    Assert.NotNull(record);
                    Assert.Equal(id, Convert.ToInt32(idProperty.GetValue(record)));
                    loaded++;
                }
                catch (Exception e)
                {
                    while (e.InnerException != null && e is TargetInvocationException) e = e.InnerException;
                    failures.Add(type.Name + " " + step + ": " + e.GetType().Name + ": " + e.Message);
                }
            }
            Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
            Assert.True(loaded >= 10, loaded + " loaded");
        }

        [Fact]
        public void PurchaseOrderIsSavedInItsFirstStatusWithALineListedAndLoaded()
        {
            int vendor, payTo;
            using (var db = fx.Connect())
            {
                vendor = Convert.ToInt32(db.ExecScalar("INSERT INTO Vendor (Name, IsActive, SyncQB) VALUES ('Supplier', 1, 1) SELECT IDENT_CURRENT('Vendor')"));
                payTo = Convert.ToInt32(db.ExecScalar("INSERT INTO tblVendorAddresses (AddTitle, VendorID, AddAddr1) VALUES ('Remit', " + vendor + ", '1 Mill Rd') SELECT IDENT_CURRENT('tblVendorAddresses')"));
            }
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            var session = fx.Session();
            // PurchaseOrderService.Save: the header, then UpdateStatus gives an unfilled order the PO status of StatusTypeEnum.OpenRecurring
            var po = new PurchaseOrderService(session).Save(new PurchaseOrder(session) { IsNew = true, VendorRef = new EntityRef { Id = vendor }, BillAddressRef = new EntityRef { Id = payTo },
                                                                                           Date = DateTime.Today, PromiseDate = DateTime.Today.AddDays(7), LocationRef = new EntityRef { Id = 10 } });
            Assert.True(po.DocNo > 0);
            Assert.Equal(StatusTypeEnum.OpenRecurring, po.StatusType);
            // a line as the PO page adds it, for a part of the default Parts group the item page starts from
            var part = new PartItem(session) { FullName = "Bought widget", Description = "Bought widget", UomRef = new EntityRef { Id = 1 },
                                               ItemGroupRef = new EntityRef { Id = new ItemGroupService(session).GetIdByItemType((int)ItemTypeEnum.Part) } };
            part.Save(ItemTypeEnum.Part);
            po = new PurchaseOrderService(session).LoadAll(po.DocNo);
            po.SavePurchaseOrderLineItem(po.AddPurchaseOrderLineItem(part.Id, 3, 2.5m));
            var listed = new PurchaseOrderService(fx.Session()).PagedList(new Filter(), new Sort(), new Paging { PageNumber = 1, RecordsPerPage = 20 });
            Assert.Contains(listed, p => p.DocNo == po.DocNo);
            var loaded = new PurchaseOrderService(fx.Session()).LoadAll(po.DocNo);
            Assert.Equal(vendor, loaded.VendorRef.Id);
            Assert.Equal(payTo, loaded.BillAddressRef.Id);
            Assert.Equal(po.StatusRef.Id, loaded.StatusRef.Id);
            var line = Assert.Single(loaded.GetPurchaseOrderLineItems());
            Assert.Equal(part.Id, line.ItemRef.Id);
            Assert.Equal(3m, line.Quantity);
            Assert.Equal(2.5m, line.Cost);
        }

        [Fact]
        public void ShipDocIsSavedListedAndLoaded()
        {
            int customer, shipTo;
            using (var db = fx.Connect())
            {
                customer = Convert.ToInt32(db.ExecScalar("INSERT INTO Customer (FullName, Name) VALUES ('Shipped to', 'Shipped to') SELECT IDENT_CURRENT('Customer')"));
                shipTo = Convert.ToInt32(db.ExecScalar("INSERT INTO tblAddresses (AddTitle, AddSourceID, AddAddr1, AddCity) VALUES ('Dock', " + customer + ", '2 Quay St', 'Springfield') SELECT IDENT_CURRENT('tblAddresses')"));
            }
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            var session = fx.Session();
            var sd = new ShipDocService(session).Save(new ShipDoc(session) { IsNew = true, CustomerRef = new EntityRef { Id = customer }, ShipToRef = new EntityRef { Id = shipTo },
                                                                            Date = DateTime.Today, LocationRef = new EntityRef { Id = 10 } });
            Assert.True(sd.DocNo > 0);
            // the list and the loader build the ship doc with its parameterless constructor and fill its tax amounts
            Assert.Contains(new ShipDocService(fx.Session()).PagedList(new Filter(), new Sort(), new Paging { PageNumber = 1, RecordsPerPage = 20 }), d => d.DocNo == sd.DocNo);
            var loaded = new ShipDocService(fx.Session()).LoadAll(sd.DocNo);
            Assert.Equal(customer, loaded.CustomerRef.Id);
            Assert.Equal(shipTo, loaded.ShipToRef.Id);
        }
    }
}
