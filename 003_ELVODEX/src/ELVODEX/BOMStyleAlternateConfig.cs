/*
 * Backs an editor for the style alternates of a BOM component. LoadAll pulls the alternate rows
 * for an id and the record itself through BOMComponentStyleAlternateService. GetStyleModel and
 * FixColumDefinitions build a style grid whose columns are trimmed to the item's style attributes
 * plus two alternate columns. LoadLookupLists fills the candidate item dropdown. The per-matrix
 * lookups read both the loaded alternate rows and that dropdown list, so LoadAll and
 * LoadLookupLists must run before AltItemRefByMatrixId or AltQtyByMatrixId.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class BOMStyleAlternateConfigModel : GenericEditorModel<BOMComponentStyleAlternate>, IEditModelExtention
    {
        public BOMStyleAlternateConfigModel()
            : base(RecordTypeEnum.BOMComponentStyleAlternate, true)
        {
        }
        
        #region IEditModelExtention Members

        public List<DisplayContainer> DisplayContainers
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        public void LoadDisplayContainers()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fills ListOfComponentsStyleToCompare from service.List(id) first, then loads Data for
        /// the same id through LoadData.
        /// </summary>
        public void LoadAll(int id)
        {
            BOMComponentStyleAlternateService service = new BOMComponentStyleAlternateService(AppSession);

            ListOfComponentsStyleToCompare = service.List(id);
            LoadData(id);
            
        }

        public override void LoadData(int id)
        {
            BOMComponentStyleAlternateService service = new BOMComponentStyleAlternateService(AppSession);
            Data = service.Load(id);
        }

        public void Save(BOMComponentStyleAlternate bomCSA)
        {
            BOMComponentStyleAlternateService service = new BOMComponentStyleAlternateService(AppSession);

            service.Save(bomCSA);
        }

        public int ParentId
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    
        public int[,] Matrix { get; set; }

        public StyleModel _styleModel { get; set; }
        /// <summary>
        /// Each of these helpers builds a new StyleModel rather than using _styleModel, so none of
        /// them depends on GetStyleModel having run.
        /// </summary>
        public StyleItem GetStyleItem(int rId)
        {
            StyleModel sm = new StyleModel();
            return sm.GetItem(rId);
        }
        
        public string GetCell(int cId)
        {
            StyleModel sm = new StyleModel();
            return sm.GetCellFor(cId);
        }
        public StyleAttributeSelection GetSelection(StyleItem si, int c)
        {
            StyleModel sm = new StyleModel();
            return sm.GetSelection(si, c);
        }

        public List<BOMComponentStyleAlternate> ListOfComponentsStyleToCompare { get; set; }

        /// <summary>
        /// Finds the first loaded alternate whose StyleMatrixId matches and returns null when there
        /// is none. Otherwise it returns the display text of the matching dropdown entry, which may
        /// also be null.
        /// </summary>
        public string AltItemRefByMatrixId(int matrixId)
        {
            var r = ListOfComponentsStyleToCompare.Where(altqty => altqty.StyleMatrixId == matrixId);
            var first = r.FirstOrDefault();
            if (first == null)
            {
                return null;
            }
            var id = first.AlternateItemRef.Id;
            // Takes the first list in LookupLists, which LoadLookupLists fills with the
            // AlternateItemRef entries, and matches on the Value string parsed back to an int. For
            // example, an entry with Value "42" matches an alternate item with Id 42.
            var name = LookupLists.FirstOrDefault().Value.Where(i => Convert.ToInt32(i.Value) == id).Select(i => i.Text).FirstOrDefault();
            return name;
        }
        /// <summary>
        /// Returns 0 when no alternate row has this matrix id, so a missing row looks the same as a
        /// zero quantity.
        /// </summary>
        public decimal AltQtyByMatrixId(int matrixId)
        {
            var r = ListOfComponentsStyleToCompare.Where(altqty => altqty.StyleMatrixId == matrixId).FirstOrDefault();
            return r == null ? default(decimal) : r.AlternateQuantityPer;
        }
        /// <summary>
        /// Prepares a StyleModel for editing the given id and keeps it in _styleModel for the view.
        /// </summary>
        public void GetStyleModel(int id)
        {
            StyleModel sm = new StyleModel();
            sm.PrepareForEditItems(id);
            _styleModel = sm;
        }

        public void FixColumDefinitions(StyleModel model)
        {
            // Keeps only the columns whose PropertyName equals the name of one of the model's
            // style attributes, so columns with no matching attribute are dropped.
            List<ListColumn> cd = model.ColumnDefinitions.Where(col => IsInAttribute(col.PropertyName, model)).ToList();
            // Appends an editable input column for the quantity and an editable dropdown for the
            // alternate item. Both have DisplayOrder 0, so they come after the kept attribute
            // columns in list order.
            cd.Add(new ListColumn { IsEditable = true, IfChanges= false, LabelTag= TagEnum.Account, PropertyName= "AlternateQuantityPer", DisplayOrder= 0, ShowLabel= true, RecordType= RecordTypeEnum.Adjustment, EditableContentType= FenneNix.UIElementsEnum.Input  });
            cd.Add(new ListColumn { IsEditable = true, IfChanges = false, LabelTag = TagEnum.Account, PropertyName = "AlternateItemRef.Name", DisplayOrder = 0, ShowLabel = true, RecordType = RecordTypeEnum.Adjustment, EditableContentType = FenneNix.UIElementsEnum.DropDown });
                    
            model.ColumnDefinitions = cd;
        }

        /// <summary>
        /// Checks the name against each attribute's StyleAttributeRef.Name using exact,
        /// case-sensitive string equality.
        /// </summary>
        private bool IsInAttribute(string name, StyleModel model)
        {
            foreach (ItemStyleAttribute sa in model.ItemAttributes)
            {
                if (sa.StyleAttributeRef.Name == name)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Loads the item first so that its ItemGroupRef.Id can limit the candidates to the same
        /// item group.
        /// </summary>
        public void LoadLookupLists(int itemid)
        {
            var serv = new ItemService(AppSession);
            var itemquery = serv.Load(itemid);
            // The hidden filters select items that are active ("1"), whose Type is Part or
            // Assembly, and whose item group equals the loaded item's group.
            List<FilterField> recordsFilter = new List<FilterField>() { new FilterField { FieldType = DataTypeEnum.ncYesNo, IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1" },
                                                                        new FilterField { IsHidden = true, PropertyName = "Type", Operator= FilterOpEnum.ncIn, FilterValueArray= String.Format("{0},{1}", (int)ItemTypeEnum.Part, (int)ItemTypeEnum.Assembly) },
                                                                        new FilterField { IsHidden = true, PropertyName = "ItemGroupRef.Id", Operator= FilterOpEnum.ncEqualTo, FilterValueArray= itemquery.ItemGroupRef.Id.ToString() }
                                                                      };

            List<Item> items = serv.List(recordsFilter);
            // Stores the items under the key "AlternateItemRef". Each item's Id string becomes the
            // option value and its Name becomes the option text.
            LookupLists.Add("AlternateItemRef", items.Select(i => new SelectListItem { Value = i.Id.ToString(), Text = i.Name }));

        }
    }  
}
