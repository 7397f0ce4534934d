namespace ELVODEX
{
    /// <summary>Menu ids (refAppMenu, see MenuConst) of the list pages, under the names the details pages look them up by.</summary>
    public static class MenuList
    {
        public static class MenuOrderEnum
        {
            public const int LOCATION = MenuConst.LOCATION;
            public const int LOTSERDEF = MenuConst.LOTSERIAL_LIST;
        }
    }
}
