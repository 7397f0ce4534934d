namespace ELVODEX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Mvc;
    using FenneNix;

    /// <summary>
    /// Class ValueAdjustmentFillBinTargetModel.
    /// </summary>
    public class ValueAdjustmentFillBinTargetModel : GenericEditorModel<ValueAdjustmentFillBinTarget>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueAdjustmentFillBinTargetModel" /> class.
        /// </summary>
        /// <param name="docNo">The doc no.</param>
        /// <param name="lineId">The line id.</param>
        public ValueAdjustmentFillBinTargetModel(int docNo, int lineId)
            : base(RecordTypeEnum.ValueAdjustmentFillBinTarget, true)
        {
            DocNo = docNo;
            LineId = lineId;
        }

        /// <summary>
        /// Gets or sets the _doc.
        /// </summary>
        /// <value>The _doc.</value>
        private ValueAdjustment _doc { get; set; }

        /// <summary>
        /// Gets or sets the _vai.
        /// </summary>
        /// <value>The _vai.</value>
        private ValueAdjustmentLineItem _vai { get; set; }

        /// <summary>
        /// Loads the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        public override void LoadData(int id)
        {
            // This works on the copy held in session state. Changes only persist when
            // SaveDocInSessionState writes it back.
            _doc = SessionHelper.GetDocFromSessionState(DocNo, RecordTypeEnum.ValueAdjustment);
            // _vai is null when no line item has this LineId.
            _vai = _doc.LineItems.OfType<ValueAdjustmentLineItem>().Where(l => l.Id == LineId).FirstOrDefault();
            if (id != 0)
            {
                // Targets are searched across every entry of the line. The result is null if none
                // has this id.
                Data = _vai.Entries.SelectMany(z => z.ValueAdjustmentTargets.Where(t => t.Id == id)).Select(b => b).FirstOrDefault();
            }
            else
            {
                Data = new ValueAdjustmentFillBinTarget();
                // A new target takes its item from the line.
                Data.ItemRef = _vai.ItemRef;
            }
            // Tracking comes from the line, not the target, and later decides the record type on
            // save.
            TrackLotOrSerial = this._vai.TrackLotOrSerial;
        }

        /// <summary>
        /// Gets or sets the doc no.
        /// </summary>
        /// <value>The doc no.</value>
        public int DocNo { get; set; }

        /// <summary>
        /// Gets or sets the line id.
        /// </summary>
        /// <value>The line id.</value>
        public int LineId { get; set; }

        /// <summary>
        /// Gets or sets the linked doc ref.
        /// </summary>
        /// <value>The linked doc ref.</value>
        public LinkedDocInfo LinkedDocRef { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [track lot or serial].
        /// </summary>
        /// <value><c>true</c> if [track lot or serial]; otherwise, <c>false</c>.</value>
        public bool TrackLotOrSerial { get; set; }

        /// <summary>
        /// Loads the lookup lists.
        /// </summary>
        public override void LoadLookupLists()
        {
            List<FilterField> filter = new List<FilterField>();
            filter.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            var locationList = new LocationService(this.AppSession).List(filter).Select(a => new SelectListItem()
            {
                Value = a.Id.ToString(),
                Text = a.Name
            });
            this.LookupLists.Add("LocationRef", locationList);
        }

        /// <summary>
        /// Loads all.
        /// </summary>
        /// <param name="id">The id.</param>
        public void LoadAll(int id)
        {
            this.LoadData(id);
            this.LoadLookupLists();
        }

        /// <summary>
        /// Saves the data.
        /// </summary>
        /// <param name="formCollection">The form collection.</param>
        /// <returns>System.Int32.</returns>
        public override int SaveData(FormCollection formCollection)
        {
            int entryId = System.Convert.ToInt32(formCollection["Id"]);
            //get a reference to the existing Entry
            this.LoadData(entryId);
            // The form is parsed over the loaded target, so fields that were not posted keep their
            // stored values.
            FormParsingHelper.ParseFormsCollection(this.Data, formCollection);

            // The session copy of the document is given the current session before its save and
            // delete methods run.
            this._doc.AppSession = this.AppSession;

            //saveing a new entry
            if (entryId == 0)
            {
                int? locationId = null;
                string lotSerial = null;
                // A location id of 0 and an empty lot or serial are passed on as null.
                if (Data.LocationRef != null && Data.LocationRef.Id != 0)
                {
                    locationId = Data.LocationRef.Id;
                }
                if (!string.IsNullOrEmpty(Data.LotOrSerialNo))
                {
                    lotSerial = Data.LotOrSerialNo;
                }
                _vai = _doc.SaveEntry(_vai, Data.Amount, locationId, lotSerial);
            }
            else
            {
                if (TrackLotOrSerial)
                {
                    this.Data.RecordType = RecordTypeEnum.FillLotOrSerial;
                }
                else
                {
                    this.Data.RecordType = RecordTypeEnum.FillBin;
                }
                this.Data = this._doc.SaveEntry(_vai, this.Data);
            }
            // Writing back lets later requests and the document's own save see this change.
            SessionHelper.SaveDocInSessionState(_doc);
            return this.Data.Id;
        }

        /// <summary>
        /// Deletes the entry.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns><c>true</c>.</returns>
        public bool DeleteEntry(int id)
        {
            this.LoadData(id);
            this._doc.AppSession = this.AppSession;
            this._doc.DeleteEntry(_vai, this.Data);
            SessionHelper.SaveDocInSessionState(_doc);
            return true;
        }

        /// <summary>
        /// Gets the entries count.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int GetEntriesCount()
        {
            // This counts targets across all entries of the line.
            return _vai.Entries.SelectMany(i => i.ValueAdjustmentTargets).Count();
        }

        /// <summary>
        /// Gets the amount.
        /// </summary>
        /// <returns>System.Decimal.</returns>
        public decimal GetAmount()
        {
            // This is the line's amount, not a total of its targets.
            return _vai.Amount;
        }
    }
}
