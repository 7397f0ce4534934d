/*
 * Data service for forecasts over the Forecast table keyed by forecastId, with no behaviour beyond
 * the base service.
 */
namespace FenneNix
{
    public class ForecastService : DataServiceAttributes<Forecast>
    {
        #region Constructor
        public ForecastService(SessionInfo session)
            : base(session, "Forecast", "forecastId", RecordTypeEnum.Forecast, false)
        { }        
        #endregion
    }
}
