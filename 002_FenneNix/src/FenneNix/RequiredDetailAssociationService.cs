/*
 * Reads the same elvodex_qryRequiredDetails query and record type as RequiredDetailService, but
 * produces RequiredDetailAssociation rows. Save and Delete throw InvalidOperationException, so
 * this service is read-only.
 */
using System;

namespace FenneNix
{
    public class RequiredDetailAssociationService : DataServiceAttributes<RequiredDetailAssociation>
    {
        public RequiredDetailAssociationService(SessionInfo session)
            : base(session, "elvodex_qryRequiredDetails", "Id", RecordTypeEnum.RequiredDetail, true)
        {
        }

        public override RequiredDetailAssociation Save(RequiredDetailAssociation data)
        {
            throw new InvalidOperationException();
        }

        public override bool Delete(int id)
        {
            throw new InvalidOperationException();
        }
    }
}
