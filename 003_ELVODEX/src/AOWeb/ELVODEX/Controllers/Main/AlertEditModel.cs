/*
 * Saves new alerts from a posted form: SaveData parses the fields into a fresh Alert, sets its
 * assignee type and inserts it through AlertService, returning the new record's Id.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class AlertEditModel : GenericEditorModel<Alert>, IEditModelExtention
    {
        public AlertEditModel()
            : base(RecordTypeEnum.Alert, false)
        {
            MenuId = MenuConst.ALERT;
        }

        #region IEditModelExtention Members

        /// <summary>
        /// Reading or writing this list throws NotSupportedException, as do LoadDisplayContainers
        /// and LoadAll, so saving is the only supported path.
        /// </summary>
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

        public void LoadAll(int id)
        {
            throw new NotSupportedException();
        }

        public override int SaveData(FormCollection formCollection)
        {
            AlertService service = new AlertService(AppSession);
            service.SaveMode = SaveModeEnum.Insert;
            Data = new Alert();
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, null);
            // Set after the general parse so it overrides it; a missing field gives 0 through
            // Convert.ToInt32(null), while non-numeric text throws FormatException.
            Data.AssignedToType = (RecordTypeEnum)Convert.ToInt32(formCollection["AssignedToType"]);
            Data = service.Save(Data);
            return Data.Id;
        }

        public int ParentId { get; set; }

        private void CheckFormCollection(FormCollection formCollection)
        {
            // A missing key reads as null, so only a field posted blank is removed.
            if (formCollection["RunAfter"] == string.Empty)
            {
                formCollection.Remove("RunAfter");
            }
        }
    }
}
