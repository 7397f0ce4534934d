/*
 * Builds a readable summary of the list's visible filters, lets order and quote lists be prepared
 * by their data service, and swaps List out to backUp and back again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Resources;
using FenneNix;

namespace ELVODEX
{
	public partial class NCListModel<T> : AppPageModel, INCList where T : new()
	{
		public bool ShowSortListInLayoutEditor { get; set; }
		public bool ShowSearchByListInLayoutEditor { get; set; }

		public string BuildFilterDisplayText()
		{
			var retval = string.Empty;
			// This runs before the loop, which looks up entries in PropertyUnits.
			this.BuildPropertyUnits();

			// Filters with an empty property name or marked hidden are skipped; the rest are
			// joined by the localized And label, so two filters read "A and B".
			foreach (var f in Filters.Fields.Where(p => p.PropertyName.Length > 0 && !p.IsHidden))
			{
				if (retval.Length > 0)
					retval += string.Format(" {0} ", MiscLabels.And);

				// pu is null when no unit matches the property name.
				var pu = PropertyUnits.Where(p => p.Key == f.PropertyName).FirstOrDefault();
				retval += ListModelHelper.BuildFilterDisplayText(f, pu);
			}
			return retval;
		}

		public void PrepareListForDisplay()
		{
			if (this.Type == RecordTypeEnum.Order || this.Type == RecordTypeEnum.Quote)
			{
				// The call on svc is bound at runtime, because svc is dynamic.
				dynamic svc = DataServiceHelper.GetService(this.Type, this.AppSession);
				svc.PrepareListForDisplay(this.List);
			}
		}

		public void SetListData(bool start)
        {
            // With start true, List is appended to backUp and cleared; with start false, backUp
            // becomes List.
            if (start)
            {
                backUp.AddRange(this.List);
                this.List = null;
            }
            else
            {
                this.List = backUp; 
            }
        }

    }
}
