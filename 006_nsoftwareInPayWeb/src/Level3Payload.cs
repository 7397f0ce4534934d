/*
 * Holds up to 30 Level 3 line items plus named special fields, and converts them to and from a
 * Level3Aggregate XML document. Line items exist in two forms: the items list of CustomerRecord
 * objects, and parallel per-field columns backed by fixed 30-slot quantity and taxable arrays.
 * WriteXml rebuilds the columns from items, and the special-field columns from lineItems, before
 * it writes anything, so callers must fill those two lists. ParseXml works the other way: it fills
 * the columns from the XML and then rebuilds items from them. Errors are raised as
 * EngineException, and FireError passes them on to the owning component when there is one.
 */
using System;
namespace PaymentGateway
{
    internal sealed class Level3Payload : ITimeoutSettings
    {
        #region Constructor And Destructor

        /// <summary>
        /// Stays null unless the constructor's component implements ILevel3Component; only then
        /// does FireError pass errors on.
        /// </summary>
        private ILevel3Component component;

        /// <summary>
        /// One column per line-item field, where row i of every column belongs to the same line
        /// item. SetItemCount resizes all twelve of these columns together.
        /// </summary>
        private CsvBuilder commodityCodes = new CsvBuilder();
        private CsvBuilder descriptions = new CsvBuilder();
        private CsvBuilder discountAmounts = new CsvBuilder();
        private CsvBuilder discountRates = new CsvBuilder();
        private CsvBuilder itemNames = new CsvBuilder();
        private CsvBuilder productCodes = new CsvBuilder();
        private CsvBuilder taxAmounts = new CsvBuilder();
        private CsvBuilder taxRates = new CsvBuilder();
        private CsvBuilder taxTypes = new CsvBuilder();
        private CsvBuilder totals = new CsvBuilder();
        private CsvBuilder unitCosts = new CsvBuilder();
        private CsvBuilder units = new CsvBuilder();
        /// <summary>
        /// Parallel name and value columns for special fields, where entry i of each belongs
        /// together; SetItemCount does not touch them. A name may carry an "index:" prefix that
        /// ties it to one line item.
        /// </summary>
        private CsvBuilder specialFieldNames = new CsvBuilder();
        private CsvBuilder specialFieldValues = new CsvBuilder();
        /// <summary>
        /// Fixed at 30 slots, the cap that SetItemCount enforces. Unlike the text columns they are
        /// never resized, only reset to 0 and false past the live count.
        /// </summary>
        private int[] quantities = new int[30];
        private bool[] taxable = new bool[30];
        /// <summary>
        /// CustomerRecord objects: WriteXml rebuilds the columns from this list, and ParseXml
        /// rebuilds this list from the columns.
        /// </summary>
        private BundleList items = new BundleList();
        /// <summary>
        /// NamedValue entries added by SetLineItem, which WriteXml copies into the special-field
        /// columns.
        /// </summary>
        protected internal BundleList lineItems = new BundleList();
        /// <summary>
        /// Writes the XML elements and stores each text column value through SetProperty.
        /// </summary>
        internal FieldFormatter validator = new FieldFormatter();

        public Level3Payload(object component, object owner) : base(owner)
        {
            if (component is ILevel3Component)
            {
                this.component = (ILevel3Component) component;
            }
        }

        #endregion

        #region Events

        #region Declarations

        public override void FireError(int code, string description)
        {
            if (this.component != null) this.component.FireError(code, description);
        }

        #endregion

        #endregion

        #region Properties

        #region Declarations

        /// <summary>
        /// Taken from the totals column, which SetItemCount sizes together with the other columns.
        /// </summary>
        public int ItemCount()
        {
            return this.totals.Count();
        }

        public string GetCommodityCode(int index)
        {
            return commodityCodes.Get(index);
        }

        public string GetDescription(int index)
        {
            return this.descriptions.Get(index);
        }

        public string GetDiscountAmount(int index)
        {
            return this.discountAmounts.Get(index);
        }

        public string GetDiscountRate(int index)
        {
            return this.discountRates.Get(index);
        }

        public string GetItemName(int index)
        {
            return this.itemNames.Get(index);
        }

        public string GetProductCode(int index)
        {
            return this.productCodes.Get(index);
        }

        public int GetQuantity(int index)
        {
            // Reads the 30-slot array directly, so an index below 0 or of 30 or more throws
            // IndexOutOfRangeException whatever ItemCount is.
            return quantities[index];
        }

        public bool IsTaxable(int index)
        {
            return taxable[index];
        }

        public string GetTaxAmount(int index)
        {
            return this.taxAmounts.Get(index);
        }

        public string GetTaxRate(int index)
        {
            return this.taxRates.Get(index);
        }

        public string GetTaxType(int index)
        {
            return this.taxTypes.Get(index);
        }

        public string GetTotal(int index)
        {
            return this.totals.Get(index);
        }

        public string GetUnits(int index)
        {
            return this.units.Get(index);
        }

        public string GetUnitCost(int index)
        {
            return this.unitCosts.Get(index);
        }

        public int SpecialFieldCount()
        {
            return this.specialFieldNames.Count();
        }

        public string GetSpecialFieldName(int index)
        {
            return this.specialFieldNames.Get(index);
        }

        public string GetSpecialFieldValue(int index)
        {
            return this.specialFieldValues.Get(index);
        }

        /// <summary>
        /// Returns the live list, not a copy, so the caller's changes show up in the next WriteXml.
        /// </summary>
        public BundleList GetItems()
        {
            return items;
        }

        public BundleList GetLineItems()
        {
            return lineItems;
        }

        /// <summary>
        /// Rejects counts above 30 with error 503. Quantity and taxable slots from min(count,
        /// current count) up to 29 are reset: shrinking from 5 to 3 resets slots 3 to 29, and
        /// growing from 5 to 8 keeps slots 0 to 4 and resets 5 to 29.
        /// </summary>
        public int SetItemCount(int count)
        {
            if (count > 30) throw new EngineException(503, "Value exceeds maximum number of allowed line items (30).");
            int start = count <= this.ItemCount() ? count : this.ItemCount();
            for (int i = start; i < 30; i++)
            {
                quantities[i] = 0;
                taxable[i] = false;
            }

            // All twelve text columns get the new size; the special-field columns are left as they
            // are.
            commodityCodes.SetSize(count);
            this.descriptions.SetSize(count);
            this.discountAmounts.SetSize(count);
            this.discountRates.SetSize(count);
            this.itemNames.SetSize(count);
            this.productCodes.SetSize(count);
            this.taxAmounts.SetSize(count);
            this.taxRates.SetSize(count);
            this.taxTypes.SetSize(count);
            this.totals.SetSize(count);
            this.units.SetSize(count);
            this.unitCosts.SetSize(count);
            return 0;
        }

        /// <summary>
        /// Every text setter stores through validator.SetProperty with the same argument of 1000
        /// and returns what it returns.
        /// </summary>
        public int SetCommodityCode(int index, string value)
        {
            return validator.SetProperty(commodityCodes, index, value, 1000);
        }

        public int SetDescription(int index, string value)
        {
            return validator.SetProperty(this.descriptions, index, value, 1000);
        }

        public int SetDiscountAmount(int index, string value)
        {
            return validator.SetProperty(this.discountAmounts, index, value, 1000);
        }

        public int SetDiscountRate(int index, string value)
        {
            return validator.SetProperty(this.discountRates, index, value, 1000);
        }

        public int SetItemName(int index, string value)
        {
            return validator.SetProperty(this.itemNames, index, value, 1000);
        }

        public int SetProductCode(int index, string value)
        {
            return validator.SetProperty(this.productCodes, index, value, 1000);
        }

        /// <summary>
        /// A value outside 0 to 99,999 throws error 503 before anything is stored. The index is
        /// checked only against the array bounds, not against ItemCount.
        /// </summary>
        public int SetQuantity(int index, int quantity)
        {
            if (quantity < 0 || quantity > 99999)
                throw new EngineException(503, "Invalid ItemQuantity. Must be between 0 and 99,999.");
            quantities[index] = quantity;
            return 0;
        }

        /// <summary>
        /// The parameter shadows the field, so the array has to be reached as this.taxable.
        /// </summary>
        public int SetTaxable(int index, bool taxable)
        {
            this.taxable[index] = taxable;
            return 0;
        }

        public int SetTaxAmount(int index, string value)
        {
            return validator.SetProperty(this.taxAmounts, index, value, 1000);
        }

        public int SetTaxRate(int index, string value)
        {
            return validator.SetProperty(this.taxRates, index, value, 1000);
        }

        public int SetTaxType(int index, string value)
        {
            return validator.SetProperty(this.taxTypes, index, value, 1000);
        }

        public int SetTotal(int index, string value)
        {
            return validator.SetProperty(this.totals, index, value, 1000);
        }

        public int SetUnits(int index, string value)
        {
            return validator.SetProperty(this.units, index, value, 1000);
        }

        public int SetUnitCost(int index, string value)
        {
            return validator.SetProperty(this.unitCosts, index, value, 1000);
        }

        /// <summary>
        /// SetItemCount(0) resets all 30 quantity and taxable slots and sizes the columns to zero;
        /// then both special-field columns and both lists are cleared.
        /// </summary>
        public int Reset()
        {
            this.SetItemCount(0);
            this.specialFieldNames.Clear();
            this.specialFieldValues.Clear();
            items.Clear();
            lineItems.Clear();
            return 0;
        }

        /// <summary>
        /// A name of the form "index:field" is checked first: the text before the colon must be a
        /// valid position in items, so "2:Color" needs at least three items or error 593 is thrown.
        /// A name without a colon is stored with no check.
        /// </summary>
        public int SetLineItem(string name, string value)
        {
            // lineItems is protected internal and can be reassigned from elsewhere in the
            // assembly, so it is recreated here if it is null.
            if (lineItems == null) lineItems = new BundleList();
            TextBuilder key = new TextBuilder();
            key.Set(name);
            int colon = key.IndexOf(":");
            if (colon >= 0)
            {
                key.Crop(0, colon);
                int itemIndex = key.ToInt();
                if (itemIndex < 0 || itemIndex >= items.Count())
                {
                    throw new EngineException(593, "Invalid LineItem Index specified.");
                }
            }

            // Looks the name up with a NamedValue that has an empty value. On a hit the entry is
            // replaced where it stands, keeping its position; otherwise the pair is appended.
            int existing = lineItems.IndexOf(new NamedValue(name, ""));
            if (existing >= 0)
                lineItems.Replace(new NamedValue(name, value), existing);
            else
                lineItems.Add(new NamedValue(name, value));
            return 0;
        }

        /// <summary>
        /// Goes through WriteXml, so it also rebuilds the columns from items and lineItems.
        /// </summary>
        public string BuildXml()
        {
            TextBuilder output = new TextBuilder();
            this.WriteXml(output);
            return output.q();
        }

        public int WriteXml(TextBuilder output)
        {
            // Line breaks between elements are turned off before writing.
            validator.SetAppendNewLine(false);
            // The columns are rebuilt from items and lineItems first, so values set directly
            // through the Set methods are overwritten here. More than 30 items makes SetItemCount
            // throw error 503.
            this.LoadFieldsFromItems();
            this.LoadSpecialFields(lineItems);
            output.e("<Level3Aggregate>");
            // Each line item becomes a LineItem element with its children in a fixed order;
            // Quantity goes through AppendIntElement, and Taxable is written as the text True or
            // False.
            for (int i = 0; i < this.ItemCount(); i++)
            {
                output.e("<LineItem>");
                validator.AppendElement(output, "CommodityCode", this.GetCommodityCode(i));
                validator.AppendElement(output, "Description", this.GetDescription(i));
                validator.AppendElement(output, "DiscountAmount", this.GetDiscountAmount(i));
                validator.AppendElement(output, "DiscountRate", this.GetDiscountRate(i));
                validator.AppendElement(output, "Name", this.GetItemName(i));
                validator.AppendElement(output, "ProductCode", this.GetProductCode(i));
                validator.AppendIntElement(output, "Quantity", this.GetQuantity(i));
                validator.AppendElement(output, "Taxable", this.IsTaxable(i) ? "True" : "False");
                validator.AppendElement(output, "TaxAmount", this.GetTaxAmount(i));
                validator.AppendElement(output, "TaxRate", this.GetTaxRate(i));
                validator.AppendElement(output, "TaxType", this.GetTaxType(i));
                validator.AppendElement(output, "Total", this.GetTotal(i));
                validator.AppendElement(output, "UnitCost", this.GetUnitCost(i));
                validator.AppendElement(output, "Units", this.GetUnits(i));
                output.e("</LineItem>");
            }

            // The SpecialFields wrapper is written only when at least one special field exists.
            // Each tag is the name with a leading underscore, so "Color" becomes _Color and
            // "1:Color" becomes _1:Color; ParseXml strips the underscore again.
            if (this.specialFieldNames.Count() > 0)
            {
                TextBuilder tag = new TextBuilder();
                output.e("<SpecialFields>");
                for (int i = 0; i < this.specialFieldNames.Count(); i++)
                {
                    tag.Set("_");
                    tag.e(this.specialFieldNames.Get(i));
                    validator.AppendElement(output, tag.q(), this.specialFieldValues.Get(i));
                }

                output.e("</SpecialFields>");
            }

            output.e("</Level3Aggregate>");
            return 0;
        }

        /// <summary>
        /// Clears the columns and items, reads the XML relaxed into a DOM, and then fills the
        /// columns from it.
        /// </summary>
        public int ParseXml(string xml)
        {
            if (this.dt(xml) == 0) return 0;
            XmlDocument reader = new XmlDocument(this, new object());
            this.SetItemCount(0);
            items.Clear();
            reader.SetRelaxed(true);
            reader.SetBuildDom(true);
            reader.Parse(xml);
            PropertyReader properties = new PropertyReader();
            TextBuilder path = new TextBuilder();
            this.specialFieldNames.Clear();
            this.specialFieldValues.Clear();
            reader.SelectPath("/Level3Aggregate/");
            // Every child of Level3Aggregate except a SpecialFields element counts as a LineItem:
            // two LineItem elements plus a SpecialFields element give a count of 2.
            int count = reader.ChildCount();
            if (reader.HasPath("/Level3Aggregate/SpecialFields/")) count--;
            // More than 30 line items throws error 503 here.
            this.SetItemCount(count);
            // Each field is read by path. A Quantity outside 0 to 99,999 makes SetQuantity throw,
            // which ends the parse with the earlier rows already stored in the columns.
            for (int i = 0; i < count; i++)
            {
                this.SetCommodityCode(i, this.ReadItemField(reader, properties, path, i, "CommodityCode"));
                this.SetDescription(i, this.ReadItemField(reader, properties, path, i, "Description"));
                this.SetDiscountAmount(i, this.ReadItemField(reader, properties, path, i, "DiscountAmount"));
                this.SetDiscountRate(i, this.ReadItemField(reader, properties, path, i, "DiscountRate"));
                this.SetItemName(i, this.ReadItemField(reader, properties, path, i, "Name"));
                this.SetProductCode(i, this.ReadItemField(reader, properties, path, i, "ProductCode"));
                this.SetQuantity(i, this.de(this.ReadItemField(reader, properties, path, i, "Quantity")));
                this.SetTaxable(i, this.e(this.ReadItemField(reader, properties, path, i, "Taxable"), "True") == 0);
                this.SetTaxAmount(i, this.ReadItemField(reader, properties, path, i, "TaxAmount"));
                this.SetTaxRate(i, this.ReadItemField(reader, properties, path, i, "TaxRate"));
                this.SetTaxType(i, this.ReadItemField(reader, properties, path, i, "TaxType"));
                this.SetTotal(i, this.ReadItemField(reader, properties, path, i, "Total"));
                this.SetUnitCost(i, this.ReadItemField(reader, properties, path, i, "UnitCost"));
                this.SetUnits(i, this.ReadItemField(reader, properties, path, i, "Units"));
            }

            // items is rebuilt from the parsed columns, so a later WriteXml writes these same line
            // items.
            this.StoreItemsFromFields();
            // Parsed special fields go only into the special-field columns. lineItems is left
            // unchanged, and the next WriteXml reloads the special-field columns from lineItems.
            if (reader.HasPath("/Level3Aggregate/SpecialFields"))
            {
                TextBuilder name = new TextBuilder();
                reader.SelectPath("/Level3Aggregate/SpecialFields/");
                int fieldCount = reader.ChildCount();
                // Children are addressed by 1-based position, such as
                // /Level3Aggregate/SpecialFields/[1] for the first.
                for (int i = 1; i <= fieldCount; i++)
                {
                    path.Set("/Level3Aggregate/SpecialFields/[");
                    path.AppendNumber(i);
                    path.e("]");
                    reader.SelectPath(path.q());
                    name.Set(reader.ElementName());
                    // The underscore that WriteXml added is removed, so _Color is stored as Color.
                    if (name.StartsWith("_")) name.RemoveStart(1);
                    this.specialFieldNames.dp(name.q());
                    this.specialFieldValues.dp(reader.GetText());
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds a 1-based path in the shared path builder, so index 0 with field Total gives
        /// /Level3Aggregate/LineItem[1]/Total. Each call overwrites what the builder held before.
        /// </summary>
        private string ReadItemField(XmlDocument reader, PropertyReader properties, TextBuilder path, int index, string field)
        {
            path.Set("/Level3Aggregate/LineItem[");
            path.AppendNumber(index + 1);
            path.e("]/");
            path.e(field);
            return properties.ReadStringProperty(reader, path.q());
        }

        /// <summary>
        /// Fills names and values with the special fields for one scope, clearing both first. A
        /// negative index picks names with no colon. Otherwise the name must have a colon after at
        /// least one character, the prefix passed through de must equal index, and the name is
        /// returned without its prefix: "1:Color" with index 1 gives Color. A name starting with a
        /// colon matches neither case.
        /// </summary>
        public int CollectSpecialFields(int index, CsvBuilder names, CsvBuilder values)
        {
            names.Clear();
            values.Clear();
            for (int i = 0; i < this.specialFieldNames.Count(); i++)
            {
                TextBuilder field = new TextBuilder();
                field.Set(this.specialFieldNames.Get(i));
                if (index < 0)
                {
                    if (field.IndexOf(":") < 0)
                    {
                        names.dp(this.specialFieldNames.Get(i));
                        values.dp(this.specialFieldValues.Get(i));
                    }
                }
                else if (field.IndexOf(":") > 0)
                {
                    field.Crop(0, field.IndexOf(":"));
                    if (this.de(field.q()) == index)
                    {
                        field.Set(this.specialFieldNames.Get(i));
                        field.RemoveStart(field.IndexOf(":") + 1);
                        names.dp(field.q());
                        values.dp(this.specialFieldValues.Get(i));
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Resetting to zero first clears all 30 quantity and taxable slots. The columns are then
        /// sized to the item list, and each CustomerRecord is copied into row i.
        /// </summary>
        private void LoadFieldsFromItems()
        {
            this.SetItemCount(0);
            this.SetItemCount(items.Count());
            for (int i = 0; i < items.Count(); i++)
            {
                CustomerRecord item = (CustomerRecord) items.Get(i);
                this.SetCommodityCode(i, item.hC());
                this.SetDescription(i, item.hu());
                this.SetDiscountAmount(i, item.hv());
                this.SetDiscountRate(i, item.hf());
                this.SetItemName(i, item.ht());
                this.SetProductCode(i, item.he());
                this.SetQuantity(i, item.GetCount());
                this.SetTaxable(i, item.GetFlag());
                this.SetTaxAmount(i, item.hR());
                this.SetTaxRate(i, item.hp());
                this.SetTaxType(i, item.hj());
                this.SetTotal(i, item.hI());
                this.SetUnitCost(i, item.hZ());
                this.SetUnits(i, item.GK());
            }
        }

        /// <summary>
        /// Replaces the whole items list with new CustomerRecord objects, one per column row up to
        /// ItemCount.
        /// </summary>
        private void StoreItemsFromFields()
        {
            items.Clear();
            for (int i = 0; i < this.ItemCount(); i++)
            {
                CustomerRecord item = new CustomerRecord();
                item.he(this.GetCommodityCode(i));
                item.hW(this.GetDescription(i));
                item.hy(this.GetDiscountAmount(i));
                item.hR(this.GetDiscountRate(i));
                item.hp(this.GetItemName(i));
                item.hj(this.GetProductCode(i));
                item.SetCount(this.GetQuantity(i));
                item.SetFlag(this.IsTaxable(i));
                item.GK(this.GetTaxAmount(i));
                item.Gl(this.GetTaxRate(i));
                item.GM(this.GetTaxType(i));
                item.Gd(this.GetTotal(i));
                item.Gh(this.GetUnitCost(i));
                item.GG(this.GetUnits(i));
                items.Add(item);
            }
        }

        /// <summary>
        /// Replaces both special-field columns with the names and values of the given list, in list
        /// order, casting each element to NamedValue.
        /// </summary>
        private void LoadSpecialFields(BundleList fields)
        {
            this.specialFieldNames.Clear();
            this.specialFieldValues.Clear();
            for (int i = 0; i < fields.Count(); i++)
            {
                NamedValue field = (NamedValue) fields.Get(i);
                this.specialFieldNames.dp(field.GetName());
                this.specialFieldValues.dp(field.GetValue());
            }
        }

        #endregion

        #endregion
    }
}
