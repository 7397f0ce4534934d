/*
 * Service that reads report rows from elvodex_ReportFillAndLotOrSerial, keyed by Id. Save throws
 * NotImplementedException.
 */
using System;

namespace FenneNix
{
    public class ReportFillAndLotOrSerialService : DataServiceAttributes<ReportFillAndLotOrSerial>
    {
        public ReportFillAndLotOrSerialService(SessionInfo session)
            : base(session, "elvodex_ReportFillAndLotOrSerial", "Id", RecordTypeEnum.ReportFillAndLotOrSerial, true)
        {
        }

        public override ReportFillAndLotOrSerial Save(ReportFillAndLotOrSerial data)
        {
            throw new NotImplementedException();
        }
    }
}
