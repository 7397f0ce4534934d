/*
 * Loads, saves and deletes price levels and keeps their detail data in step. Load splits a signed
 * rate into a positive Rate plus a Discount sign, and Save multiplies them back together. Save
 * also fills TypeRef from Type and checks the date window and currency uniqueness. For volume
 * types it saves the level first and then syncs the volume breaks. LoadSelectionsJson returns the
 * breaks for editing with rates scaled the opposite way to Save, and Delete detaches items before
 * it removes a level.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class PriceLevelService : DataServiceAttributes<PriceLevel>
    {
        private SessionInfo _session;
        public PriceLevelService(SessionInfo session)
            : base(session, "tblPriceLevel", "PriceLevelID", RecordTypeEnum.PriceLevel, true)
        {
            _session = session;
        }

        /// <summary>
        /// For example, a stored Rate of -10 loads as Rate 10 with Discount -1, and a stored 10
        /// loads as Rate 10 with Discount 1; other types leave Discount at 0.
        /// </summary>
        public override PriceLevel Load(int id)
        {
            PriceLevel level = base.Load(id);

            switch (level.TypeRef.Id)
            {
                case (int)PriceLevelTypeEnum.CompanyWide:
                case (int)PriceLevelTypeEnum.CustomerDiscount:
                case (int)PriceLevelTypeEnum.CustomerMarkup:
                    level.Discount = level.Rate < 0 ? -1 : 1;
                    level.Rate = level.Rate * level.Discount;
                    break;
            }
            return level;
        }

        public override bool Delete(int id)
        {
            // Items that point at the level have PriceLevelID cleared before the level is removed.
            // Both steps run in one transaction, which is rolled back on failure and the error
            // rethrown.
            DB = AppSession.GetDBContext();
            try
            {
                DB.OpenConnection();
                DB.StartTransaction();

                DB.ExecNonQuery("update iteminventory set PriceLevelID = null where PriceLevelId = " + id);

                var res = base.Delete(id);
                DB.CommitTransaction();

                return res;
            }
            catch
            {
                DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override PriceLevel Save(PriceLevel data)
        {
            DB = AppSession.GetDBContext();
            try
            {
                bool iscompleted = false;
                // Falls back to the loaded Type when TypeRef is missing or unset; a zero Type
                // leaves TypeRef as it is.
                if (data.TypeRef == null || data.TypeRef.Id == 0)
                {
                    if (data.Type != 0)
                        data.TypeRef = new EntityRef { Id = (int)data.Type };
                }

                if (data.CheckStartEndDate)
                {
                    if (data.StartDate.HasValue && data.EndDate.HasValue)
                    {
                        // Only a start later than the end fails: equal dates give 0 days and pass,
                        // while a start two days after the end gives 2 and throws.
                        if ((data.StartDate.Value - data.EndDate.Value).TotalDays > 0)
                        {
                            throw new Exception(Resources.ValidationErrors.EndDateEqualOrGreaterThenStartDate);
                        }
                    }
                }

                if (data.TypeRef.Id == (int)PriceLevelTypeEnum.CurrencyPrice)
                {
                    // Any other price level already using this currency blocks the save, whatever
                    // its type; excluding the level's own Id lets an existing level be saved
                    // again.
                    string sql = string.Format(@"SELECT count(*) FROM [tblPriceLevel] where [PriceLevelID] <> {0} and [NCCurrencyID] = {1}", data.Id, data.CurrencyRef.Id);
                    if (Convert.ToInt32(DB.ExecScalar(sql)) > 0)
                    {
                        throw new Exception(Resources.ValidationErrors.DuplicateCurrencyPriceLevel);
                    }
                }

                switch (data.TypeRef.Id)
                {
                    case (int)PriceLevelTypeEnum.CompanyWide:
                    case (int)PriceLevelTypeEnum.CustomerDiscount:
                    case (int)PriceLevelTypeEnum.CustomerMarkup:
                        // Restores the sign that Load split off, e.g. Rate 10 with Discount -1 is
                        // stored as -10.
                        data.Rate = data.Rate * data.Discount;
                        break;
                    case (int)PriceLevelTypeEnum.VolumeDiscount:
                    case (int)PriceLevelTypeEnum.VolumeDiscountByPrice:
                        {
                            // The level is saved first so that a new one has its Id before the
                            // breaks reference it; iscompleted then skips the general save below.
                            data = base.Save(data);

                            iscompleted = true;
                            // Breaks with the same FromQuantity collapse to the first one
                            // submitted.
                            data.PriceLevelDetailVolume = data.PriceLevelDetailVolume.GroupBy(x => x.FromQuantity).Select(g => g.First()).ToList();
                            var savedExistingDetailsIds = data.PriceLevelDetailVolume.Where(i => i.Id != 0 && i.Id > 0).Select(i => i.Id).ToList();
                            var volumeDetailsService = new PriceLevelDetailVolumeService(AppSession);
                            // Stored breaks whose Id is not among the submitted ones are deleted,
                            // so the saved set matches the submitted list.
                            volumeDetailsService.List(new List<FilterField> { new FilterField { FilterValueArray = data.Id.ToString(), PropertyName = "PriceLevelRef.Id", Operator = FilterOpEnum.ncEqualTo , FieldType = DataTypeEnum.ncInt } })
                                .Where(i => !savedExistingDetailsIds.Contains(i.Id)).ToList()
                                .ForEach(i => volumeDetailsService.Delete(i.Id));
                            data.PriceLevelDetailVolume.ForEach(i =>
                            {
                                i.PriceLevelRef = new EntityRef { Id = data.Id };
                                if (data.TypeRef.Id == (int)PriceLevelTypeEnum.VolumeDiscount)
                                {
                                    // Volume discount rates arrive as percentages and are stored
                                    // as fractions, e.g. 5 becomes 0.05, and LoadSelectionsJson
                                    // multiplies by 100 again. Price-based volume levels keep the
                                    // rate as entered.
                                    i.Rate = i.Rate / 100;
                                }
                                volumeDetailsService.Save(i);
                            });

                            break;
                        }

                }
                if (!iscompleted)
                {
                    data = base.Save(data);
                }

                return data;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override string LoadSelectionsJson(PriceLevel Data)
        {
            // A saved level of a non-volume type gets an empty string. A new level yields an empty
            // JSON array, since it has no breaks yet.
            if (Data.Id != 0 && Data.TypeRef.Id != (int)PriceLevelTypeEnum.VolumeDiscount && Data.TypeRef.Id != (int)PriceLevelTypeEnum.VolumeDiscountByPrice)
            {
                return "";
            }
            var breaks = Data.Id == 0 ? new List<PriceLevelDetailVolume>() : new PriceLevelDetailVolumeService(AppSession).List(new List<FilterField> { new FilterField { FilterValueArray = Data.Id.ToString(), PropertyName = "PriceLevelRef.Id", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt } });
            breaks.ForEach(i => i.Rate = Data.TypeRef.Id == (int)PriceLevelTypeEnum.VolumeDiscount ? i.Rate * 100 : i.Rate);
            return JsonConvert.SerializeObject(breaks.OrderBy(i => i.FromQuantity));
        }

        public RecordTypeEnum GetDetailRecordType(PriceLevelTypeEnum priceLevelType)
        {
            // Types not listed fall back to the plain PriceLevelDetail record type.
            RecordTypeEnum recordType = RecordTypeEnum.PriceLevelDetail;
            switch (priceLevelType)
            {
                case PriceLevelTypeEnum.CustomerItemPrice:
                case PriceLevelTypeEnum.AddOnPrices:
                case PriceLevelTypeEnum.CurrencyPrice:
                    recordType = RecordTypeEnum.PriceLevelDetailItemPrice;
                    break;
                case PriceLevelTypeEnum.CustomerItemByPercentage:
                case PriceLevelTypeEnum.ItemMarkup:
                    recordType = RecordTypeEnum.PriceLevelDetailItemPercent;
                    break;
                case PriceLevelTypeEnum.VendorVolumeDiscount:
                case PriceLevelTypeEnum.VolumeDiscount:
                case PriceLevelTypeEnum.VolumeDiscountByPrice:
                case PriceLevelTypeEnum.VendorDiscount:
                case PriceLevelTypeEnum.VendorVolumeDiscountByCost:
                    recordType = RecordTypeEnum.PriceLevelDetailVolume;
                    break;
                case PriceLevelTypeEnum.CustomerItemDiscount:
                    recordType = RecordTypeEnum.PriceLevelDetailItemGroup;
                    break;
                case PriceLevelTypeEnum.CustomerPricingGroup:
                case PriceLevelTypeEnum.CustomerStackedPercentages:
                    recordType = RecordTypeEnum.PriceLevelDetailPriceLevel;
                    break;
            }
            return recordType;
        }

        public PriceLevel GetPriceLevelOfType(int type)
        {
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { PropertyName = "TypeRef.Id", FilterValueArray = type.ToString(), IsHidden = true, FieldType = DataTypeEnum.ncInt });
            // Returns the first level of the given type, or null when there is none.
            return List(filters).FirstOrDefault();
        }
    }
}
