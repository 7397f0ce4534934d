/*
 * Holds the page state for defining a style and its variation items: the style's attributes, the
 * values each attribute can take, and a grid of every combination of those values. PreToAdd fills
 * the choice lists for a new style and SaveNewStyle stores it. PrepareForEditItems loads a saved
 * style with its attributes and selections, sets Rows and Columns, builds the grid's column layout
 * and calls CreateMatrix. AddAll, AddItem and GetItem turn matrix rows into StyleItem records in
 * Data.Items, matched on the X, Y, Z, A and B slots. A second group of methods reads
 * bill-of-material alternates, and JsonStyleWizardModel is a separate property bag for a style
 * wizard.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{ 
    public class StyleModel : AppPageModel, IStyleModel
    {
        /// <summary>
        /// Built from AppSession in the constructor and used for loading, saving and SKU
        /// generation; SaveNewStyle builds its own StyleService instead.
        /// </summary>
        StyleService _styleservice;
        /// <summary>
        /// Backing fields for Rows and Columns; both stay 0 until PrepareForEditItems sets them.
        /// </summary>
        int _rows = 0;
        int _columns = 0;
        /// <summary>
        /// Every list starts empty rather than null, so methods that only add to them, such as
        /// PreToAdd adding to UomList, can run straight after construction.
        /// </summary>
        public StyleModel() : base()
        {
            _styleservice = new StyleService(AppSession);
            ItemAttributes = new List<ItemStyleAttribute>();
            AvailableAttributes = new List<StyleAttribute>();
            AvailableSelections = new List<StyleAttributeSelection>();
            UomList = new List<Uom>();
            ColumnDefinitions = new List<ListColumn>();
        }
        public Style Data { get; set; }
        public List<ItemStyleAttribute> ItemAttributes { get; set; }
        public List<StyleAttribute> AvailableAttributes { get; set; }

        /// <summary>
        /// RequiredAttribute checks for empty only on strings, so on this list it fails only when
        /// the value is null; an empty list still passes.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public List<StyleAttributeSelection> AvailableSelections { get; set; }
        public List<Uom> UomList { get; set; }
        public List<UomSet> UomSetList { get; set; }
        public bool UseUomSets { get; set; }
        public List<ItemGroup> GroupsList { get; set; }
        public string UsedAttributes { get; set; }

        /// <summary>
        /// Fills the choice lists for a new style. The single filter list fs keeps growing, so the
        /// IsActive filter applies to attributes, units and groups, while the item-type and Id
        /// filters apply to groups only.
        /// </summary>
        public void PreToAdd()
        {
            // The preference decides whether UomList or UomSetList is filled; the other stays as
            // it was, so UomSetList stays null when sets are off.
            UseUomSets = SessionHelper.GetPrefValue("EnableUOMSets", typeof(bool), false, null);
            var ssrv = new StyleAttributeService(this.AppSession);
            var fs = new List<FilterField>();
            fs.Add(new FilterField() { 
                IsHidden = true, 
                FieldType = DataTypeEnum.ncYesNo,
                PropertyName = "IsActive",
                FilterValueArray = "0",
                Operator = FilterOpEnum.ncNotEqualTo
            });
            AvailableAttributes = ssrv.List(fs);
            //get the uoms for us
            ItemGroupService igs;
            UomService uoms;
            UomSetService uoms_set;
            if (!UseUomSets)
            {
                uoms = new UomService(this.AppSession);
                // A default-constructed entry is placed ahead of the loaded units, so the list
                // always has at least one entry; UomSetList and GroupsList get the same leading
                // entry.
                UomList.Add(new Uom());
                UomList.AddRange(uoms.List(fs));
            }
            else
            {
                UomSetList = new List<UomSet>();
                uoms_set = new UomSetService(this.AppSession);
                UomSetList.Add(new UomSet());
                UomSetList.AddRange(uoms_set.List(fs));
            }
            //get the style groups
            fs.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "ItemType",
                FilterValueArray = string.Format("{0},{1},{2},{3}", 
                    (int)ItemTypeEnum.Part,
                    (int)ItemTypeEnum.Assembly,
                    (int)ItemTypeEnum.Service,
                    (int)ItemTypeEnum.GoodsItem
                ),
                Operator = FilterOpEnum.ncIn
            });
            igs = new ItemGroupService(this.AppSession);
            // Leaves out the group whose Id is SystemConsts.StyleItemGroupId.
            fs.Add(new FilterField() { 
                IsHidden = true, 
                PropertyName = "Id",
                FilterValueArray = SystemConsts.StyleItemGroupId.ToString(),
                Operator = FilterOpEnum.ncNotEqualTo
            });

            GroupsList = new List<ItemGroup>();
            GroupsList.Add(new ItemGroup());
            // Unless production is enabled, groups of type Assembly or Kit are removed after
            // loading, so in that case only part, service and goods groups remain.
            GroupsList.AddRange(igs.List(fs).Where(z => (SessionHelper.IsProductionEnabled() || (z.ItemType != ItemTypeEnum.Assembly && z.ItemType != ItemTypeEnum.Kit))));
        }

        /// <summary>
        /// The itemId argument is used only when Data is null; if Data is already set, the style's
        /// own item reference wins and the argument is replaced.
        /// </summary>
        public void PrepareForEditItems(int itemId)
        {
            if (Data == null)
            {
                Data = _styleservice.Load(itemId);
            }
            else
            {
                itemId = Data.ItemRef.Id;
            }
            //deal with item attributes
            var attservice = new ItemStyleAttributeService(AppSession);
            var fs = new List<FilterField>();
            fs.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "StyleRef.Id",
                FilterValueArray = Data.Id.ToString()
            });
            // Loads the attribute links for this style by its Id; these decide both the matrix
            // columns and which selections are loaded next.
            ItemAttributes = attservice.List(fs);
            fs.Clear();
            //now add attribute selections
            var sts = new StyleAttributeSelectionService(AppSession);
            // Joins the linked attribute ids with commas for the ncIn filter; with attributes 4
            // and 7 this gives "4,7".
            string ids = string.Join(",", ItemAttributes.Select(i => { return i.StyleAttributeRef.Id; }).ToArray<int>()); 
            fs.Add(new FilterField() { 
                IsHidden = true,
                PropertyName="StyleAttributeRef.Id", 
                Operator = FilterOpEnum.ncIn,
                FilterValueArray=ids
            });
            // With no linked attributes the joined id string is empty, so the service is skipped
            // and an empty list is used.
            AvailableSelections = ItemAttributes.Count == 0 ? new List<StyleAttributeSelection>() : sts.List(fs);
            //merge attribute selections into list of attributes
            Data.Attributes = new List<StyleAttribute>();
            Data.Attributes.AddRange(ItemAttributes.Select(a => { 
                return new StyleAttribute() { 
                    Id = a.StyleAttributeRef.Id, 
                    Name = a.StyleAttributeRef.Name 
                }; 
            }));
            foreach (var att in Data.Attributes)
            {
                att.Selections = new List<StyleAttributeSelection>();
                att.Selections.AddRange(AvailableSelections.Where(s => { return s.StyleAttributeRef.Id == att.Id; }));
            }
            // Calc the number of rows & columns
            int rows = 1;
            foreach (var att in ItemAttributes.OrderBy(o => { return o.DisplayOrder; }))
            {
                rows = rows * AvailableSelections.Where(s => { return s.StyleAttributeRef.Id == att.StyleAttributeRef.Id; }).Count();
            }
            Rows = rows;
            Columns = ItemAttributes.Count;

            // Column definitions are appended to the existing list, not replaced.
            AddColumnDefinitions();
            //create matrix
            CreateMatrix();
        }

        /// <summary>
        /// Lays out the grid columns in this order: one read-only column per attribute, then Sku
        /// and UPC when the style gives each variation its own SKU, then PriceDif, CostDif, an
        /// IsActive checkbox and a read-only Actions column.
        /// </summary>
        private void AddColumnDefinitions()
        {
            //add attr columns
            foreach (var att in Data.Attributes)
            {
                ColumnDefinitions.Add(new ListColumn() { 
                    IsEditable=false, 
                    EditableContentType = UIElementsEnum.Input,
                    PropertyName = att.Name
                });
            }
            
            //add Sku's UPC if needed
            if (Data.Type == StyleTypeEnum.VariationWithOwnSKU)
            {
                ColumnDefinitions.Add(new ListColumn()
                {
                    IsEditable = true,
                    EditableContentType = UIElementsEnum.Input,
                    PropertyName = "Sku"
                });
                ColumnDefinitions.Add(new ListColumn()
                {
                    IsEditable = true,
                    EditableContentType = UIElementsEnum.Input,
                    PropertyName = "UPC"
                });
            }

            //add the price and cost
            ColumnDefinitions.Add(new ListColumn()
            {
                IsEditable = true,
                EditableContentType = UIElementsEnum.Input,
                PropertyName = "PriceDif"
            });
            ColumnDefinitions.Add(new ListColumn()
            {
                IsEditable = true,
                EditableContentType = UIElementsEnum.Input,
                PropertyName = "CostDif"
            });

            //add is active and actions
            ColumnDefinitions.Add(new ListColumn()
            {
                IsEditable = true,
                EditableContentType = UIElementsEnum.Checkbox,
                PropertyName = "IsActive"
            });
            ColumnDefinitions.Add(new ListColumn()
            {
                IsEditable = false,
                EditableContentType = UIElementsEnum.Input,
                PropertyName = "Actions"
            });
        }

        /// <summary>
        /// Rows by Columns grid of selection ids; row i lists the selections for one combination in
        /// attribute DisplayOrder.
        /// </summary>
        public int[,] Matrix { get; set; }

        public void SaveNewStyle()
        {
            // Copies the VariationWithOwnSKU flag into Type, which AddColumnDefinitions and
            // AddItem later test.
            Data.Type = Data.VariationWithOwnSKU ? StyleTypeEnum.VariationWithOwnSKU : StyleTypeEnum.VariationWithItemSku;
            Data.IsActive = true;
            var igs = new ItemGroupService(this.AppSession);
            var ssrv = new StyleService(SessionHelper.GetSessionInfo());
            // UsedAttributes must hold a JSON array of integers, such as "[4,7]", and is passed
            // with the style to AddStyle.
            int[] used_attr = FenneNix.JsonHelper.ToObject<int[]>(this.UsedAttributes);
            ssrv.AddStyle(Data, used_attr);
        }

        public void SaveStyleItems()
        {
            // The matrix is rebuilt after saving so the grid again matches the current Rows,
            // Columns and selections.
            _styleservice.SaveStyleItems(Data, false);
            CreateMatrix();
        }

        /// <summary>
        /// Fills the grid as a cartesian product: the first attribute by DisplayOrder changes
        /// slowest. Requires Rows, Columns, ItemAttributes and AvailableSelections to be set, as
        /// PrepareForEditItems does.
        /// </summary>
        public void CreateMatrix()
        {
            int rows = Rows;
            int cnt;
            cnt = rows;
            int c = 0;
            
            Matrix = new int[Rows, Columns];
            foreach (var att in ItemAttributes.OrderBy(o => { return o.DisplayOrder; }))
            {
                var selections = AvailableSelections.Where(s => { return s.StyleAttributeRef.Id == att.StyleAttributeRef.Id; }).ToList();
                int cr = 0;
                int cnl=0;
                // cnt is how many rows in a row each value repeats, and cnl is how many times the
                // whole value list repeats. With 6 rows, colours 10,11,12 get cnt 2 and cnl 1
                // (10,10,11,11,12,12); sizes 20,21 then get cnt 1 and cnl 3 (20,21,20,21,20,21).
                if (selections.Count > 0 && cnt > 0)
                {
                    cnt = cnt / selections.Count;
                    cnl = rows / (cnt * selections.Count);
                }
                // If an attribute has no selections, cnl stays 0 and its column is left as zeros.
                for (int j = 0; j < cnl; j++)
                {
                    foreach (var sel in selections)
                    {
                        for (int k = 0; k < cnt; k++)
                        {
                            Matrix[cr + k, c] = sel.Id;
                        }
                        cr += cnt;
                    }
                }
                c++;
            }
        }
        public int Rows {
            get
            {
                return _rows;
            }
            set
            {
                _rows = value;
            }
        }

        public int Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
            }
        }

        public List<ListColumn> ColumnDefinitions { get; set; }

        /// <summary>
        /// Creates an item for every matrix row. Rows whose combination already exists in
        /// Data.Items are returned by AddItem unchanged, so calling this again adds only missing
        /// combinations.
        /// </summary>
        public void AddAll()
        {
            CreateMatrix();
            //step thru the matrix and add the items
            for (int i = 0; i < Rows; i++)
            {
                int[] cols = new int[Columns];
                for (int j = 0; j < Columns; j++)
                {
                    cols[j] = Matrix[i, j];
                }
                AddItem(cols);
            }
        }
        /// <summary>
        /// Returns the existing item for the combination if there is one. Otherwise it creates an
        /// item that starts at the style's cost and price with zero differences and adds it to
        /// Data.Items.
        /// </summary>
        public StyleItem AddItem(int[] selections)
        {
            //see if it already exists
            var item = GetItem(selections);
            if (item == null)
            {
                //it does not, create a new one
                item = new StyleItem()
                {
                    StyleCost = Data.Cost,
                    StylePrice = Data.Price
                };
                
                
                //wire up the selections
                for (int i = 0; i < selections.Length; i++)
                {
                    // Positions 0 to 3 fill X, Y, Z and A; every later position writes B, so with
                    // more than five values the last one is kept.
                    if (i == 0)
                    {
                        item.X = selections[i];
                    } else if (i == 1) {
                        item.Y= selections[i];
                    } else if (i == 2)
                    {
                        item.Z = selections[i];
                    }
                    else if (i == 3)
                    {
                        item.A = selections[i];
                    }
                    else { 
                        item.B= selections[i];
                    }
                }
                item.CostDif = 0M;
                item.PriceDif = 0M;
                item.StyleRef = new EntityRef() { Id = Data.Id };
                // Only styles with their own SKUs get one, taken from the first string that
                // GetNameAndDescription returns.
                if (Data.Type == StyleTypeEnum.VariationWithOwnSKU) 
                {
                    var st = _styleservice.GetNameAndDescription(Data, item);
                    item.Sku = st[0];
                }
                Data.Items.Add(item);
            }
            return item;
        }

        /// <summary>
        /// True when any item in Data.Items has the same five slots, with null matching null.
        /// </summary>
        public bool IsDuplicate(StyleItem item)
        {
            return Data.Items.Where(i => { 
                return (i.X == item.X && i.Y == item.Y 
                && i.Z == item.Z && i.A == item.A 
                && i.B == item.B); 
            }).Count() > 0;
        }
        /// <summary>
        /// Looks up an item by its slots. X defaults to 0 and the others to null, so an array of
        /// two ids matches only items whose Z, A and B are null. Returns null when nothing matches,
        /// otherwise the first match.
        /// </summary>
        public StyleItem GetItem(int[] selections)
        {
            Int32 x = 0;
            Int32? y = null;
            Int32? z = null;
            Int32? a = null;
            Int32? b = null;
            //wire up the selections
            for (int i = 0; i < selections.Length; i++)
            {
                if (i == 0)
                {
                    x = selections[i];
                }
                else if (i == 1)
                {
                    y = selections[i];
                }
                else if (i == 2)
                {
                    z = selections[i];
                }
                else if (i == 3)
                {
                    a = selections[i];
                }
                else
                {
                    b = selections[i];
                }
            }
            //see if it already exists
            var itemq = Data.Items.Where(i => { 
                return (i.X == x && i.Y == y && i.Z == z 
                    && i.A == a && i.B == b); 
            });
            if (itemq.Count() == 0)
            {
                return null;
            }
            return itemq.First();

        }

        /// <summary>
        /// Reads one matrix row into an array of ids; if Matrix is null the array stays all zeros
        /// and the lookup uses those zeros.
        /// </summary>
        public StyleItem GetItem(int row)
        {
            int[] cols = new int[Columns];
            //create the combos array
            if (Matrix != null)
            {
                for (int c = 0; c < Columns; c++)
                {
                    cols[c] = Matrix[row, c];
                }
            }
            return GetItem(cols);
            
        }

        public StyleAttributeSelection GetSelection(int selId)
        {
            // First throws InvalidOperationException when no loaded selection has this id.
            return AvailableSelections.Where(s => { return s.Id == selId; }).First();
            
        }
        /// <summary>
        /// col 1 to 4 read Y, Z, A or B; any other value, including 0, reads X. Reading a slot that
        /// is null throws InvalidOperationException from .Value.
        /// </summary>
        public StyleAttributeSelection GetSelection(StyleItem si, int col)
        {
            int selId = si.X;
            switch (col)
            {
                case 1:
                    selId = si.Y.Value;
                    break;
                case 2:
                    selId = si.Z.Value;
                    break;
                case 3:
                    selId = si.A.Value;
                    break;
                case 4:
                    selId = si.B.Value;
                    break;
                
            }
            
            return GetSelection(selId);
        }

        /// <summary>
        /// Maps a column index to a letter name, 0 to "X" through 8 to "F"; any other index gives
        /// an empty string.
        /// </summary>
        public string GetCellFor(int i)
        {
            switch (i)
            {
                case 0: return "X";
                case 1: return "Y";
                case 2: return "Z";
                case 3: return "A";
                case 4: return "B";
                case 5: return "C";
                case 6: return "D";
                case 7: return "E";
                case 8: return "F";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Only goods-matrix, service and assembly group types map to a record type; every other
        /// type gives None.
        /// </summary>
        public RecordTypeEnum GetItemTypeForStyle()
        {
            RecordTypeEnum recordtype = RecordTypeEnum.None;
            switch (Data.ItemGroupType)
            {
                case ItemTypeEnum.GoodsItemMatrix:
                    recordtype = RecordTypeEnum.StyleMatrix;
                    break;
                case ItemTypeEnum.Service:
                    recordtype = RecordTypeEnum.StyleService;
                    break;
                case ItemTypeEnum.Assembly:
                    recordtype = RecordTypeEnum.StyleBill;
                    break;
            }
            return recordtype;
        }

        public List<BOMComponentStyleAlternate> ListOfComponentsStyleToCompare { get; set; }

        /// <summary>
        /// Must run before the three lookups below, since they filter this list and fail while it
        /// is null.
        /// </summary>
        public void LoadComponentsStyleList(Int32 id)
        {
            var listcomponentsalt = new BOMComponentStyleAlternateService(this.AppSession);
            this.ListOfComponentsStyleToCompare = listcomponentsalt.List(id);

        }

        /// <summary>
        /// Uses the first alternate whose StyleMatrixId matches. When it has an item reference,
        /// that id goes to itemrefid and its display text is looked up in the first entry of
        /// LookupLists, with each Value converted to an integer; the text is null if no entry
        /// matches. With no match or no reference it returns an empty string and 0.
        /// </summary>
        public string AltItemRefByMatrixId(Int32 matrixId, out Int32 itemrefid)
        {
            var items = this.ListOfComponentsStyleToCompare.Where(altqty => altqty.StyleMatrixId == matrixId);
            if (items.FirstOrDefault() != null)
            {
                if (items.FirstOrDefault().AlternateItemRef != null)
                {
                    int itmref = items.FirstOrDefault().AlternateItemRef.Id;
                    var itmrefdes = this.LookupLists.FirstOrDefault().Value.Where(i => Convert.ToInt32(i.Value) == itmref).Select(i => i.Text);
                    itemrefid = itmref;
                    return itmrefdes.FirstOrDefault();
                }
                else
                {
                    itemrefid = 0;
                    return string.Empty;
                }
            }
            else
            {
                itemrefid = 0;
                return string.Empty;
            }

        }

        /// <summary>
        /// Quantity per of the first matching alternate, or 0 when none matches.
        /// </summary>
        public decimal AltQtyByMatrixId(Int32 matrixId)
        {
            var items= this.ListOfComponentsStyleToCompare.Where(altqty => altqty.StyleMatrixId == matrixId);
            if(items.FirstOrDefault()!=null)
            {
                return items.FirstOrDefault().AlternateQuantityPer;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Record Id of the first matching alternate, or 0 when none matches.
        /// </summary>
        public Int32 IdMatrixId(Int32 matrixId)
        {
            var items =  this.ListOfComponentsStyleToCompare.Where(altqty => altqty.StyleMatrixId == matrixId);
            if(items.FirstOrDefault()!=null)
            {
                return items.FirstOrDefault().Id;
            }
            else
            {
                return 0;
            }
        }

        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }
    }
    /// <summary>
    /// Property bag for the style wizard; only IsSalesTxn is computed, and it follows TranType.
    /// </summary>
    public class JsonStyleWizardModel : IStyleWizardModel
    {
        public StyleDoc Data { get; set; }
        public int NameColumns { get; set; }
        public bool HasVariationInPrice { get; set; }

        public int Rows { get; set; }

        public int[,] Matrix { get; set; }
        public decimal[] ColumnQuantities { get; set; }
        public decimal[] RowQuantities { get; set; }
        public decimal[] RowAmounts { get; set; }

        public RecordTypeEnum TranType { get; set; }
        public int DocNo { get; set; }
        public int LineId { get; set; }
        public int ItemId { get; set; }

        public bool HasVolumeDiscount { get; set; }
        public bool IsSalesTxn
        {
            get
            {
                return DataServiceHelper.IsSalesTxn(this.TranType);
            }
        }
    }
    
}
