using FenneNix;
using ELVODEX.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ELVODEX
{
	public partial class LayoutEditor
	{
		#region Public Methods

		public void MoveDisplayUnit(string containerkey, int col, int old_row, int new_row)
		{
			var container = GetContainer(containerkey);
			// Units are found by row within one column; the column must hold both rows, since a
			// missing unit gives IndexOf -1.
			var oldDisplayUnit = container.DisplayUnits.Where(d => d.Row == old_row && d.Column == col).FirstOrDefault();
			var dropToDisplayUnit = container.DisplayUnits.Where(d => d.Row == new_row && d.Column == col).FirstOrDefault();

			var oldIndex = container.DisplayUnits.IndexOf(oldDisplayUnit);
			var newIndex = container.DisplayUnits.IndexOf(dropToDisplayUnit);

			//if the object is in the exact placement, don't mess anything up
			if (oldIndex == newIndex) return;

			//pull out of collection
			container.DisplayUnits.RemoveAt(oldIndex);

			//insert into new index
			if (newIndex > oldIndex)
				newIndex = newIndex - 1;

			container.DisplayUnits.Insert(newIndex, oldDisplayUnit);

			// Rows follow the new list order.
			this.RemumberRows(container, col);
		}

		private TabsContainer GetTabsContainer(string key)
		{
			foreach (var container in DisplayContainers)
			{
				// The key must belong to a TabsContainer; the cast throws for any other container
				// type.
				if (container.Key == key)
					return (TabsContainer)container;
			}

			return null;
		}

		public void ReorderTabs(List<Controllers.tabsOrder> newOrder, string key)
		{
			var container = GetTabsContainer(key);

			if (container != null)
			{
				foreach (var n in newOrder)
				{
					// Tabs are matched by Id, and the order is taken as given with no renumbering;
					// tabs left out of newOrder keep their old DisplayOrder.
					var tabs = container.Tabs.Where(t => t.Id == n.id).ToList();

					tabs.ForEach(tabc =>
					{
						tabc.DisplayOrder = n.order;
					});
				}
			}
		}

		/// <summary>
		/// Removes the display unit with a display control that has a matching property name.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		public void RemoveDisplayUnit(string propertyName)
		{
			PropertiesContainer propertiesContainer = null;

			// Every container is searched, and each one removes at most one matching unit.
			foreach (var dContainer in this.DisplayContainers)
			{
				//cast the PropertiesContainer
				if (dContainer.Type == DisplayContainerTypeEnum.Properties)
				{
					propertiesContainer = (PropertiesContainer)dContainer;
					var displayUnit = propertiesContainer.GetPropertyUnit(propertyName);
					if (displayUnit != null)
						propertiesContainer.DisplayUnits.Remove(displayUnit);
				}
				else //cast the TabContainer
					if (dContainer.Type == DisplayContainerTypeEnum.Tabs)
				{
					//figure out what tab the properties container is on by going through each and checking the key
					foreach (PropTabContainer tab in ((TabsContainer)dContainer).Tabs.OrderBy(o => o.DisplayOrder))
					{
						foreach (var container1 in tab.PropertiesContainers.OrderBy(x => x.DisplayOrder))
						{
							propertiesContainer = container1;
							var displayUnit = propertiesContainer.GetPropertyUnit(propertyName);
							if (displayUnit != null)
								propertiesContainer.DisplayUnits.Remove(displayUnit);
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the display units of the supplied Type.
		/// </summary>
		/// <param name="displayType">Type of the display.</param>
		public void RemoveDisplayUnit(Type displayType)
		{
			PropertiesContainer propertiesContainer = null;

			foreach (var dContainer in this.DisplayContainers)
			{
				//cast the PropertiesContainer
				if (dContainer.Type == DisplayContainerTypeEnum.Properties)
				{
					propertiesContainer = (PropertiesContainer)dContainer;

					var dunits = new List<DisplayUnit>();
					// The copy lets units be removed from the container while iterating.
					dunits.AddRange(propertiesContainer.DisplayUnits);

					foreach (var item in dunits)
					{
						// Matching is on the exact type; subclasses of displayType stay.
						if (item.GetType() == displayType)
							propertiesContainer.DisplayUnits.Remove(item);
					}
				}
				else //cast the TabContainer
					if (dContainer.Type == DisplayContainerTypeEnum.Tabs)
				{
					//figure out what tab the properties container is on by going through each and checking the key
					foreach (PropTabContainer tab in ((TabsContainer)dContainer).Tabs.OrderBy(o => o.DisplayOrder))
					{
						foreach (var container1 in tab.PropertiesContainers.OrderBy(x => x.DisplayOrder))
						{
							propertiesContainer = container1;

							var dunits = new List<DisplayUnit>();
							dunits.AddRange(propertiesContainer.DisplayUnits);

							foreach (var item in dunits)
							{
								if (item.GetType() == displayType)
									propertiesContainer.DisplayUnits.Remove(item);
							}
						}
					}
				}
			}
		}

		/// <summary>
		///  Disables all DisplayProperty controls with the matching propertyname
		/// </summary>
		public void ToggleDisableDisplayUnit(string propertyName, bool disable)
		{
			foreach (var dContainer in this.DisplayContainers)
			{
				//cast the PropertiesContainer
				if (dContainer.Type == DisplayContainerTypeEnum.Properties)
				{
					var propertiesContainer = (PropertiesContainer)dContainer;

					// Top-level containers disable whatever unit matches; inside tabs only a
					// DisplayProperty is disabled.
					var unit = propertiesContainer.GetPropertyUnit(propertyName);
					if (unit != null)
					{
						if (unit != null)
							unit.Disabled = disable;
					}
				}
				else //cast the TabContainer
					if (dContainer.Type == DisplayContainerTypeEnum.Tabs)
				{
					//figure out what tab the properties container is on by going through each and checking the key
					foreach (PropTabContainer tab in ((TabsContainer)dContainer).Tabs.OrderBy(o => o.DisplayOrder))
					{
						foreach (var container1 in tab.PropertiesContainers.OrderBy(x => x.DisplayOrder))
						{
							var displayUnit = container1.GetPropertyUnit(propertyName);
							if (displayUnit != null)
							{
								if (displayUnit is DisplayProperty)
									displayUnit.Disabled = disable;
							}
						}
					}
				}
			}
		}

		public void HideTab(string tabId)
		{
			var tab = GetTab(tabId);

			// An unknown id changes nothing.
			if (tab != null)
				tab.IsVisible = false;
		}

		/// <summary>
		/// Returns the first tab with this Id across all TabsContainers, searched by DisplayOrder;
		/// null when none matches.
		/// </summary>
		private ITabContainer GetTab(string id)
		{
			foreach (var dContainer in DisplayContainers.OfType<TabsContainer>())
			{
				foreach (var tab in dContainer.Tabs.OrderBy(o => o.DisplayOrder))
				{
					if (tab.Id == id)
						return tab;
				}
			}
			return null;
		}

		#endregion
	}
}
