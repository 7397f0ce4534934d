/*
 * Loads, saves and runs reorder analysis definitions. The location filter is stored as
 * comma-separated ids in LocationFilterJson: Save joins the list into that string and Load splits
 * it back. Save converts the stored times for saving, and ApplyDataConversion turns them into
 * display form. Run refuses a definition that has started but not finished, then hands it to
 * ReorderAnalysisProcessor. IsAnyJobInProgress checks the same started-but-unfinished condition
 * across all records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class ReorderAnalysisService : DataServiceAttributes<ReorderAnalysis>
    {
        public ReorderAnalysisService(SessionInfo session)
            : base(session, "ReorderAnalysis", "Id", RecordTypeEnum.ReorderAnalysis, true)
        {
        }

        public override ReorderAnalysis Load(int id)
        {
            var reorderAnalysis = base.Load(id);
            // A null or empty string leaves LocationFilter as the base load set it. Otherwise
            // "4,7,12" becomes [4, 7, 12], and any entry that is not an integer makes int.Parse
            // throw.
            if (reorderAnalysis.LocationFilterJson != null && reorderAnalysis.LocationFilterJson.Length > 0)
            {
                reorderAnalysis.LocationFilter = reorderAnalysis
                    .LocationFilterJson
                    .Split(',')
                    .Select(int.Parse)
                    .ToList();
            }
            return reorderAnalysis;
        }

        public override ReorderAnalysis Save(ReorderAnalysis data)
        {
            try
            {
                if (data.StartedDateTime.HasValue)
                {
                    data.StartedDateTime = AppSession.GetSaveDateTime(data.StartedDateTime.Value);
                }
                if (data.FinishedDateTime.HasValue)
                {
                    data.FinishedDateTime = AppSession.GetSaveDateTime(data.FinishedDateTime.Value);
                }
                if (data.LastResultsDateTime.HasValue)
                {
                    data.LastResultsDateTime = AppSession.GetSaveDateTime(data.LastResultsDateTime.Value);
                }
                // An empty list is stored as an empty string, which Load treats as no filter. A
                // list of [4, 7] is stored as "4,7".
                if (data.LocationFilter.Count == 0)
                {
                    data.LocationFilterJson = string.Empty;
                }
                else
                {
                    data.LocationFilterJson = string.Join(",", data.LocationFilter);
                }
                return base.Save(data);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Close connection if it's ours
                DBFunc.HandleCloseConnection(this.DB);
            }
        }

        internal override void ApplyDataConversion(object data)
        {
            ReorderAnalysis reorderAnalysis = (ReorderAnalysis)data;

            if (reorderAnalysis.LastResultsDateTime.HasValue)
            {
                reorderAnalysis.LastResultsDateTime = AppSession.GetDisplayDateTime(reorderAnalysis.LastResultsDateTime.Value);
            }

            if (reorderAnalysis.StartedDateTime.HasValue)
            {
                reorderAnalysis.StartedDateTime = AppSession.GetDisplayDateTime(reorderAnalysis.StartedDateTime.Value);
            }

            if (reorderAnalysis.FinishedDateTime.HasValue)
            {
                reorderAnalysis.FinishedDateTime = AppSession.GetDisplayDateTime(reorderAnalysis.FinishedDateTime.Value);
            }
        }

        /// <summary>
        /// Runs the Re-Order Report
        /// </summary>
        /// <param name="ROAId">The report definition Id</param>
        /// <returns></returns>
        public ReorderAnalysisResult Run(int ROAId)
        {
            // Load is used here so that LocationFilter is rebuilt before processing.
            var reorderAnalysis = Load(ROAId);

            // A run counts as in progress only when it has a start time and no finish time. A
            // definition that was never started, or one that has finished, goes on to run.
            if (reorderAnalysis.StartedDateTime.HasValue)
            {
                // If the re-order report is already in progress, throw an exception.
                if (!reorderAnalysis.FinishedDateTime.HasValue)
                {
                    throw new Exception(string.Format(Resources.ValidationErrors.ROANotFinished, reorderAnalysis.Id));
                }
            }

            var processor = new ReorderAnalysisProcessor();
            return processor.Run(this.AppSession, reorderAnalysis);
        }

        public bool IsAnyJobInProgress()
        {
            var filter = new List<FilterField>();
            // The hidden filter selects records with no finish time. The StartedDateTime check
            // below then leaves out records that never started.
            filter.Add(new FilterField() { IsHidden = true, Operator = FilterOpEnum.ncIsNull, PropertyName = "FinishedDateTime" });

            if (List(filter, null, "").Any(r => r.StartedDateTime.HasValue))
            {
                return true;
            }

            return false;
        }
    }


}
