/*
 * Data service for OnOrderDetail rows from elvodex_qryOnOrderDetail, keyed by Id. Save and Delete
 * both throw InvalidOperationException, so this service is used only for reading.
 */
using System;

namespace FenneNix
{
    public class OnOrderDetailService : DataServiceAttributes<OnOrderDetail>
    {
        public OnOrderDetailService(SessionInfo session)
            : base(session, "elvodex_qryOnOrderDetail", "Id", RecordTypeEnum.OnOrderDetail, true)
        {
        }

        public override OnOrderDetail Save(OnOrderDetail data)
        {
            throw new InvalidOperationException();
        }

        public override bool Delete(int id)
        {
            throw new InvalidOperationException();
        }
    }
}
