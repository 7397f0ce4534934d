/*
 * Shows the details of a lot or serial record; the record type comes from the caller, so one class
 * serves both kinds. LoadAll loads the record, prepares the model, then builds the Details layout
 * from the property units. Unlike the location detail page, it records no session history.
 */
using FenneNix;
using ELVODEX;
using System;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class LotOrSerialDisplayModel : NCDisplayModel<LotOrSerial>
    {

        public LotOrSerialDisplayModel(RecordTypeEnum type) : base(type)
        {
            MenuId = MenuConst.LOTSERIAL_DETAILS;
        }

        public void LoadDisplayContainers()
        {
            var layoutEditorModel = new LayoutEditorModel();
            DisplayContainers = layoutEditorModel.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data, false, false, false);
        }

        public void LoadAll(int id)
        {
            LoadData(id);
            PrepareModel();
            LoadDisplayContainers();
        }
    }

}
