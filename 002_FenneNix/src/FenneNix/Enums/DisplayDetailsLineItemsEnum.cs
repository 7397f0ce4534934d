/*
 * Names the kinds of line-item detail a display can show. Values are explicit throughout. The
 * first seven follow a repeated-digit pattern from 1001 to 7007.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum DisplayDetailsLineItemsEnum
    {
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        PromiseDate        =       1001,
        /// <summary>
        /// Style has no Display attribute, unlike its neighbours.
        /// </summary>
        Style              =       2002,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Kit_Config         =       3003,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        DocFillLotOrSerial = 			4004,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        FillBin =                               5005,
		[Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
		FromFillBin =                   6006,
		[Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
		ToFillBin =                     7007,
		/// <summary>
		/// From here values continue one above ToFillBin's 7007 and rise by one to Vertical at
		/// 7030, so the next new member would take 7031 to stay unique.
		/// </summary>
		All = 7008,
		BinLotExpiration = 7009,
		BomComponents = 7010,
		CntToFillFill = 7011,
		CustomField = 7012,
		FromDates = 7013,
		FromSelections = 7014,
		LotExpiration = 7015,
		LotNumber = 7016,
		LotSerialNumber = 7017,
		NetSelections = 7018,
		NonInventory = 7019,
		None = 7020,
		PoToSoToFoToWoToSdToAdjToCustRetFill = 7021,
		RoToFillFill = 7022,
		SalesOrderItems = 7023,
		SerialNumber = 7024,
		SerialOrLotNumber = 7025,
		ShipDateDistribution = 7026,
		SoToFilFoToFilFoToFilWoToFillFill = 7027,
		TransferBins = 7028,
		TransferToBins = 7029,
		Vertical = 7030
    }
}
