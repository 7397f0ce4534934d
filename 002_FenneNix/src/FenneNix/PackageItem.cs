/*
 * Gives PackageItem records a data service over the tblShipDocPkgItems table, keyed by PkgItemId.
 */
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class PackageItemService : DataServiceAttributes<PackageItem>
    {
        public PackageItemService(SessionInfo session)
            : base(session, "tblShipDocPkgItems", "PkgItemId", RecordTypeEnum.PackageItem, true) { }
    }
}
