
/*
 * Stores unit-of-measure set detail rows in tblUomSetDetail. A zero or negative Conversion is
 * replaced with 1 before the base save.
 */
using FenneNix.Resources;

using Newtonsoft.Json;







namespace FenneNix

{
    public class UomSetDetailService : DataServiceAttributes<UomSetDetail>

    {

        public UomSetDetailService(SessionInfo session) : base(session, "tblUomSetDetail", "Id", RecordTypeEnum.UOMSetDetail, true)

        {

        }



        public override UomSetDetail Save(UomSetDetail data)

        {

            if (data.Conversion <= 0) data.Conversion = 1;

            return base.Save(data);

        }

    }

}
