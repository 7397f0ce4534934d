/*
 * Backs a wizard that shows and edits one style line of a sales order, quote, invoice or purchase
 * order as a grid of variation items. A constructor or Load takes the document from session state
 * and gets a StyleDoc: for a new line (LineId 0) it comes from StyleDocService, and for an
 * existing line it comes from that line, keeping only items that are active or carry quantity.
 * InitializeMatrix turns the style's attributes into a grid. Every attribute but the last labels
 * the rows, the last one's selections form the quantity columns, and row and column totals are
 * computed ahead of time. Save writes Data back into the document, saves it through the service
 * for its type and stores it in session again.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using FenneNix;
using Resources;

namespace ELVODEX
{
    public class StyleWizardModel : AppPageModel, IStyleWizardModel
    {
        #region Constructors

        /// <summary>
        /// Maps the integer tran type to RecordTypeEnum and picks the menu id for sales orders,
        /// purchase orders and invoices; any other type keeps whatever MenuId the base sets. Data
        /// is not loaded here, so Load must run before Data is read.
        /// </summary>
        public StyleWizardModel(int tranType, int docNo, int lineId, int itemId)
            : base()
        {
            TranType = EnumHelper<RecordTypeEnum>.ParseInt(tranType);
            DocNo = docNo;
            LineId = lineId;
            ItemId = itemId;
            _isSalesTxn = DataServiceHelper.IsSalesTxn(TranType);
            if (TranType == RecordTypeEnum.SalesOrder)
            {
                MenuId = MenuConst.SALESORDERITEMLINE;
            }
            else if (TranType == RecordTypeEnum.PurchaseOrder)
            {
                MenuId = MenuConst.PURCHASEORDERLINE;
            }
            else if (TranType == RecordTypeEnum.Invoice)
            {
                MenuId = MenuConst.SHIPDOCITEMLINE;
            }
        }

        /// <summary>
        /// Rebuilds the model from posted JSON by copying same-named properties. IsSalesTxn has no
        /// setter, so the sales flag is derived again from TranType rather than copied. The matrix
        /// is not built here.
        /// </summary>
        public StyleWizardModel(JsonStyleWizardModel json)
        {
            ReflectionHelper.CopyCommonProperties(json, this);
            _isSalesTxn = DataServiceHelper.IsSalesTxn(TranType);
        }

        /// <summary>
        /// Builds the grid straight from an existing sales line. The document is fetched from
        /// session by number and type and given this model's AppSession before GetStyle. Items that
        /// are both inactive and at zero quantity are dropped, so an inactive variation still
        /// appears when it holds quantity.
        /// </summary>
        public StyleWizardModel(StyleSalesOrderLineItem soLine)
            : base()
        {
            DocNo = soLine.DocNo;
            TranType = soLine.TranType;
            LineId = soLine.Id;
            ItemId = soLine.ItemRef.Id;
            _isSalesTxn = true;
            SalesOrderBase doc = (SalesOrderBase)SessionHelper.GetDocFromSessionState(DocNo, TranType);
            doc.AppSession = AppSession;
            Data = doc.GetStyle(soLine);
            if (Data.Items != null)
            {
                Data.Items = Data.Items.Where(x => x.IsActive || x.Quantity > 0).ToList();
            }
            InitializeMatrix();
        }

        /// <summary>
        /// Same steps as the sales-line constructor but for purchase lines; _isSalesTxn stays
        /// false, so the totals and the variation check read Cost instead of Price.
        /// </summary>
        public StyleWizardModel(StylePurchaseOrderLineItem poLine)
            : base()
        {
            DocNo = poLine.DocNo;
            TranType = poLine.TranType;
            LineId = poLine.Id;
            ItemId = poLine.ItemRef.Id;
            PurchaseOrder doc = (PurchaseOrder)SessionHelper.GetDocFromSessionState(DocNo, TranType);
            doc.AppSession = AppSession;
            Data = doc.GetStyle(poLine);
            if (Data.Items != null)
            {
                Data.Items = Data.Items.Where(x => x.IsActive || x.Quantity > 0).ToList();
            }
            InitializeMatrix();
        }
        #endregion
        public bool IsSalesTxn
        {
            get
            {
                return _isSalesTxn;
            }
        }


        #region Properties

        /// <summary>
        /// Each read clears Cost on every item of Data for sales, or Price for purchases, which
        /// changes this model's own items. The side it clears is the one the grid totals and the
        /// variation check never read for that transaction type. Data must be non-null here.
        /// </summary>
        public JsonStyleWizardModel JsonModel
        {
            get
            {
                var clone = new JsonStyleWizardModel();
                ReflectionHelper.CopyCommonProperties(this, clone);

                foreach (var item in Data.Items)
                {
                    if (_isSalesTxn)
                    {
                        item.Cost = null;
                    }
                    else
                    {
                        item.Price = null;
                    }
                }
                return clone;
            }
        }

        public StyleDoc Data { get; set; }
        public RecordTypeEnum TranType { get; set; }
        public int DocNo { get; set; }
        public int LineId { get; set; }
        public int ItemId { get; set; }
        public bool HasVolumeDiscount { get; set; }

        #endregion

        #region Actions

        /// <summary>
        /// Fills Data without building the matrix. A new line (LineId 0) loads the style from
        /// StyleDocService with the vendor or customer plus the document's currency and exchange
        /// rate. An existing line is found by LineId and read back with GetStyle; First throws if
        /// no line has that Id.
        /// </summary>
        public void Load()
        {
            var service = new StyleDocService(AppSession);
            PriceLevelHelper priceLevelHelper = null;
            if (TranType == RecordTypeEnum.PurchaseOrder)
            {
                var doc = (PurchaseOrder)SessionHelper.GetDocFromSessionState(DocNo, TranType);
                // A missing currency reference leaves currId at 0, and 0 is passed on to the
                // service.
                int currId = 0;
                if (doc != null && doc.CurrencyRef != null)
                {
                    currId = doc.CurrencyRef.Id;
                }
                // With no purchase order in session, Data is left as it was.
                if (doc != null)
                {
                    if (LineId == 0)
                    {
                        Data = service.Load(ItemId, 1, doc.VendorRef.Id, TranType, currId, doc.ExchangeRate, true);
                    }
                    else
                    {
                        LineItem line = doc.LineItems.Where(i => i.Id == LineId).First();
                        doc.AppSession = AppSession;
                        Data = doc.GetStyle((StylePurchaseOrderLineItem)line);
                        if (Data.Items != null)
                        {
                            Data.Items = Data.Items.Where(x => x.IsActive || x.Quantity > 0).ToList();
                        }
                    }
                }
            }
            else
            {
                var doc = SessionHelper.GetDocFromSessionState(DocNo, TranType);
                int currId = 0;
                if (doc.CurrencyRef != null)
                {
                    currId = doc.CurrencyRef.Id;
                }
                // Only SalesDoc documents load here. For an existing line, the concrete document
                // type decides which GetStyle runs, and in every case the line is cast to a style
                // sales line.
                if (doc is SalesDoc)
                {
                    if (LineId == 0)
                    {
                        Data = service.Load(ItemId, 1, doc.CustomerRef.Id, TranType, currId, doc.ExchangeRate, true);
                    }
                    else if (doc is SalesOrder)
                    {
                        LineItem line = ((SalesOrder)doc).LineItems.Where(i => i.Id == LineId).First();
                        ((SalesOrder)doc).AppSession = AppSession;
                        Data = ((SalesOrder)doc).GetStyle((StyleSalesOrderLineItem)line);
                        if (Data.Items != null)
                        {
                            Data.Items = Data.Items.Where(x => x.IsActive || x.Quantity > 0).ToList();
                        }
                    }
                    else if (doc is ShipDoc)
                    {
                        LineItem line = ((ShipDoc)doc).LineItems.Where(i => i.Id == LineId).First();
                        ((ShipDoc)doc).AppSession = AppSession;
                        Data = ((ShipDoc)doc).GetStyle((StyleSalesOrderLineItem)line);
                        if (Data.Items != null)
                        {
                            Data.Items = Data.Items.Where(x => x.IsActive || x.Quantity > 0).ToList();
                        }
                    }
                    else if (doc is Quote)
                    {
                        LineItem line = ((Quote)doc).LineItems.Where(i => i.Id == LineId).First();
                        ((Quote)doc).AppSession = AppSession;
                        Data = ((Quote)doc).GetStyle((StyleSalesOrderLineItem)line);
                        if (Data.Items != null)
                        {
                            Data.Items = Data.Items.Where(x => x.IsActive || x.Quantity > 0).ToList();
                        }
                    }
                }
            }

            // The volume discount flag, the decimal preferences and the NoQuantity notification
            // are set for every transaction type, whether or not Data was loaded.
            priceLevelHelper = new PriceLevelHelper(AppSession);
            HasVolumeDiscount = priceLevelHelper.ItemHasVolumeDiscount(ItemId);

            AddPreference("PriceDecimal");
            AddPreference("QtyDecimal");

            Messages.Add(new Notification()
            {
                Title = "NoQuantity",
                Message = UIMsgs.NoQuantity
            });
        }

        /// <summary>
        /// Purchase orders take the purchase path; every other type goes through SaveSalesStyle.
        /// </summary>
        public void Save()
        {
            if (TranType == RecordTypeEnum.PurchaseOrder)
            {
                SavePurchaseStyle();
                return;
            }

            SaveSalesStyle();
        }
        /// <summary>
        /// Writes the grid back into the session's sales document. A new line (LineId 0) is added
        /// from Data and then saved on the document. An existing line is updated with the property
        /// list returned for the role's edit rights on sales order lines, passed as null when none
        /// comes back. Only quotes and sales orders are changed and saved through the service;
        /// other types are stored back in session unchanged.
        /// </summary>
        public void SaveSalesStyle()
        {
            SalesOrderBase doc = null;
            doc = (SalesOrderBase)SessionHelper.GetDocFromSessionState(DocNo, TranType);
            if (TranType == RecordTypeEnum.Quote || TranType == RecordTypeEnum.SalesOrder)
            {
                doc.AppSession = AppSession;
                if (LineId == 0)
                {
                    var line = doc.AddStyleSalesOrderLineItem(Data);
                    doc.SaveStyleSalesOrderLineItem(line);
                }
                else
                {
                    var includeProperties = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, RecordTypeEnum.SalesOrderLineItem, RoleRightsEnum.Edit);
                    doc.UpdateStyleSalesOrderLineItem(Data, includeProperties == null ? null : includeProperties.ToArray());
                }

                // The service is typed dynamic, so the cast decides at runtime which Save overload
                // runs.
                dynamic service = DataServiceHelper.GetService(doc.TranType, AppSession);

                if (doc.TranType == RecordTypeEnum.SalesOrder)
                {
                    service.Save((SalesOrder)doc);
                }
                else
                {
                    service.Save((Quote)doc);
                }
            }
            SessionHelper.SaveDocInSessionState(doc);
        }
        /// <summary>
        /// Purchase counterpart of SaveSalesStyle, with the same new-versus-existing split but
        /// using the role's rights on purchase order lines; every purchase order is saved through
        /// the service.
        /// </summary>
        public void SavePurchaseStyle()
        {
            var doc = (PurchaseOrder)SessionHelper.GetDocFromSessionState(DocNo, TranType);
            doc.AppSession = AppSession;

            if (LineId == 0)
            {
                var line = doc.AddStylePurchaseOrderLineItem(Data);
                doc.SaveStylePurchaseOrderLineItem(line);
            }
            else
            {
                var includeProperties = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, RecordTypeEnum.PurchaseOrderLineItem, RoleRightsEnum.Edit);
                doc.UpdateStylePurchaseOrderLineItem(Data, includeProperties == null ? null : includeProperties.ToArray());
            }

            dynamic service = DataServiceHelper.GetService(doc.TranType, AppSession);
            service.Save(doc);

            SessionHelper.SaveDocInSessionState(doc);
        }
        #endregion
        #region Style Display/Edit
        /// <summary>
        /// The order of calls matters: _nameColumns must be set before ComputeRows, Rows must exist
        /// before ComputeMatrix sizes the matrix, and ComputeRowColumnValues reads both through
        /// GetItem. At least one attribute is required; with exactly one there are no name columns,
        /// Rows is 1 and the matrix stays null.
        /// </summary>
        public void InitializeMatrix()
        {
            _nameColumns = Data.Attributes.Count - 1;
            ComputeRows();
            ComputeMatrix();
            ComputeHasVariationInPrice();
            ComputeRowColumnValues();
        }

        /// <summary>
        /// Number of columns that are user defined to save space for Quantity columns and extdPrice
        /// </summary>
        public int NameColumns
        {
            get
            {
                return _nameColumns;
            }
            set
            {
                _nameColumns = value;
            }
        }

        public bool HasVariationInPrice
        {
            get
            {
                return _hasVariationInPrice;
            }
            set
            {
                _hasVariationInPrice = value;
            }
        }

        /// <summary>
        /// Called in load of Style Data to see if any item has a unique price that differs from the default as cost/price can
        /// be different for different variation items that cannot be displayed in the grid
        /// </summary>
        private void ComputeHasVariationInPrice()
        {
            // Compares each item with the style default, Price for sales and Cost for purchases,
            // and stops at the first difference. For example, a default of 10 with items at 10, 10
            // and 12 sets the flag on the third item.
            _hasVariationInPrice = false;
            var defaultPrice = IsSalesTxn ? Data.Price : Data.Cost;
            foreach (var item in this.Data.Items)
            {
                if ((IsSalesTxn ? item.Price.Value : item.Cost.Value) != defaultPrice)
                {
                    _hasVariationInPrice = true;
                    return;
                }
            }
        }

        public int Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                _rows = value;
            }
        }

        private void ComputeRows()
        {
            // Rows is the product of the name columns' selection counts: Color with 2 selections
            // and Size with 3 give 6 rows. With no name columns the loop is skipped and Rows stays
            // 1.
            _rows = 1;
            for (int x = 0; x < _nameColumns; x++)
            {
                _rows *= Data.Attributes[x].Selections.Count();
            }
        }

        /// <summary>
        /// Finds the item in grid row `row` under quantity column selId. The row's matrix entries
        /// fill X, Y, Z and A in order, selId takes the next slot, and unused slots stay null.
        /// Nullable equality treats null as equal to null, so an item matches only when its unused
        /// axes are null too. Returns null when no item matches, such as a combination removed by
        /// the active/quantity filter.
        /// </summary>
        public StyleItemDoc GetItem(int row, int selId)
        {
            int x = 0;
            int? y = null, z = null, a = null, b = null;
            var cols = NameColumns;

            //Put a null check here in case we save style onLoad
            if (_matrix == null)
            {
                // A null matrix (one attribute, or InitializeMatrix not yet run) makes selId the X
                // coordinate on its own.
                x = selId;
            }
            else if (cols == 1)
            {
                x = _matrix[row, 0];
                y = selId;
            }
            else if (cols == 2)
            {
                x = _matrix[row, 0];
                y = _matrix[row, 1];
                z = selId;
            }
            else if (cols == 3)
            {
                x = _matrix[row, 0];
                y = _matrix[row, 1];
                z = _matrix[row, 2];
                a = selId;
            }
            else
            {
                x = _matrix[row, 0];
                y = _matrix[row, 1];
                z = _matrix[row, 2];
                a = _matrix[row, 3];
                b = selId;
            }

            var items = this.Data.Items.Where(i => i.X == x && i.Y == y && i.Z == z && i.A == a && i.B == b);
            return items.Count() == 0 ? null : items.First();
        }

        /// <summary>
        /// Maps selections by position to X, Y, Z, A and B. A shorter array leaves the trailing
        /// axes null, and any position past the fifth overwrites B. For example, {5, 9} looks up
        /// X=5 and Y=9 with Z, A and B null.
        /// </summary>
        public StyleItemDoc GetItem(int[] selections)
        {
            int x = 0;
            int? y = null, z = null, a = null, b = null;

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

            var items = this.Data.Items.Where(i => i.X == x && i.Y == y && i.Z == z && i.A == a&& i.B == b);
            return items.Count() == 0 ? null : items.First();
        }

        /// <summary>
        /// Inverse of GetItem(int[]): the array has one slot per attribute, and a null axis leaves
        /// 0 in its slot. The item must not use more axes than there are attributes.
        /// </summary>
        public int[] GetSelectionArray(StyleItemDoc si)
        {
            int[] result = new int[Data.Attributes.Count];
            result[0] = si.X;

            if (si.Y != null)
            {
                result[1] = (int)si.Y;
            }
            if (si.Z != null)
            {
                result[2] = (int)si.Z ;
            }
            if (si.A != null)
            {
                result[3] = (int)si.A;
            }
            if (si.B != null)
            {
                result[4] = (int)si.B;
            }
            return result;
        }

        /// <summary>
        /// Searches the selections of all attributes for the first one with this Id, or returns
        /// null. Ids are not grouped by attribute, so an id repeated across attributes returns the
        /// selection from the earlier attribute.
        /// </summary>
        public StyleAttributeSelection GetSelection(int selId)
        {
            var selections = Data.Attributes.SelectMany(a => a.Selections, (a, s) => new { a = a, s = s })
                .Where(a => a.s.Id == selId).Select(a => a.s);
            return selections.Count() == 0 ? null : selections.First();
        }

        /// <summary>
        /// only looking at columns to right of this column that represent columns - we will always have a row for every column IF we call ComputeMatrix()
        /// which is currently only performed in InitializeMatrix()
        /// </summary>
        public int GetRepition(int col)
        {
            // Multiplies the selection counts of the name columns to the right of col, stopping
            // before the last (quantity) attribute. With Color(2), Size(3) and then Width, col 0
            // gives 3 and col 1 gives 1.
            int repitition = 1;
            for (int x = col + 1; x < Data.Attributes.Count - 1; x++)
            {
                repitition = repitition * Data.Attributes[x].Selections.Count();
            }
            return repitition;
        }

        /// <summary>
        /// DO NOT USE THIS FUNCTION TO EXTRACT ANYTHING ELSE - It belongs to this class but do not call it from anywhere other than InitializeMatrix
        /// </summary>
        public void ComputeMatrix()
        {
            // Fills each column like an odometer. Column c writes each selection id for
            // `repitition` rows in a row and repeats that cycle rows/(repitition × count) times.
            // With Color {Red, Blue} and Size {S, M, L}, column 0 has repetition 3 and one cycle,
            // giving Red three times then Blue three times. Column 1 has repetition 1 and two
            // cycles, giving S, M, L, S, M, L, so each row is one combination.
            _matrix = null;
            int cols = NameColumns;
           
            int rows = Rows;
            if (cols > 0)
            {
                _matrix = new int[rows, cols];
                int currentRow = 0;
                for (int c = 0; c < cols; c++)
                {
                    var atrib = Data.Attributes[c];
                    if (atrib != null)
                    {
                        currentRow = 0;
                        int repitition = GetRepition(c);
                        int currentSelRep = atrib.Selections.Count;
                        int maxRepititions = rows / (repitition * currentSelRep);
                        for (int i = 0; i < maxRepititions; i++)
                        {
                            for (int j = 0; j < currentSelRep; j++)
                            {
                                var sel = atrib.Selections[j];
                                if (sel != null)
                                {
                                    for (int k = 0; k < repitition; k++)
                                    {
                                       _matrix[currentRow, c] = sel.Id;
                                        currentRow++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public int[,] Matrix
        {
            get
            {
                return _matrix;
            }
            set
            {
                _matrix = value;
            }
        }

        public void ComputeRowColumnValues()
        {
            // Column totals are indexed by position in the last attribute's selections, which
            // matches the quantity column headers. Row amounts sum quantity times Price for sales,
            // or times Cost for purchases. For example, a row with quantities 2 and 3 at a price
            // of 4 gets a quantity of 5 and an amount of 20.
            _columnQuantities = new decimal[this.Data.Attributes.Last().Selections.Count];
            _rowAmounts = new decimal[_rows];
            _rowQauntities = new decimal[_rows];
            for (int r = 0; r < _rows; r++)
            {
                int cnt = 0;
                foreach (var sel in this.Data.Attributes.Last().Selections)
                {
                    var si = GetItem(r, sel.Id);
                    if (si != null)
                    {
                        _columnQuantities[cnt] += si.Quantity;

                        decimal price = 0;
                        if (_isSalesTxn)
                        {
                            price = (decimal)si.Price;
                        }
                        else
                        {
                            price = (decimal)si.Cost;
                        }
                        _rowAmounts[r] += si.Quantity * price;
                        _rowQauntities[r] += si.Quantity;
                    }
                    // cnt moves on even when a cell has no item, which keeps each total lined up
                    // with its column.
                    cnt++;
                }
            }
        }

        /// <summary>
        /// NOTE: Index of array matches this.Data.Attributes.Last().Selections for matching quantity to the Quantity column header
        /// </summary>
        public decimal[] ColumnQuantities
        {
            get
            {
                return _columnQuantities;
            }
            set
            {
                _columnQuantities = value;
            }
        }

        public decimal[] RowQuantities
        {
            get
            {
                return _rowQauntities;
            }
            set
            {
                _rowQauntities = value;
            }
        }
        public decimal[] RowAmounts
        {
            get
            {
                return _rowAmounts;
            }
            set
            {
                _rowAmounts = value;
            }
        }
        #endregion

        #region Private variables

        /// <summary>
        /// Set from TranType, or forced true by the sales-line constructor; it chooses Price or
        /// Cost in the totals, in the variation check and in JsonModel.
        /// </summary>
        private bool _isSalesTxn;

        private int _nameColumns;
        private bool _hasVariationInPrice;
        private int _rows;
        /// <summary>
        /// Selection ids by grid row and name column, built by ComputeMatrix; null when there are
        /// no name columns.
        /// </summary>
        private int[,] _matrix;
        private decimal[] _columnQuantities;
        private decimal[] _rowAmounts;
        private decimal[] _rowQauntities;

        #endregion
    }
}
