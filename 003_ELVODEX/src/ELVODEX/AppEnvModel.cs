namespace ELVODEX
{
    /// <summary>Menu ids (refAppMenu, see MenuConst) under the names the page models use for them.</summary>
    public static class AppEnvModel
    {
        public static class MenuIdEnum
        {
            public const int Action_NC_Vendor_Display = MenuConst.VENDOR_DETAIL;
            public const int SalesOrder_ValueAdjustmentLineItemEdit = MenuConst.VALUEADJUSTMENTITEMLINE;
        }
    }
}
