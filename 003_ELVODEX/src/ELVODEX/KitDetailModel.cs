/*
 * Builds the detail view model for a kit item: LoadAll loads the record by id, calls PrepareModel,
 * adds two ordered grids for kit components and kit selections, then strips every selection whose
 * Id is 0 from each component.
 */
using FenneNix;
using ELVODEX;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class KitDetailModel : NCDisplayModel<KitItem>
    {
        public KitDetailModel() : base(RecordTypeEnum.KitItem)
        {
            MenuId = 125;
        }

        public void LoadDisplayContainers()
        {
            var container = new PropertiesContainer() { DisplayOrder = 1 };
            container.DisplayUnits = new List<DisplayUnit>();
            container.DisplayUnits.Add(new DisplayGrid() { RecordType = RecordTypeEnum.KitComponent });
            DisplayContainers.Add(container);

            container = new PropertiesContainer() { DisplayOrder = 2 };
            container.DisplayUnits = new List<DisplayUnit>();
            container.DisplayUnits.Add(new DisplayGrid() { RecordType = RecordTypeEnum.KitSelection });
            DisplayContainers.Add(container);
        }

        public void RemoveDefaultKitSelections()
        {
            foreach (var kv in Data.Components)
            {
                kv.Selections.RemoveAll(i => i.Id == 0);//remove the default selection
            }
        }

        public override void LoadData(int id)
        {
            // The concrete record type comes from DataServiceHelper at runtime, and the cast on
            // the next line throws if it does not derive from KitItem.
            var obj = Activator.CreateInstance(DataServiceHelper.GetType(RecordTypeEnum.KitItem));
            Data = (KitItem)obj;
            Data.AppSession = AppSession;
            Data.Load(id);
            // Id is assigned after Load, so it replaces any Id that Load set.
            Data.Id = id;
        }

        public void LoadAll(int id)
        {
            LoadData(id);
            PrepareModel();
            LoadDisplayContainers();
            RemoveDefaultKitSelections();
        }
    }
}
