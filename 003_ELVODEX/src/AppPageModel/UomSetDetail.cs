/*
 * Builds a view model for editing a unit-of-measure set. From the given detail rows it presets the
 * primary, sold-as, purchased-as and used-as unit ids, and it fills the lookup lists used for
 * dropdowns. When rows exist, the constructor reads the flags and builds "AlternatesList" from the
 * non-primary rows. It then always adds "PrimaryList", built from active units fetched through
 * UomService with the page's AppSession.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
    public class UomSetDetailModel : AppPageModel
    {
        public UomSetDetailModel(List<UomSetDetail> uomsetdetails)
        {
            // Both collections are created before any check, so they are non-null even when the
            // list passed in is null or empty.
            Alternates = new List<UomSetDetail>();
            LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
            if ((uomsetdetails != null) && (uomsetdetails.Count > 0))
            {
                //get all the flags that we need to preset
                UomSetDetail primary = uomsetdetails.FirstOrDefault(x => x.IsPrimary == true);
                // FirstOrDefault takes the first flagged row, so if several rows carry a flag only
                // the first counts. With no flagged row, or a row without UomRef, the property
                // keeps the int default 0; the same applies to the three lines below.
                if ((primary != null) && (primary.UomRef != null)) { PrimaryUOM = primary.UomRef.Id; }
                UomSetDetail soldas = uomsetdetails.FirstOrDefault(x => x.IsSoldAs == true);
                if ((soldas != null) && (soldas.UomRef != null)) { SoldAs = soldas.UomRef.Id; }
                UomSetDetail purchasedas = uomsetdetails.FirstOrDefault(x => x.IsPurchaseAs == true);
                if ((purchasedas != null) && (purchasedas.UomRef != null)) { PurchasedAs = purchasedas.UomRef.Id; }
                UomSetDetail usedas = uomsetdetails.FirstOrDefault(x => x.IsUsedAs == true);
                if ((usedas != null) && (usedas.UomRef != null)) { UsedAs = usedas.UomRef.Id; }
                LoadLookupListByDetails(uomsetdetails);
            }
            // This runs whatever the input, so the "PrimaryList" key is always present, while
            // "AlternatesList" exists only when detail rows were given.
            LoadLookupLists();
        }

        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }
        public List<UomSetDetail> Alternates { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(ErrorMessageResourceName = "Required",ErrorMessageResourceType=typeof(ValidationErrors))]
        public int PrimaryUOM { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public int SoldAs { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public int PurchasedAs { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public int UsedAs { get; set; }

        private void LoadLookupLists()
        {
            List<FilterField> ff = new List<FilterField>();
            // Keeps only units whose IsActive yes/no field equals 1.
            ff.Add(new FilterField() { FilterValueArray = 1.ToString(), PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            IEnumerable<SelectListItem> items = new UomService(AppSession).List(ff).Select(l => new SelectListItem
            {
                Value = l.Id.ToString(),
                Text = l.Name
            });
            LookupLists.Add("PrimaryList", items);
        }
        private void LoadLookupListByDetails(List<UomSetDetail> uomSetDetails)
        {
            // For example, rows [A primary, B, C] give Alternates [B, C] and two dropdown items
            // whose values are the ids of their units.
            Alternates = uomSetDetails.Where(x => x.IsPrimary == false).ToList();
            IEnumerable<SelectListItem> items = Alternates.Select(a => new SelectListItem
            {
                Value = a.UomRef.Id.ToString(),
                Text = a.UomRef.Name
            });
            LookupLists.Add("AlternatesList", items);
        }
    }
}
