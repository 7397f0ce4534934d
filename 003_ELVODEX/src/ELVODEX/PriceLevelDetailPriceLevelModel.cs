/*
 * Adds a child price level under a parent price level from posted form fields, and stores a new
 * order for such links. Save fills Data from the form, copies the rate of the chosen price level,
 * links the record to the parent id and places it after the parent's last display order. Reorder
 * sets each link's display order from its position in an array of ids.
 */
using System;

namespace ELVODEX
{
    public class PriceLevelDetailPriceLevelModel : AppPageModel
    {
        public FenneNix.PriceLevelDetail Save(System.Web.Mvc.FormCollection formCollection)
        {
            Data = new FenneNix.PriceLevelDetailPriceLevel();
            string strParentType = formCollection["ParentType"];
            // Convert.ToInt32 gives 0 for a missing field and throws FormatException for
            // non-numeric text.
            int ParentId = Convert.ToInt32(formCollection["ParentId"]);
            FormParsingHelper.ParseFormsCollection(this.Data, formCollection, null, null);
            // Enum.Parse throws when ParentType is missing or names no member of the enum.
            FenneNix.PriceLevelTypeEnum pType = (FenneNix.PriceLevelTypeEnum)Enum.Parse(typeof(FenneNix.PriceLevelTypeEnum), strParentType);
            dynamic priceService = FenneNix.DataServiceHelper.GetService(FenneNix.RecordTypeEnum.PriceLevel, this.AppSession);
            FenneNix.PriceLevel pRef = priceService.Load(Data.DetailPriceLevelRef.Id);
            this.Data.PriceLevelRef = new FenneNix.EntityRef() { Id = ParentId };
            Data.Rate = pRef.Rate;
            dynamic service = FenneNix.DataServiceHelper.GetService(FenneNix.RecordTypeEnum.PriceLevelDetailPriceLevel, this.AppSession);
            dynamic displayorder = service.GetLastDisplayOrderValue(ParentId);
            // If the parent's last display order is 4, the new link gets 5.
            Data.DisplayOrder = displayorder + 1;
            service.Save(Data);
            return Data;
        }

        public void Reorder(int[] data)
        {
            if (data != null)
            {
                dynamic service = FenneNix.DataServiceHelper.GetService(FenneNix.RecordTypeEnum.PriceLevelDetailPriceLevel, this.AppSession);
                for (int i = 0; i < data.Length; i++)
                {
                    this.Data = service.Load(data[i]);
                    // Array position becomes the display order, so ids [7, 3] give record 7 order
                    // 0 and record 3 order 1.
                    this.Data.DisplayOrder = i;
                    service.Save(Data);
                }
            }
        }

        public FenneNix.PriceLevelDetailPriceLevel Data { get; set; }

        public int ParentId { get; set; }

        public FenneNix.PriceLevelTypeEnum ParentType { get; set; }

        public int BasePriceLevelId { get; set; }
    }
}
