/*
 * Loads and saves reorder analysis run records. Start and finish times pass through the session's
 * save conversion on the way in and its display conversion on the way out.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class ReorderAnalysisResultService : DataServiceAttributes<ReorderAnalysisResult>
    {
        public ReorderAnalysisResultService(SessionInfo session) : base(session, "ReorderAnalysisResult", "Id", RecordTypeEnum.ReorderAnalysisResult, true)
        {
        }

        /// <summary>
        /// Converts the times on the passed object itself before the base save.
        /// </summary>
        public override ReorderAnalysisResult Save(ReorderAnalysisResult data)
        {
            if (data.StartedDateTime.HasValue)
            {
                data.StartedDateTime = AppSession.GetSaveDateTime(data.StartedDateTime.Value);
            }

            if (data.FinishedDateTime.HasValue)
            {
                data.FinishedDateTime = AppSession.GetSaveDateTime(data.FinishedDateTime.Value);
            }

            // Converts the saved record back to display form, so callers get the same form that
            // Load returns.
            data = base.Save(data);
            ApplyDataConversion(data);
            return data;
        }

        public override ReorderAnalysisResult Load(int id)
        {
            // The loaded times are turned into display form before the record is returned.
            var reorderAnalysisResult = base.Load(id);
            ApplyDataConversion(reorderAnalysisResult);
            return reorderAnalysisResult;
        }

        internal override void ApplyDataConversion(object data)
        {
            // Each time is converted only when present, so null times stay null.
            ReorderAnalysisResult reorderAnalysisResult = (ReorderAnalysisResult)data;

            if (reorderAnalysisResult.StartedDateTime.HasValue)
            {
                reorderAnalysisResult.StartedDateTime = AppSession.GetDisplayDateTime(reorderAnalysisResult.StartedDateTime.Value);
            }

            if (reorderAnalysisResult.FinishedDateTime.HasValue)
            {
                reorderAnalysisResult.FinishedDateTime = AppSession.GetDisplayDateTime(reorderAnalysisResult.FinishedDateTime.Value);
            }
        }
    }
}
