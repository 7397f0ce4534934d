/*
 * Edits a single line of a count: it shows four fixed fields in one column, offers a dropdown of
 * active units of measure, and saves the posted values as a new CountItem through
 * CountItemService. Here LoadAll loads the lookup lists, property units and layout before the
 * data, because this layout does not depend on the record. ParentId is an ordinary settable
 * property.
 */
using System.Collections.Generic;
using System.Linq;

using FenneNix;

namespace ELVODEX
{
    public class CountItemEditModel : GenericEditorModel<CountItem>, IEditModelExtention
    {
        public CountItemEditModel() : base(RecordTypeEnum.CountItem, false) { }

        public List<DisplayContainer> DisplayContainers { get; set; }

        public override void LoadLookupLists()
        {
            // Uoms
            UomService uomService=new UomService(this.AppSession);

            // only active UOMs
            List<FilterField> uomFilter=new List<FilterField>() {
                new FilterField() {
                    // Filters on the yes/no IsActive flag being 1.
                    FilterValueArray="1",
                    PropertyName=Uom.PropertyMetaData.IsActive.PropertyName,
                    Operator=FilterOpEnum.ncEqualTo,
                    FieldType=DataTypeEnum.ncYesNo
                }
            };

            // The query is deferred, so the units are fetched when the list is enumerated.
            IEnumerable<System.Web.Mvc.SelectListItem> uoms=from l in uomService.List(uomFilter)
                                                            select new System.Web.Mvc.SelectListItem() { Value=l.Id.ToString(), Text=l.Name };
            this.LookupLists.Add(CountItem.PropertyMetaData.UomRef.PropertyName, uoms);
        }

        public int ParentId { get; set; }

        public void LoadDisplayContainers()
        {
            this.DisplayContainers=new List<DisplayContainer>();

            // The layout is fixed: item, bin, lot or serial number and counted quantity in rows 1
            // to 4 of column 1, with no field for the system quantity.
            PropertiesContainer properties=new PropertiesContainer() {
                DisplayOrder=1,
                DisplayUnits=new List<DisplayUnit>() {
                    new DisplayProperty() { Column=1, Row=1, PropertyName=CountItem.PropertyMetaData.ItemRef.PropertyName },
                    new DisplayProperty() { Column=1, Row=2, PropertyName=CountItem.PropertyMetaData.BinRef.PropertyName },
                    new DisplayProperty() { Column=1, Row=3, PropertyName=CountItem.PropertyMetaData.LotOrSerialNo.PropertyName },
                    new DisplayProperty() { Column=1, Row=4, PropertyName=CountItem.PropertyMetaData.QuantityCounted.PropertyName }
                }
            };

            this.DisplayContainers.Add(properties);
        }

        public override int SaveData(System.Web.Mvc.FormCollection formCollection)
        {
            // Loads the custom field schema before the record is built from the form.
            this.GetCustomFieldSchema();

            this.Data=new CountItem();

            CountItemService countItemService=new CountItemService(this.AppSession);
            FormParsingHelper.ParseFormsCollection(this.Data, formCollection);

            // make sure bin quant[qty in bin] is never modified
            countItemService.ExcludeProperties=new string[] { CountItem.PropertyMetaData.QuantityInSystem.PropertyName };
            // Save returns the stored item, which replaces Data, so the returned Id is the one
            // that was saved.
            this.Data=countItemService.Save(this.Data);

            return this.Data.Id;
        }

        public void LoadAll(int id)
        {
            // Passes true to the role check when id is 0, that is, when a new item is being
            // created.
            this.CheckRole(id==0);

            this.LoadLookupLists();
            this.LoadPropertyUnits(LayoutTypeEnum.Editor);
            this.LoadDisplayContainers();
            this.LoadData(id);
        }
    }
}
