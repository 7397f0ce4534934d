/*
 * Builds the display view of one vendor record: LoadAll loads the record by id, adds it to the
 * session history, prepares the model and then builds the layout containers from the loaded data.
 */
using FenneNix;
using System;

namespace ELVODEX
{
    public class VendorDisplayModel : NCDisplayModel<Vendor>
    {
        #region Constructor
        
        public VendorDisplayModel() : base(RecordTypeEnum.Vendor)
        {
            this.MenuId = AppEnvModel.MenuIdEnum.Action_NC_Vendor_Display;
        }
        #endregion
        
        #region DisplayContainers

        public void LoadDisplayContainers()
        {
            // Load Display Container
            LayoutEditorModel dcModel = new LayoutEditorModel();
            // Builds from the VendorNewDisplay layout for the Vendor record type set in the
            // constructor.
            this.DisplayContainers = dcModel.GetDisplayContainer(this.Type, LayoutTypeEnum.VendorNewDisplay, this.PropertyUnits, data: this.Data);
        }

        #endregion

        #region LoadAll

        public void LoadAll(int id)
        {
            // This runs first because the history entry reads Data.Name and the containers read
            // Data.
            this.LoadData(id);

            // Save this record in the history stack
            SessionHelper.SaveRecordHistory(this.AppSession, this.Type, id, this.Data.Name);

            this.PrepareModel();
            
            // Fill the container objects
            this.LoadDisplayContainers();
        }
        #endregion
    }
}
