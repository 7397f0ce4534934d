/*
 * Data service for RequiredDetail rows from elvodex_qryRequiredDetails, keyed by Id. Save and
 * Delete throw InvalidOperationException, which leaves only reads.
 */
using System;

namespace FenneNix
{
    public class RequiredDetailService : DataServiceAttributes<RequiredDetail>
    {
        public RequiredDetailService(SessionInfo session)
            : base(session, "elvodex_qryRequiredDetails", "Id", RecordTypeEnum.RequiredDetail, true)
        {
        }

        public override RequiredDetail Save(RequiredDetail data)
        {
            throw new InvalidOperationException();
        }

        public override bool Delete(int id)
        {
            throw new InvalidOperationException();
        }
    }
}
