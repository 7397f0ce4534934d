using System;
using FenneNix.Synchronization;

namespace FenneNix
{
	#region Item.cs
	/// <summary>
	/// Added additional switches to the stucture, to disable logic which cannot be put into the AccountingIntegrationContainer
	/// </summary>
	public struct ItemStruct
	{
        /// <summary>
        /// ItemStruct is a struct, so it is copied on assignment and when passed by value; a change
        /// to a copy does not reach the caller.
        /// </summary>
        public AccountingIntegrationContainer acctgSettings;
        public Boolean allowEditToGroupDefaults; public Boolean useUOMSets;
        public ItemTypeEnum _itemType;
        public RecordTypeEnum Type;
    }
	#endregion
}
