using FenneNix;
using ELVODEX.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVODEX
{
	/// <summary>
	/// A class for calling methods that add and modify Display objects
	/// </summary>
	public partial class LayoutEditor
	{
		public void AddFillBinStructure(FillLineItem objData, int lastDisplayOrder = 0, bool isOnlyForLayout = false)
		{
			// The layout must contain a TabsContainer; First throws otherwise.
			var container = DisplayContainers.OfType<TabsContainer>().First();
			var tabId = "FillLineItemEdit_BinOrLots";

			//we should add the fill bins or lots to the layout if the tracking types match.  Automated are the only types that require the tab.
			if (ConversionsHelper.IsTrackQuantityType(objData.ItemType) && objData.Id != 0 || isOnlyForLayout)
			{
				//if we are determining the caption etc for the editor,
				//we need to build it differently since the type may be changed later in the fillbin automation.
				if (isOnlyForLayout)
				{
					// The editor gets one combined placeholder tab with a single grid, since the
					// concrete lot or bin type is decided later.
					var newTab1 = new PropTabContainer { Id = tabId, DisplayOrder = lastDisplayOrder, Caption = Resources.MiscLabels.LotSerialNumbers + " Or " + Resources.MiscLabels.Bins, CombinedTabTypes = ListLayourEditorEnums.DocFillLotOrSerialOrFillBin };

					var comb1 = new PropertiesContainer();
					comb1.DisplayUnits = new List<DisplayUnit>();
					comb1.DisplayUnits.Add(new DisplayGrid() { CombinedTabTypes = ListLayourEditorEnums.DocFillLotOrSerialOrFillBin });

					newTab1.PropertiesContainers.Add(comb1);


					container.Tabs.Add(newTab1);
				}
				else
				{
					//replace the container if it already exists.  What I am doing here, is adding an any section in the Fillbins.cs
					//for version upgrade compatibility, so it will read the previous serialized layouts correctly while adding.
					var lotOrBinTab = (PropTabContainer)GetTab(tabId);

					//if null don't bother.  This may only happen with servery odd merge situation, since there is no Lot/Bin tab
					//would be excluded from the previous serialized layout, but would be available here
					var isToggled = lotOrBinTab != null && lotOrBinTab.CombinedTabTypes == ListLayourEditorEnums.DocFillLotOrSerialOrFillBin;

					// When a concrete lot or bin tab already exists and no order was given, the
					// existing tab is kept as it is.
					if (!isToggled && lastDisplayOrder == 0 && lotOrBinTab != null)
						return;

					// A placeholder's position is reused for the tab that replaces it.
					if (isToggled)
						lastDisplayOrder = lotOrBinTab.DisplayOrder;


					if (objData.TrackLotOrSerial)
					{
						var newTab = new PropTabContainer { Id = tabId, DisplayOrder = lastDisplayOrder, Caption = Resources.MiscLabels.LotSerialNumbers };

						var comb = new PropertiesContainer();
						comb.DisplayUnits = new List<DisplayUnit>();

						var grid = new DisplayGrid() { RecordType = RecordTypeEnum.FillInWizardGrid };

						if (objData.TranType == RecordTypeEnum.Transfer)
							grid.LayoutSubType = LayoutSubTypeEnum.From;

						comb.DisplayUnits.Add(grid);

						newTab.PropertiesContainers.Add(comb);

						var isVisible = true;

						//replace the existing lot or bin tab
						if (isToggled)
						{
							// The replacement keeps the placeholder's index and visibility.
							isVisible = lotOrBinTab.IsVisible;
							newTab.IsVisible = isVisible;
							var ind = container.Tabs.IndexOf(lotOrBinTab);
							container.Tabs[ind] = newTab;
						}
						else //add a new one
							container.Tabs.Add(newTab);

						//add the to lots
						if (objData.TranType == RecordTypeEnum.Transfer)
						{
							// A transfer adds the "to" tab right after the "from" tab, e.g. orders
							// 3 and 4.
							lastDisplayOrder = lastDisplayOrder + 1;

							newTab = new PropTabContainer { Id = "FillLineItemEditTo_ToLots", DisplayOrder = lastDisplayOrder, Caption = Resources.MiscLabels.ToLotSerialNumbers };

							comb = new PropertiesContainer();
							comb.DisplayUnits = new List<DisplayUnit>();
							comb.DisplayUnits.Add(new DisplayGrid() { RecordType = RecordTypeEnum.FillInWizardGrid, LayoutSubType = LayoutSubTypeEnum.To });
							newTab.IsVisible = isVisible;
							newTab.PropertiesContainers.Add(comb);

							container.Tabs.Add(newTab);
						}


					}
					else //bin
					{
						// This caption is resolved later as the resource key "Bins" in the named
						// resource type.
						var newTab = new PropTabContainer { Id = tabId, DisplayOrder = lastDisplayOrder, Caption = "Bins", CaptionResourceName = "Resources.MiscLabels" };

						var comb = new PropertiesContainer();
						comb.DisplayUnits = new List<DisplayUnit>();
						var grid = new DisplayGrid() { RecordType = RecordTypeEnum.FillInWizardGridOnlyBins };

						if (objData.TranType == RecordTypeEnum.Transfer)
							grid.LayoutSubType = LayoutSubTypeEnum.From;

						comb.DisplayUnits.Add(grid);
						var isVisible = true;

						newTab.PropertiesContainers.Add(comb);


						//replace the existing lot or bin tab
						if (isToggled)
						{
							isVisible = lotOrBinTab.IsVisible;
							newTab.IsVisible = isVisible;
							var ind = container.Tabs.IndexOf(lotOrBinTab);
							container.Tabs[ind] = newTab;
						}
						else //add a new one
							container.Tabs.Add(newTab);

						//add the to bins
						if (objData.TranType == RecordTypeEnum.Transfer)
						{
							lastDisplayOrder = lastDisplayOrder + 1;

							newTab = new PropTabContainer { Id = "FillLineItemEditTo_ToBin", DisplayOrder = lastDisplayOrder, Caption = Resources.MiscLabels.ToBins };

							comb = new PropertiesContainer();
							comb.DisplayUnits = new List<DisplayUnit>();
							comb.DisplayUnits.Add(new DisplayGrid() { RecordType = RecordTypeEnum.FillInWizardGridOnlyBins, LayoutSubType = LayoutSubTypeEnum.To });

							newTab.PropertiesContainers.Add(comb);
							newTab.IsVisible = isVisible;
							container.Tabs.Add(newTab);
						}


					}
				}
				//also need the Available tab not for interco ship type
				if (!objData.IsSource && !isOnlyForLayout)
				{
					// No Available tab for FillInWizard or Transfer, nor for source lines.
					if (objData.TranType != RecordTypeEnum.FillInWizard && objData.TranType != RecordTypeEnum.Transfer)
					{
						lastDisplayOrder = lastDisplayOrder + 1;
						// tabId is reassigned so the shift loop below skips the new tab.
						tabId = objData.TranType.ToString() + "Available";
						var newTab = new PropTabContainer { Id = objData.TranType.ToString() + "Available", DisplayOrder = lastDisplayOrder, Caption = Resources.MiscLabels.Available };

						var comb = new PropertiesContainer();
						comb.DisplayUnits = new List<DisplayUnit>();
						comb.DisplayUnits.Add(new DisplayGrid() { RecordType = RecordTypeEnum.FillInWizardAvailableGrid });

						newTab.PropertiesContainers.Add(comb);

						// Every other tab at or after the new order moves up one: with Available
						// at 5, tabs 5 and 6 become 6 and 7.
						container.Tabs.Add(newTab);

						//we have to bump up all the tabs with a recently added dispay order so the tabs are in the correct order
						foreach (var tab in container.Tabs.Where(x => x.DisplayOrder > lastDisplayOrder - 1 && x.Id != tabId))
							tab.DisplayOrder = tab.DisplayOrder + 1;
					}
				}
			}
		}

		/// <summary>
		/// Jurisdictions the based inclusion.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns></returns>
		private bool DetermineJurisdicationBasedInclusion(string propertyName)
		{
			var sessionInfo = SessionHelper.GetSessionInfo();

			// outside the US the 1099 eligibility is left out
			if (SessionHelper.GetPrefValue("QBVer", typeof(string), "US") != "US")
			{
				if (propertyName != "TenNineNineEligible")
					return true;
				else
					return false;
			}

			return true;
		}
	}
}
