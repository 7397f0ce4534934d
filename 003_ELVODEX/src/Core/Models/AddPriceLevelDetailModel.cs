/*
 * Builds and stores item entries for a price level detail, using ParentType as the pricing mode.
 * Add checks that the item is not yet used under ParentId, then loads it as an ItemBuyOrSell to
 * fill Data with cost, price and names. Save(ids) and GetItemIds pass bulk work to
 * PriceLevelDetailItemPriceService. Save(formCollection) checks for a duplicate, parses ParentType
 * and the form fields into Data, and then FinishSave picks the record kind to store from
 * ParentType. ParentId and ParentType must be set before Add or the bulk Save is called.
 */
using System;
using System.Collections.Generic;
using System.Web;
using FenneNix;

namespace ELVODEX
{
    public class AddPriceLevelDetailModel : AppPageModel
    {
        #region

        public int ParentId { get; set; }
        public PriceLevelTypeEnum ParentType { get; set; }

        #endregion

        public AddPriceLevelDetailModel() : base( true, false)
        {
            
        }


        public ItemToAdd Data { get; set; }

        /// <summary>
        /// With byPassDupError set, a duplicate item makes the method return quietly and leaves
        /// Data as it was, instead of throwing.
        /// </summary>
        public void Add(int id, bool byPassDupError = false)
        {
            var pldServiceItem = new PriceLevelDetailItemService(AppSession);

            if (pldServiceItem.IsItemUsed(id, ParentId))
            {
                
                if (byPassDupError)
                { 
                    return;
                }

                throw new Exception(FenneNix.Resources.ValidationErrors.ItemAlreadyAdded);
            }

            var service = new ItemService(AppSession);
            // Reads the item's table and id column through a generic service typed as
            // ItemBuyOrSell, which gives access to StdCost, Price and the descriptive fields.
            var itemService = new DataServiceAttributes<ItemBuyOrSell>
            (AppSession, service.TableName, service.IdCol,
                RecordTypeEnum.BuyOrSellItem);
            var buyOrSellItem = itemService.Load(id);

            Data = new ItemToAdd
            {
                Id = buyOrSellItem.Id,
                ParentId = ParentId,
                Cost = buyOrSellItem.StdCost,
                Price = (ParentType == PriceLevelTypeEnum.PercentRate)
                    ? 0
                    : buyOrSellItem.Price,
                FullName = buyOrSellItem.FullName,
                Description = buyOrSellItem.Description
            };
        }
        
        public int Save(List<int> ids)
        {
            var pldipService = new PriceLevelDetailItemPriceService(AppSession);
            // Returns the service's int result unchanged.
            return pldipService.AddMultipleIds(ParentId, ids, ParentType);
        }

        public List<int> GetItemIds(RecordTypeEnum filterType, int[] filterIds)
        {
            var pldipService = new PriceLevelDetailItemPriceService(AppSession);
            return pldipService.GetItemIds(filterType, filterIds);
        }

        public PriceLevelDetail Save(System.Web.Mvc.FormCollection formCollection)
        {
            var ItemId = Convert.ToInt32(formCollection["Id"]);
            var parentId = Convert.ToInt32(formCollection["ParentId"]);

            var pldiService = new PriceLevelDetailItemService(AppSession);

            // The duplicate check uses the parent id posted in the form, not the ParentId
            // property.
            if (pldiService.IsItemUsed(ItemId, parentId))
            {
                throw new Exception(FenneNix.Resources.ValidationErrors.ItemAlreadyAdded);
            }

            var pltString = formCollection["ParentType"];
            // Enum.Parse throws when the posted value is missing or does not match an enum name.
            ParentType = (PriceLevelTypeEnum)Enum.Parse(typeof(PriceLevelTypeEnum), pltString);

            Data = new ItemToAdd();

            FormParsingHelper.ParseFormsCollection(Data,formCollection);

            dynamic data = FinishSave();

            return data;
        }

        /// <summary>
        /// FixedPrice and RawPrice store NewPrice as a PriceLevelDetailItemPrice. PercentRate and
        /// StdCost store Rate as a PriceLevelDetailItemPercent. Any other type throws
        /// NotImplementedException. Data.Id and Data.ParentId come from the parsed form.
        /// </summary>
        PriceLevelDetail FinishSave()
        {
            dynamic data = null;
            switch (ParentType)
            { 
                case PriceLevelTypeEnum.FixedPrice:
                case PriceLevelTypeEnum.RawPrice:
                    data = new PriceLevelDetailItemPrice();
                    data.ItemRef = new EntityRef { Id = Data.Id };
                    data.PriceLevelRef = new EntityRef { Id = Data.ParentId };
                    data.NewPrice = Data.NewPrice;
                    dynamic itemPriceService = DataServiceHelper.GetService(RecordTypeEnum.PriceLevelDetailItemPrice, AppSession);
                    itemPriceService.Save(data);
                    break;
                case PriceLevelTypeEnum.PercentRate:
                case PriceLevelTypeEnum.StdCost:
                    data = new PriceLevelDetailItemPercent();
                    data.ItemRef = new EntityRef { Id = Data.Id };
                    data.PriceLevelRef = new EntityRef { Id = Data.ParentId };
                    data.Rate = Data.Rate;
                    dynamic itemPercentService = DataServiceHelper.GetService(RecordTypeEnum.PriceLevelDetailItemPercent, AppSession);
                    itemPercentService.Save(data);
                    break;
                default:
                    throw new NotImplementedException();
            }

            return data;
        }
    }
}
