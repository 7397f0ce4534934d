/*
 * Data service for forecast items that stamps the modification time in UTC on every save before
 * handing the item to the base save.
 */
using System;

namespace FenneNix
{
    public class ForecastItemService : DataServiceAttributes<ForecastItem>
    {
        public ForecastItemService(SessionInfo session)
            : base(session, "ForecastItem", "forecastItemId", RecordTypeEnum.ForecastItem, true)
        { }

        public override ForecastItem Save(ForecastItem data)
        {
            data.FcstModifiedDate = DateTime.UtcNow;
            return base.Save(data);
        }
    }
}
