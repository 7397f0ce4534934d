/*
 * Models shipment packages and their packed item lines, plus a service that loads, saves and
 * deletes them inside database transactions while keeping the shipment document's package count
 * and reference in step. Package and PackageItem carry attributes that map properties to columns
 * and joins. Their Details list is filled separately by LoadDetails and written back item by item
 * in SaveAll. GetUnpackagedItems compares a shipment's line quantities with what earlier packages
 * already hold and offers the remaining quantities. GenerateUCC128 builds a 20-character package
 * code from company preferences and ends it with a modulo-10 check digit.
 */
#region references

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using FenneNix.Resources;

#endregion

namespace FenneNix
{
    /// <summary>
    /// Event data that carries a name-to-value dictionary for a record.
    /// </summary>
    public class ReRecordEventArgs : EventArgs
    {
        private readonly Dictionary<string, object> _dict;

        public Dictionary<string, object> Dict => _dict;

        /// <summary>
        /// The passed dictionary is stored as is, not copied, so later changes made through either
        /// reference are seen by both.
        /// </summary>
        public ReRecordEventArgs(Dictionary<string, object> businessObject)
        {
            _dict = businessObject;
        }
    }


    /// <summary>
    /// A package on a shipment document, keyed by DocNo and TranType, with its packed items held in
    /// Details.
    /// </summary>
    public class Package : IAORecord
    {
        /// <summary>
        /// Details and RecordInfo start non-null, so code such as the loop in SaveAll can enumerate
        /// Details on a new package without a null check.
        /// </summary>
        public Package()
        {
            Details = new List<PackageItem>();
            RecordInfo = new RecordInfoDetail();
        }

        [NCColumn("PkgId")]
        [NCReadOnly]
        public int Id { get; set; }

        [NCColumn("SDID")]
        [NCReadOnly]
        public int DocNo { get; set; }

        [NCColumn("TranTypeId")]
        [NCReadOnly]
        public RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// Zero means not yet numbered; SaveAll then assigns the next sequence number for the
        /// document before saving.
        /// </summary>
        [NCColumn("SeqNo")]
        public int PackageNo { get; set; }

        [Display(ResourceType = typeof (PropertyNames))]
        [UIHint("Code")]
        [NCColumn("PkgCode")]
        public string PackageCode { get; set; }

        [Display(ResourceType = typeof (PropertyNames))]
        [NCColumn(Name = "TrackingNo")]
        [UIHint("Track")]
        public string TrackingNo { get; set; }

        /// <summary>
        /// Length, Width, Height and Weight are nullable, and RangeAttribute treats null as valid,
        /// so only a supplied negative value or one above Int32.MaxValue fails validation.
        /// </summary>
        [Display(ResourceType = typeof (PropertyNames))]
        [Range(0, Int32.MaxValue,
            ErrorMessageResourceName = "Range",
            ErrorMessageResourceType = typeof (ValidationErrors))]
        [UIHint("Length")]
        public decimal? Length { get; set; }

        [Display(ResourceType = typeof (PropertyNames))]
        [Range(0, Int32.MaxValue,
            ErrorMessageResourceName = "Range",
            ErrorMessageResourceType = typeof (ValidationErrors))]
        public decimal? Width { get; set; }

        [Display(ResourceType = typeof (PropertyNames))]
        [Range(0, Int32.MaxValue,
            ErrorMessageResourceName = "Range",
            ErrorMessageResourceType = typeof (ValidationErrors))]
        [UIHint("Height")]
        public decimal? Height { get; set; }

        [Display(ResourceType = typeof (PropertyNames))]
        [Range(0, Int32.MaxValue,
            ErrorMessageResourceName = "Range",
            ErrorMessageResourceType = typeof (ValidationErrors))]
        [UIHint("Weight")]
        public decimal? Weight { get; set; }

        public List<CustomFieldData> CustomFields { get; set; }

        /// <summary>
        /// Names the table that custom fields are tied to; it is excluded from load and save, so it
        /// is never read from or written to a column.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public string CustomFieldTable
        {
            get { return "tblShipDocPkgs"; }
        }

        [NCReadOnly]
        [NCRecordInfoColumns(
            CreatedDate = "CreatedDateTime",
            ModifiedDate = "ModifiedDateTime",
            CreatedBy = "UserCreated",
            ModifiedBy = "UserLastModified"
            )]
        public virtual RecordInfoDetail RecordInfo { get; set; }

        [Display(ResourceType = typeof (PropertyNames))]
        [NCJoinField(TableName = "PackageType", ForeignKey = "PackageTypeID", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PackageType)]
        [UIHint("Package Type")]
        public EntityRef PackageTypeRef { get; set; }

        /// <summary>
        /// Excluded from load, save and layout, so the base service never fills or writes it;
        /// LoadDetails fills it and SaveAll saves each item itself.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public List<PackageItem> Details { get; set; }

        public decimal? Cost { get; set; }

    }

    /// <summary>
    /// One packed line inside a package, identified by shipment line number, item and lot or serial
    /// number.
    /// </summary>
    public class PackageItem : IAORecord
    {
        [NCColumn("PkgItemId")]
        [NCReadOnly]
        public int Id { get; set; }

        /// <summary>
        /// Links the item to its package; SaveAll fills it from the saved package when it is zero
        /// or negative.
        /// </summary>
        [NCExcludeFromLayout]
        [NCReadOnly]
        public int PkgId { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCReadOnly]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner)]
        public EntityRef ItemRef { get; set; }

        [NCColumn(Name = "LineNumber")]
        [NCReadOnly]
        public Int16 LineNo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("LotSer")]
        [NCReadOnly]
        public string LotOrSerialNo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "Qty")]
        [UIHint("Quantity")]
        [Range(0, Int32.MaxValue,
            ErrorMessageResourceName = "Range",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal Quantity { get; set; }

        /// <summary>
        /// QuantityRequired and IsNew live only in memory because they are excluded from load and
        /// save.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        public decimal QuantityRequired { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn("SeqNo")]
        [NCReadOnly]
        public int DisplayOrder { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<CustomFieldData> CustomFields { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public string CustomFieldTable
        {
            get { return "tblShipDocPkgItems"; }
        }

        /// <summary>
        /// GetUnpackagedItems sets this on every item it returns, including items that reuse an
        /// existing record Id.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public bool IsNew { get; set; }

        public PackageItem()
        {
        }
    }

    /// <summary>
    /// Data access for packages, bound to the package table and its PkgId key.
    /// </summary>
    public class PackageService : DataServiceAttributes<Package>
    {
        public PackageService(SessionInfo session)
            : base(session, "tblShipDocPkgs", "PkgId", RecordTypeEnum.Package, false) { }

        /// <summary>
        ///     Load Package for shipment
        /// </summary>
        /// <param name="docNo">Document Id</param>
        /// <param name="rType">Doc Type</param>
        public Package Load(int docNo, RecordTypeEnum rType)
        {
            // Selects the package by shipment document number and transaction type, then attaches
            // its items.
            var pak = Load(String.Format("where sdid = {0} and trantypeid = {1}", docNo, (int) rType));
            LoadDetails(pak);

            return pak;
        }

        /// <summary>
        /// Overridden so that loading by key also fills Details, which Delete relies on when it
        /// reads the package first.
        /// </summary>
        public override Package Load(int id)
        {
            var pak = base.Load(id);
            LoadDetails(pak);

            return pak;
        }

        /// <summary>
        ///     Deletes the package and updates the SDNumOfPackages and SDShipdocRef
        /// </summary>
        public override bool Delete(int id)
        {
            // DB is set before the count query so GetPackageCount sees an existing context, runs
            // inside this transaction and does not close the connection early.
            DB = AppSession.GetDBContext();

            // The package is read before deletion because DocNo and TranType are needed afterwards
            // to recount the document's packages.
            var package = Load(id);

            try
            {
                DB.OpenConnection();
                DB.StartTransaction();

                //delete the package
                base.Delete(id);

                //update SDNumOfPackages & Remove header tracking no.
                var count = GetPackageCount(package.DocNo, package.TranType);
                // The tracking reference on the document is cleared only when no packages remain;
                // for example, deleting one of two packages leaves a count of 1 and keeps the
                // reference.
                var updateConfigSql =
                    string.Format(
                        "UPDATE [tblShipDoc] SET SDNumOfPackages = {0}, [SDShipDocRef] = " + (count == 0 ? "null" : "[SDShipDocRef]") + "   WHERE SDID = {1} and SDTranType = {2}",
                        count, package.DocNo, (int) package.TranType);
                DB.ExecNonQuery(updateConfigSql);

                DB.CommitTransaction();

                return true;
            }
            catch
            {
                // The rollback and rethrow undo both the delete and the header update, so the
                // count never drifts from the rows.
                if (DB.HasTransaction) DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }


        /// <summary>
        /// Lists the package's items through a hidden PkgId filter and replaces Details with the
        /// result.
        /// </summary>
        private void LoadDetails(Package pak)
        {
            var service = new PackageItemService(AppSession);
            var filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, FieldName = "PkgId", FilterValueArray = pak.Id.ToString() });
            pak.Details = service.List(filters);
        }

        /// <summary>
        /// Returns one more than the highest SeqNo for the document and type, or 1 when none exist
        /// because ISNULL turns the empty MAX into 0; with SeqNo values 1, 2 and 3 it returns 4.
        /// </summary>
        public object GetSeqNo(int docno,int trantype)
        {
            DBConn dbcon = AppSession.GetDBContext();
            var strSQL = "";
            using (dbcon.Connection)
            {
                strSQL += String.Format(CultureInfo.InvariantCulture,
                    " select ISNULL(MAX([SeqNo]),0) + 1 from [tblShipDocPkgs] where SDID = {0} and TranTypeId = {1}",
                    docno, trantype);
                var obj = dbcon.ExecScalar(strSQL);
                dbcon.CloseConnection();
                return obj;
            }
        }

        /// <summary>
        /// Saves the package, removes the deleted items, saves the rest, then updates the
        /// document's package count, all in one transaction; count and trackNo return the results,
        /// and trackNo is left unchanged unless the single-package case applies.
        /// </summary>
        public Package SaveAll(Package data, ref int count, ref string trackNo,List<PackageItem> deleted=null)
        {
            DBConn dbcon = AppSession.GetDBContext();
            try
            {
                dbcon.OpenConnection();
                dbcon.StartTransaction();
                if (data.PackageNo == 0)
                {
                    // Numbering happens inside the transaction and before Save so the stored row
                    // already carries its sequence number.
                    data.PackageNo = Convert.ToInt32(GetSeqNo(data.DocNo, (int)data.TranType));
                }
                Save(data);

                // The item service shares this connection and transaction, so item deletes and
                // saves roll back together with the package.
                var service = new PackageItemService(AppSession) { DB = dbcon };

                if(deleted!=null)
                    deleted.ForEach(d=>service.Delete(d.Id));

                // Runs after Save(data), whose result supplies data.Id for items that have no
                // package yet.
                foreach (var item in data.Details)
                {
                    if (item.PkgId <= 0)
                        item.PkgId = data.Id; //set table id after saving data 
                    service.Save(item);
                }

                var updateConfigSql = string.Empty;

                //update SDNumOfPackages 
                var pkgCount = GetPackageCount(data.DocNo, data.TranType);
                // get trackingno on only 1 package.Help to save tracking no as doc recordID
                if (pkgCount == 1 && !string.IsNullOrEmpty(data.TrackingNo))
                {
                    updateConfigSql =
                     string.Format("UPDATE [tblShipDoc] SET [SDShipDocRef] = '{0}', SDNumOfPackages = {3} WHERE SDID = {1} and SDTranType = {2}",
                        data.TrackingNo.Replace("'", "''"), data.DocNo, (int) data.TranType, pkgCount);
                    dbcon.ExecNonQuery(updateConfigSql);

                    trackNo = data.TrackingNo;
                }
                else
                {
                    updateConfigSql =
                    string.Format("UPDATE [tblShipDoc] SET SDNumOfPackages = {0} WHERE SDID = {1} and SDTranType = {2}",
                                    pkgCount, data.DocNo, (int) data.TranType);
                    dbcon.ExecNonQuery(updateConfigSql);
                }
                count = pkgCount;

                // Commit happens only if a transaction is still open; any failure above rolls back
                // and rethrows.
                if (dbcon.HasTransaction) dbcon.CommitTransaction();

            }
            catch
            {
                if (dbcon.HasTransaction) dbcon.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(dbcon);
            }

            return data;
        }

        /// <summary>
        /// Works out what quantities of a shipment are not yet packed. With pckId, items that are
        /// partly packed reuse the record Id from that package, so editing a package updates its
        /// row instead of adding one.
        /// </summary>
        public List<PackageItem> GetUnpackagedItems(ShipDoc SD, int pckId = 0)
        {
            var packageItem = new List<PackageItem>();
            var r = new Random();
            var shipService = new ShipDocService(AppSession);
            // Only item types that track quantity take part; other lines are never offered for
            // packing.
            var lineitems = SD.GetShipDocLineItems().Where(i => i.ItemType.IsTrackQuantityType());
            // non tracked lot or serial 
            var nonTL =
                lineitems.Where(i => i.TrackLotOrSerial.Equals(false))
                    .Select(i => new PackageItem{
                         LineNo = i.LineNo,
                         ItemRef = i.ItemRef,
                         Quantity = i.Quantity,
                         LotOrSerialNo = string.Empty
                    }).ToList();
           
            // Lot or serial tracked lines are flattened through their bins to individual lots and
            // grouped by item, line and lot number. The same lot spread over two bins with 3 and 2
            // units becomes one entry of 5.
            nonTL.AddRange(lineitems
                                .Where(i => i.TrackLotOrSerial.Equals(true))
                                .SelectMany(i=>i.Bins, (i,b)=>new{i,b})
                                .SelectMany(a=>a.b.LotOrSerials, (a, l) => new { a, l})
                                .GroupBy(a=>new{a.l.ItemRef, LineNo=a.a.i.LineNo, a.l.LotOrSerialNo}, a=>a.l)
                                .Select(g => new PackageItem{
                                     LineNo = g.Key.LineNo,
                                     ItemRef = g.Key.ItemRef,
                                     LotOrSerialNo = g.Key.LotOrSerialNo,
                                     Quantity = g.Sum(f=>f.Quantity)
                                })
                                .ToList());


            var service = new PackageItemService(AppSession);

            var filters = new List<FilterField>();
           List<Package> paks;
            filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = SD.DocNo.ToString()});
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = string.Format("{0}", (int)SD.TranType) });
            paks = List(filters);
            // With no packages yet, every candidate is unpacked at full quantity and only needs a
            // temporary Id.
            if (paks.Count == 0)
            {
                foreach (var packageItem1 in nonTL)
                {
                    packageItem1.IsNew = true;
                    // Temporary Ids are random values from 0 to 9999 that no other candidate
                    // holds. Zero is never taken because the current item still has Id 0 and
                    // counts as a clash.
                    while (packageItem1.Id == 0)
                    {
                        var newId = r.Next(0, 10000);
                        if (nonTL.Where(x => x.Id == newId).Count() == 0)
                        {
                            packageItem1.Id = newId;
                            break;
                        }
                    }
                }
                return nonTL.OrderBy(l => l.LineNo).ToList();
            }
            filters.Clear();
            // Loads every item in all of the document's packages at once with an IN filter over
            // their Ids.
            filters.Add(new FilterField { PropertyName = "PkgId", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", paks.Select(p => p.Id).ToArray()) });
            var pi = service.List(filters);
            // Packed quantities are summed per item Id, line and lot, giving the total already
            // packed across all packages.
            var packageItems =
                pi.GroupBy(p => new {p.ItemRef.Id, p.LineNo, p.LotOrSerialNo})
                    .Select(g => new PackageItem{
                        LineNo = g.Key.LineNo,
                        ItemRef = new EntityRef { Id= g.Key.Id},
                        LotOrSerialNo = g.Key.LotOrSerialNo,
                        Quantity = g.Sum(f=>f.Quantity)

                    }).ToList();

            // A candidate with no packed match is kept whole, and a partly packed one is kept with
            // the difference; a fully or over-packed candidate is dropped.
            foreach (var item in nonTL)
            {
                var tempItem = packageItems.Where(e => e.LotOrSerialNo == item.LotOrSerialNo && e.LineNo.Equals(item.LineNo)&& e.ItemRef.Id.Equals(item.ItemRef.Id)).FirstOrDefault();
                if (tempItem == null)
                    packageItem.Add(item);
                else if (tempItem.Quantity < item.Quantity)
                {
                    var recItem =
                        pi.Where(
                            e =>
                                e.LotOrSerialNo == item.LotOrSerialNo && e.LineNo.Equals(item.LineNo) &&
                                e.ItemRef.Id.Equals(item.ItemRef.Id) && e.PkgId == pckId).FirstOrDefault();
                    if (recItem != null)
                        item.Id = recItem.Id; //Use same record ID if there is record for same item in the save package
                    // For example, a line of 10 with 4 already packed is offered as 6.
                    item.Quantity -= tempItem.Quantity; //Takeout the amount already packaged for that line item
                    packageItem.Add(item);
                }
            }

            // Items that have no reused Id get temporary Ids the same way as in the no-package
            // case, checked only against this result list.
            foreach (var packageItem1 in packageItem)
            {
                packageItem1.IsNew = true;
                while (packageItem1.Id == 0)
                {
                    var newId = r.Next(0, 10000);
                    if (packageItem.Where(x => x.Id == newId).Count() == 0)
                    {
                        packageItem1.Id = newId;
                        break;
                    }
                }
            }
            return packageItem.OrderBy(l => l.LineNo).ToList();
        }

        /// <summary>
        /// Counts the packages stored for one document and type. An existing DB context is reused
        /// and left open; otherwise a new one is taken and closed after the query.
        /// </summary>
        public int GetPackageCount(int docNo, RecordTypeEnum tranType)
        {
            bool useContext = false;
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            else
                useContext = true;
            string sql = string.Format(@" SELECT COUNT(*) FROM tblShipDocPkgs  " +
                                       " WHERE TranTypeId = {0} AND SDID = {1} ", (int)tranType, docNo);

            try
            {   
                return Convert.ToInt32(DB.ExecScalar(sql));
            }
            finally{
                if (!useContext)
                    DBFunc.HandleCloseConnection(DB);
            }
                
        }

        /// <summary>
        /// Builds a 17-digit body from the extension digit, the company prefix and a sequence
        /// number padded to fit. It wraps the body as two zeros + body + check digit and returns an
        /// empty string when the preferences are unusable.
        /// </summary>
        public string GenerateUCC128()
        {
            char[] UCC128 = new char[17];

            int iLength, iFillerBlanks;
            long lSumOdd, lSumEvenTimes3, lSumEvenTimes3PlusOdd, lCheckDigit, lCounter;

            string sError, sCheckDigit, sUCCPrefix;

            CompanyPrefService service = new CompanyPrefService(AppSession);

            sCheckDigit = (string)service.GetPrefValue("Extension_Digit", typeof(string), "");
            sUCCPrefix = (string)service.GetPrefValue("UCC_Company_Prefix", typeof(string), "");

            // The prefix must be 6 to 9 digits, and the sequence part fills the other 16 minus
            // that many places; a 7-digit prefix leaves 9.
            if (sUCCPrefix.Length < 6 || sUCCPrefix.Length > 9)
            {
                return "";
            }

            iFillerBlanks = 16 - sUCCPrefix.Length;
     

            // The stored next sequence value is padded with leading zeros or cut to its rightmost
            // digits to fit. With 9 places, "12345" becomes "000012345" and "12345678901" becomes
            // "345678901".
            sError = (string)service.GetPrefValue("PackagesNextSeqID", typeof(string), "111111111");

            if (sError.Length < iFillerBlanks)
            {
                while (sError.Length < iFillerBlanks)
                {
                    sError = "0" + sError;
                }
            }
            else if (sError.Length > iFillerBlanks)
            {
                sError = sError.Substring(sError.Length - iFillerBlanks);
            }

            //Normal checking for UCC-128 

            if (sCheckDigit.Length != 1 && sError.Length != iFillerBlanks)
            {
                return "";
            }

            long number = 0;
            // Each of the three parts must parse as a long; the parsed value itself is not used.
            if (!long.TryParse(sCheckDigit, out number) || !long.TryParse(sUCCPrefix, out number) || !long.TryParse(sError, out number))
            {
                return "";
            }
            
            // Body layout is index 0 for the extension digit, indexes 1 to the prefix length for
            // the prefix, and the following places up to index 16 for the sequence.
            UCC128[0] = Convert.ToChar(sCheckDigit);
            //' Copy sUCCPrefix in elements 1 to 9 of array UCC128

            iLength = sUCCPrefix.Length;

            for (lCounter = 1; lCounter <= iLength ; lCounter++)
            {
                UCC128[lCounter] = Convert.ToChar(sUCCPrefix.Substring((int)(lCounter - 1), 1));
            }

            //' add sError to the UCC128 array
            var iPrefixLength = iLength;
            iLength = sError.Length;
            for (lCounter = 1; lCounter <= iLength; lCounter++)
            {

                UCC128[lCounter + iPrefixLength] = Convert.ToChar(sError.Substring((int)(lCounter - 1), 1));
            }


            // ' Calculate check digit
            // '
            // ' Multiply the sum of the digits in odd numbered 
            // ' positions by 3
            // '
            // ' Sum the digits in the even numbered positions
            // '
            lSumOdd = UCC128[0] + UCC128[2] + UCC128[4] + UCC128[6] + UCC128[8] + UCC128[10] + UCC128[12] + UCC128[14] + UCC128[16] - 9 * '0';
            // Subtracting 9 and 8 times '0' turns the summed characters into digit sums. Digits at
            // even indexes 0 to 16 are weighted by 3 and those at odd indexes by 1.
            lSumOdd *= 3;

            lSumEvenTimes3 = UCC128[1] + UCC128[3] + UCC128[5] + UCC128[7] + UCC128[9] + UCC128[11] + UCC128[13] + UCC128[15] - 8 * '0';
            lSumEvenTimes3PlusOdd = lSumOdd + lSumEvenTimes3;
            // The check digit brings the weighted total up to a multiple of ten: a total of 57
            // gives 3, and a total of 60 gives 10, which the next step turns into 0.
            lCheckDigit = 10 - (lSumEvenTimes3PlusOdd % 10);

            if (lCheckDigit == 10)
            {
                lCheckDigit = 0;
            }

            // The two leading zeros and the trailing check digit make the returned string 20
            // characters long.
            var myChars = UCC128.ToList();
            myChars.Insert(0, '0');
            myChars.Insert(0,'0');
            myChars.Insert(myChars.Count, Convert.ToChar(lCheckDigit.ToString()));
            string returnStr = string.Empty;
            myChars.ForEach(x=>returnStr = returnStr + x.ToString());
            return returnStr;
        }
    }
}
