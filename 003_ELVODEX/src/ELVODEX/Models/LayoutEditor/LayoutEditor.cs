using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ELVODEX
{
	public partial class LayoutEditor
	{
		public LayoutEditor()
		{

		}

		public LayoutEditor(List<DisplayContainer> displayContainers)
		{
			DisplayContainers = displayContainers;
		}
		/// <summary>
		/// The DisplayUnits in the Page.  Includes all of the defined props as well as other control properties.
		/// </summary>
		public List<DisplayUnit> DisplayUnits { get; set; }
		/// <summary>
		/// Record type being layed out, like SalesInvoice, etc.
		/// </summary>
		public RecordTypeEnum RecordType { get; set; }
		/// <summary>
		/// The type of layout the page is laying out. Generally Entry or Detail
		/// </summary>
		public LayoutTypeEnum LayoutType { get; set; }
		/// <summary>
		/// The prop units. The metadata for the props being laid out.
		/// </summary>
		public List<PropertyUnit> PropertyUnits { get; set; }

		/// <summary>
		///  Gets a single property unit
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns></returns>
		public PropertyUnit GetPropertyUnit(string propertyName)
		{
			// Returns null when no property unit has this key; if keys repeat, the first in list
			// order wins.
			return PropertyUnits.Where(p => p.Key == propertyName).FirstOrDefault();
		}

		/// <summary>
		///  The collection of Display Containers  
		/// </summary>
		public List<DisplayContainer> DisplayContainers { get; set; }

		/// <summary>
		/// Adds the mandatory Display Units that are set from the server
		/// in the Page.
		/// </summary>
		public void PopulateDisplayUnits()
		{
			// One blank instance per record type, keyed by the enum name, so property labels can
			// be read from a model object through DataServiceHelper.GetPropertyLabel.
			var dataModel = new Dictionary<string, object>();
			// This record type draws properties from several related types, so all of them are
			// preloaded; Add throws on a repeated key, and the eight names here are distinct.
			if (RecordType == RecordTypeEnum.LogisticInfoDistributionOrders)
			{
				dataModel.Add(RecordTypeEnum.LogisticInfoDistributionOrders.ToString(), Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(RecordTypeEnum.LogisticInfoDistributionOrders)));
				dataModel.Add(RecordTypeEnum.LogisticInfoDistributionOrderLines.ToString(), Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(RecordTypeEnum.LogisticInfoDistributionOrderLines)));
				dataModel.Add(RecordTypeEnum.LogisticLocation.ToString(), Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(RecordTypeEnum.LogisticLocation)));
				dataModel.Add(RecordTypeEnum.LogisticCarrier.ToString(), Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(RecordTypeEnum.LogisticCarrier)));
				dataModel.Add(RecordTypeEnum.Customer.ToString(), Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(RecordTypeEnum.Customer)));
				dataModel.Add(RecordTypeEnum.CustomerAddress.ToString(), Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(RecordTypeEnum.CustomerAddress)));
				dataModel.Add(RecordTypeEnum.Vendor.ToString(), Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(RecordTypeEnum.Vendor)));
				dataModel.Add(RecordTypeEnum.VendorAddress.ToString(), Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(RecordTypeEnum.VendorAddress)));
			}
			else
			{
				// Other record types preload only the root; further types are added on demand in
				// the loop below.
				var rootEntity = Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(RecordType));
				dataModel.Add(RecordType.ToString(), rootEntity);
				// A Contact gets an Address instance before any labels are read from it.
				if (rootEntity is Contact)
					((Contact)rootEntity).Address = new FenneNix.CustomerAddress();
			}

			// The palette is rebuilt on every call, so IsUsed flags start false here and are set
			// again only by DetermineDisplayUnitsUsed.
			DisplayUnits = new List<DisplayUnit>();

			//based on the pref turn off showing the uom property
			if (RecordType == RecordTypeEnum.LogisticInfoDistributionOrders && LayoutType == LayoutTypeEnum.Editor)
			{
				// Removing from PropertyUnits in place hides the key from every later lookup as
				// well. The preference keeps exactly one of UomRef and UomSetRef.
				if ((bool)SessionHelper.GetPrefValue("EnableUOMSets", typeof(bool), false))
					PropertyUnits.RemoveAll(k => k.Key == "UomRef");
				else
					PropertyUnits.RemoveAll(k => k.Key == "UomSetRef");
			}

			if (RecordType == RecordTypeEnum.PaymentDisbursements || RecordType == RecordTypeEnum.AutomatedReceipts)
				PropertyUnits.RemoveAll(k => k.Key == "UpdateCustomerRecord");

			// Editor layouts offer only writable props; Details layouts offer every prop except
			// parent containers.
			foreach (var prop in PropertyUnits.Where(p => (LayoutType == LayoutTypeEnum.Editor && !p.IsReadOnly) || (LayoutType == LayoutTypeEnum.Details && !p.IsParentContainer)))
			{
				if (DetermineJurisdicationBasedInclusion(prop.Key))
				{
					var type = prop.DataModelType;

					// A DataModelType of 0 means the prop belongs to the root record type.
					if (type == 0)
						type = RecordType;

					//an item's layout holds the properties of each kind of item too (LayoutHelper.LoadCustomLayoutProperties: JobItem, AssemblyItem, ...)
					if (!dataModel.ContainsKey(type.ToString()))
						dataModel.Add(type.ToString(), Activator.CreateInstance(FenneNix.DataServiceHelper.GetType(type)));

					var obj = dataModel[type.ToString()];
					var dp = new DisplayProperty { PropertyName = prop.Key, Required = prop.IsRequired };

					// Caption priority: CustomCaption, then DisplayName for custom fields,
					// otherwise the label read from the model instance.
					dp.Caption = string.IsNullOrEmpty(prop.CustomCaption) ? prop.IsCustomField ? prop.DisplayName : DataServiceHelper.GetPropertyLabel(obj, prop.Key) : prop.CustomCaption;

					// Falls back to DisplayName when the label lookup yields nothing.
					if (string.IsNullOrEmpty(dp.Caption))
						dp.Caption = prop.DisplayName;

					DisplayUnits.Add(dp);
				}
			}

			// One composite unit per ParentProperty for address- and person-like sub-objects.
			// Editor layouts also skip props excluded from save.
			var groupedComps = PropertyUnits.Where(
				p => ((LayoutType == LayoutTypeEnum.Editor && !p.IsExcludeFromSave && !p.IsReadOnly) || (LayoutType == LayoutTypeEnum.Details && !p.IsParentContainer)) &&
						(p.ParentDataType == "Address" || p.ParentDataType == "Person" || p.ParentDataType == "CustomerAddress"
						|| p.ParentDataType == "VendorAddress" || p.ParentDataType == "PhysicalAddress")).GroupBy(p => p.ParentProperty);

			foreach (var comp in groupedComps)
			{
				// The first child is searched in all of PropertyUnits, not only in the filtered
				// group, so its CustomCaption is the one used. A group is never empty, so a match
				// always exists.
				var compChild = PropertyUnits.Where(v => v.ParentProperty == comp.Key).FirstOrDefault();

				var dc = new DisplayComposite() { PropertyName = comp.Key };
				dc.Caption = string.IsNullOrEmpty(compChild.CustomCaption) ? ReflectionHelper.GetResourceString(comp.Key, typeof(FenneNix.Resources.PropertyNames)) : compChild.CustomCaption;
				// Person parents display as Person; every other address-like type displays as
				// PhysicalAddress.
				dc.DisplayAs = comp.FirstOrDefault().ParentDataType == "Person" ? "Person" : "PhysicalAddress";
				dc.LabelTag = comp.FirstOrDefault().ParentDataType == "Person" ? TagEnum.Name : TagEnum.Address;
				DisplayUnits.Add(dc);
			}
		}

		public CompositePropertyLayoutEditorUnit BuildCompositePropertyLayoutEditorUnit(string parentPropName, bool isDrag = false)
		{
			var result = new CompositePropertyLayoutEditorUnit() { LayoutType = LayoutType, IsDrag = isDrag };

			//use on the Composite Grid
			var compDisp = DisplayUnits.OfType<DisplayComposite>().Where(c => c.PropertyName == parentPropName).FirstOrDefault();
			// Null when no composite exists with this name.
			result.Display = compDisp;

			//get the child props
			result.ChildProps.AddRange(PropertyUnits.Where(p => p.ParentProperty == parentPropName && (!p.IsExcludeFromSave && !p.IsReadOnly)).OrderBy(o => o.DisplayOrder));

			//get the displays that match
			var childDisps = from p in result.ChildProps
											 join d in DisplayUnits.OfType<DisplayProperty>() on p.Key equals d.PropertyName
											 select d;

			// Join keeps the order of ChildProps, so ChildDisplays follow DisplayOrder; a child
			// without a palette DisplayProperty is left out.
			result.ChildDisplays.AddRange(childDisps);

			return result;
		}

		public SinglePropertyLayoutEditorUnit BuildSinglePropertyLayoutEditorUnit(string propertyName, LayoutTypeEnum lType, bool isDrag = false)
		{
			var prop = GetPropertyUnit(propertyName);
			var dispProp = DisplayUnits.OfType<DisplayProperty>().Where(p => p.PropertyName == propertyName).FirstOrDefault();
			// The unit takes the editor's LayoutType; lType only decides the TextArea swap below.
			var result = new SinglePropertyLayoutEditorUnit() { Display = dispProp, LayoutType = LayoutType, Prop = prop, IsDrag = isDrag };

			// propertyName must match a PropertyUnit, because prop is dereferenced here.
			if (prop.UIHint == "TextArea" && lType == LayoutTypeEnum.Details)
			{
				// In Details layouts a TextArea is shown as a widget that takes the common
				// properties of the palette DisplayProperty.
				var disp = new DisplayWidget();
				ReflectionHelper.CopyCommonProperties(dispProp, disp);

				result.Display = disp;
			}

			return result;
		}
		/// <summary>
		///  Removes a DisplayUnit at a Row and Column
		/// </summary>
		public void RemoveDisplayUnit(string containerKey, int row, int col, PropertiesContainer passedContainer = null)
		{
			PropertiesContainer container = null;

			// Without a passed container, it is looked up by key; a null result leaves the method
			// doing nothing.
			if (passedContainer == null)
			{
				//as we are editing a property container
				//we have to get the associated container from json where it is assigned the displayunit.
				//can not just use the reference since the ef context is tracking this already and will throw an error
				container = GetContainer(containerKey);
			}
			else
				container = passedContainer;

			if (container != null)
			{
				//remove the display unit
				var du = container.DisplayUnits.Where(f => f.Row == row && f.Column == col).FirstOrDefault();

				// UpdateCustomerRecord units cannot be removed; the throw happens before anything
				// changes, so the container stays as it was.
				if (du is DisplayProperty && ((DisplayProperty)du).PropertyName.Right(20) == "UpdateCustomerRecord")
					throw new Exception(Resources.UIMsgs.NotAvailableForDelete);

				// du is captured first because its type and name drive the IsUsed reset after the
				// cell is emptied. Every unit at this row and column is removed.
				container.DisplayUnits.RemoveAll(f => f.Row == row && f.Column == col);

				//make available in the property units
				if (du is DisplayProperty)
				{
					var propName = ((DisplayProperty)du).PropertyName;

					// dp is the palette entry, not the copy that was placed in the container.
					var dp = DisplayUnits.OfType<DisplayProperty>().Where(d => d.PropertyName == propName).FirstOrDefault();
					var hint = PropertyUnits.Where(pu => pu.Key == dp.PropertyName).Select(uh => uh.UIHint).FirstOrDefault();

					// In Details layouts only TextArea props are flagged as used, so only those
					// need clearing.
					if (LayoutType == LayoutTypeEnum.Editor || hint == "TextArea")
					{
						dp.IsUsed = false;

						// Recomputes the owning composite's flag from its remaining children.
						ToggleIsUsedOnDisplayPropForComposite(dp, false);
					}
				}
				else if (du is DisplayComposite)
				{
					var propName = ((DisplayComposite)du).PropertyName;

					var dc = DisplayUnits.OfType<DisplayComposite>().Where(d => d.PropertyName == propName).FirstOrDefault();

					if (LayoutType == LayoutTypeEnum.Editor)
					{
						dc.IsUsed = false;
						// Removing a composite in the editor frees all of its children for reuse.
						ToggleIsUsedOnCompositeForProps(dc);
					}
				}
				else if (du is DisplayWidget)
				{
					// A widget maps back to the palette DisplayProperty with the same name.
					var propName = ((DisplayWidget)du).PropertyName;

					var dp = DisplayUnits.OfType<DisplayProperty>().Where(d => d.PropertyName == propName).FirstOrDefault();
					var hint = PropertyUnits.Where(pu => pu.Key == dp.PropertyName).Select(uh => uh.UIHint).FirstOrDefault();

					if (LayoutType == LayoutTypeEnum.Editor || hint == "TextArea")
						dp.IsUsed = false;
				}

				// Closes the gap left in this column: rows 1,2,3 with 2 removed become 1,2.
				RemumberRows(container, col);
			}
		}
		/// <summary>
		/// Removes a PropertiesContainer from the LayoutEditor
		/// </summary>
		/// <param name="containerKey">The container key</param>
		public void RemovePropertiesContainer(string containerKey)
		{
			//a list used as a lookup to keep track of what is being deleted
			List<DisplayUnit> delUnits = new List<DisplayUnit>();

			PropertiesContainer container = null;

			//get the container
			container = (PropertiesContainer)DisplayContainers.Where(j => j.Key == containerKey).FirstOrDefault();

			// The units are first copied into delUnits because RemoveDisplayUnit changes
			// container.DisplayUnits, and enumerating a List while it changes throws.
			if (container != null)
			{
				//select units for deletion
				delUnits.AddRange(container.DisplayUnits);

				//get rid of the display units in the container to be removed
				foreach (var d in delUnits)
				{
					this.RemoveDisplayUnit(container.Key, d.Row, d.Column, container);
				}

				//remove the container
				DisplayContainers.RemoveAll(k => k.Key == containerKey);

				//reorder the containers
				RenumberContainers(DisplayContainers.OfType<PropertiesContainer>().ToList());
			}
			else
			{
				//get the tabs container
				foreach (var t in DisplayContainers.OfType<TabsContainer>())
				{
					//get the matching tab
					foreach (PropTabContainer tab in t.Tabs.OrderBy(o => o.DisplayOrder))
					{
						//get the container
						container = tab.PropertiesContainers.Where(j => j.Key == containerKey).FirstOrDefault();

						if (container != null)
						{
							//select units for deletion
							delUnits.AddRange(container.DisplayUnits);

							//get rid of the display units in the container to be removed
							foreach (var d in delUnits)
							{
								this.RemoveDisplayUnit(container.Key, d.Row, d.Column, container);
							}

							//remove the container
							tab.PropertiesContainers.RemoveAll(k => k.Key == containerKey);

							//reorder the containers
							this.RenumberContainers(tab.PropertiesContainers);

							// Stops at the first tab that holds the key.
							break;
						}
					}
				}
			}


		}

		/// <summary>
		///  Resizes the container
		/// </summary>
		public int ChangeContainerColumns(string containerKey, int columns)
		{
			// The key must resolve, because container is dereferenced below.
			var container = GetContainer(containerKey);

			var totalCols = container.GetTotalCols();

			// Units in columns past the new count are removed through RemoveDisplayUnit so their
			// palette flags reset too, e.g. 3 columns cut to 2 empties column 3. Columns itself is
			// not set here; the requested count is returned.
			for (int i = 1; i <= totalCols; i++)
			{
				if (i > columns)
				{
					// ToList snapshots the column because each removal changes the list.
					foreach (var du in container.DisplayUnits.Where(d => d.Column == i).ToList())
					{
						this.RemoveDisplayUnit(container.Key, du.Row, du.Column, container);
					}
				}
			}

			return columns;
		}
		/// <summary>
		/// Adds a display unit to a target container
		/// </summary>
		/// <param name="containerKey">The container key.</param>
		/// <param name="col">The col.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns></returns>
		public DisplayUnit AddDisplayUnit(string containerKey, int col, string propertyName, DisplayUnitTypeEnum type)
		{
			//see if the display unit is already assigned a container
			var container = GetContainer(containerKey);

			// A Details container that holds a grid takes no other unit; null tells the caller
			// nothing was added.
			if (LayoutType == LayoutTypeEnum.Details)
				if (container.DisplayUnits.FirstOrDefault() is DisplayGrid)
					//we can ONLY add a display unit not a grid to the detail containers, so just leave it if it is
					return null;

			//add it to the collection
			if (type == DisplayUnitTypeEnum.Data)
			{
				//get the prop unit
				var du = DisplayUnits.OfType<DisplayProperty>().Where(p => p.PropertyName == propertyName).FirstOrDefault();
				var hint = PropertyUnits.Where(pu => pu.Key == du.PropertyName).Select(uh => uh.UIHint).FirstOrDefault();

				var disp = new DisplayProperty();

				// The container receives a copy; only the palette entry carries IsUsed.
				if (LayoutType == LayoutTypeEnum.Editor)
				{
					du.IsUsed = true;
					ReflectionHelper.CopyCommonProperties(du, disp);
					disp.Column = col;
					// Count + 1 only places the unit after all others; RemumberRows then numbers
					// this column alone in list order. E.g. 5 units with 2 in column 2 gives Row
					// 6, then 3.
					disp.Row = container.DisplayUnits.Count + 1;
					container.DisplayUnits.Add(disp);

				}
				else
				{
					// A Details TextArea is placed as a widget. The Row and Column of 1 set first
					// are replaced right after.
					if (LayoutType == LayoutTypeEnum.Details && hint == "TextArea")
					{
						var widget = new DisplayWidget();
						widget.Column = 1;
						widget.Row = 1;
						widget.PropertyName = du.PropertyName;

						du.IsUsed = true;
						widget.Column = col;
						widget.Row = container.DisplayUnits.Count + 1;
						container.DisplayUnits.Add(widget);

						RemumberRows(container, col);

						return widget;
					}
					else if (LayoutType == LayoutTypeEnum.Details)
					{
						// For other Details props the palette entry's IsUsed is left as it was.
						ReflectionHelper.CopyCommonProperties(du, disp);
						disp.Column = col;
						disp.Row = container.DisplayUnits.Count + 1;
						container.DisplayUnits.Add(disp);
					}
				}

				//make available in the property units
				if (LayoutType == LayoutTypeEnum.Editor)
					ToggleIsUsedOnDisplayPropForComposite(disp, true);

				RemumberRows(container, col);

				return disp;
			}
			else if (type == DisplayUnitTypeEnum.Label)
			{
				// A label is always created fresh and never taken from the palette.
				var du = new DisplayLabel
				{
					Caption = "New Label",
					Size = 20,
					Type = DisplayUnitTypeEnum.Label,
					LabelTag = TagEnum.Address,
					Column = col,
					Row = container.DisplayUnits.Count + 1,
				};

				container.DisplayUnits.Add(du);

				//renumber the rows in the container
				RemumberRows(container, col);

				return du;
			}
			else //the narrative one
			{
				// A composite with this name must exist in the palette, because du is
				// dereferenced.
				var du = DisplayUnits.OfType<DisplayComposite>().Where(p => p.PropertyName == propertyName).FirstOrDefault();

				if (LayoutType == LayoutTypeEnum.Editor)
					du.IsUsed = true;

				var narrDisp = new DisplayComposite();

				//make a copy
				ReflectionHelper.CopyCommonProperties(du, narrDisp);
				narrDisp.Column = col;
				narrDisp.Row = container.DisplayUnits.Count + 1;
				container.DisplayUnits.Add(narrDisp);
				//make available in the property units
				if (LayoutType == LayoutTypeEnum.Editor)
					ToggleIsUsedOnCompositeForProps(du);

				RemumberRows(container, col);

				return narrDisp;
			}
		}

		/// <summary>
		///  Called via the UI, this method creates a new, empty properties container.
		/// </summary>
		/// <param name="tabKey">The tab key, in which to insert this properties container</param>
		/// <param name="cols">The cols.</param>
		/// <returns></returns>
		public PropertiesContainer AddDisplayContainer(string tabKey, int cols)
		{
			// A new Guid key keeps it from matching any existing container key.
			var result = new PropertiesContainer
			{
				Columns = cols,
				Key = Guid.NewGuid().ToString(), //derive a new key
				DisplayUnits = new List<DisplayUnit>()
			};

			if (!string.IsNullOrEmpty(tabKey))
			{
				//get the tab control
				var pTab = (PropTabContainer)DisplayContainers.OfType<TabsContainer>().First().Tabs.Where(t => t.Key == tabKey).FirstOrDefault();

				pTab.PropertiesContainers.Add(result);

				//reorder the containers after adding a new one
				RenumberContainers(pTab.PropertiesContainers);
			}
			else
			{
				DisplayContainers.Add(result);
				// ToList gives a new list of the same container objects, so the renumbering
				// reaches them.
				RenumberContainers(DisplayContainers.OfType<PropertiesContainer>().ToList());
			}

			return result;
		}


		public PropTabContainer AddTab(bool isvisible, string caption, string key)
		{

			var tabs = DisplayContainers.OfType<TabsContainer>().Where(t => t.Key == key).ToList();

			// key must name a TabsContainer, because container is dereferenced below.
			var container = tabs.FirstOrDefault();

			var result = new PropTabContainer()
			{
				Caption = caption,
				DisplayOrder = container.Tabs.Count - 1,
				IsVisible = isvisible,
				Key = Guid.NewGuid().ToString(), //derive a new key
				PropertiesContainers = new List<PropertiesContainer>(),
				Type = DisplayContainerTypeEnum.Tab,
				Id = string.Format("SavedLayout{0}", caption)
			};

			// Whitespace is stripped from the Id: "My Tab" gives "SavedLayoutMyTab". Captions that
			// differ only in whitespace give the same Id.
			result.Id = new string(result.Id.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());


			container.Tabs.Add(result);
			RenumberTabs(container.Tabs);

			return result;
		}
		/// <summary>
		/// Renumbers the tabs after deleting the tab.
		/// </summary>
		/// <param name="tabs">The tabs.</param>
		public void RenumberTabs(List<ITabContainer> tabs)
		{
			// Numbers start at 1 and follow list order.
			int i = 1;

			tabs.ForEach(c => c.DisplayOrder = i++);
		}

		/// <summary>
		/// Deletes a Tab button in the layout editor, and the associated properties containers.
		/// </summary>
		/// <param name="key">The key.</param>
		public void DeleteTab(string key)
		{
			foreach (var dContainer in this.DisplayContainers)
			{
				if (dContainer is TabsContainer)
				{
					//cast the TabContainer
					var tabcontainer = (TabsContainer)dContainer;

					//find the  Tab that is to be deleted
					var deletedTab = tabcontainer.Tabs.Find(t => t.Key.Equals(key));

					if (deletedTab != null)
					{
						// Before the tab is dropped, palette entries placed in any of its
						// containers are freed by matching name.
						foreach (var prop in ((PropTabContainer)deletedTab).PropertiesContainers)
						{
							foreach (var displayUnit in DisplayUnits)
							{
								if (displayUnit is DisplayProperty)
								{
									var dprop = (DisplayProperty)displayUnit;
									if (prop.DisplayUnits.OfType<DisplayProperty>().ToList().Exists(dunits => dprop.PropertyName == dunits.PropertyName))
									{
										displayUnit.IsUsed = false;
									}
								}
								else
									if (displayUnit is DisplayComposite)
								{
									var dprop = (DisplayComposite)displayUnit;
									if (prop.DisplayUnits.OfType<DisplayComposite>().ToList().Exists(dunits => dprop.PropertyName == dunits.PropertyName))
									{
										displayUnit.IsUsed = false;
									}
								}
							}
						}

						tabcontainer.Tabs.Remove(deletedTab);
					}
				}
			}
		}

		private DisplayProperty ConvertToDp(DisplayUnit du)
		{
			return (DisplayProperty)du;
		}

		/// <summary>
		/// Used for the default tab caption, When we pass in the containers, we want to use the proper text.
		/// </summary>
		/// <param name="tab">The tab.</param>
		/// <returns></returns>
		public string GetDefaultTabCaption(ITabContainer tab)
		{
			// With a resource type name, Caption is used as the resource key and is also the
			// fallback text.
			if (string.IsNullOrEmpty(tab.CaptionResourceName))
				return tab.Caption;
			else
				return UIHelper.GetResourceString(tab.Caption, Type.GetType(tab.CaptionResourceName), tab.Caption);
		}

		/// <summary>
		/// Determines whether [is display label] [the specified du].
		/// </summary>
		/// <param name="du">The du.</param>
		/// <returns></returns>
		public bool IsDisplayLabel(object du)
		{
			return du is DisplayLabel;
		}

		/// <summary>
		/// Deletes the container.
		/// </summary>
		/// <param name="key"></param>
		public void DeleteContainer(string key)
		{
			foreach (var dContainer in this.DisplayContainers)
			{
				//cast the PropertiesContainer
				if (dContainer is PropertiesContainer)
				{
					var pContainer = (PropertiesContainer)dContainer;
					//Find a DisplayContainer with the given key

					if (pContainer.Key == key)
					{
						// Removing from the list being enumerated works only because the method
						// returns before the enumerator moves on.
						this.DisplayContainers.Remove(pContainer);
						foreach (var displayUnit in DisplayUnits)
						{
							if (displayUnit is DisplayProperty)
							{
								var dp = (DisplayProperty)displayUnit;
								if (pContainer.DisplayUnits.OfType<DisplayProperty>().Any(dunits => dp.PropertyName == dunits.PropertyName))
								{
									displayUnit.IsUsed = false;
								}
							}
							else
								if (displayUnit is DisplayComposite)
							{
								var dp = (DisplayComposite)displayUnit;
								if (pContainer.DisplayUnits.OfType<DisplayComposite>().Any(dunits => dp.PropertyName == dunits.PropertyName))
								{
									displayUnit.IsUsed = false;
								}
							}
						}

						return;
					}
				}
				else //cast the TabContainer
					if (dContainer is TabsContainer)
				{
					var tabcontainer = (TabsContainer)dContainer;

					//Find the Tab that has the DisplayContainer with the given Key in its PropertiesContainers
					foreach (PropTabContainer tab in tabcontainer.Tabs)
					{
						var pContainer = tab.PropertiesContainers.Find(t => t.Key.Equals(key));

						if (pContainer != null)
						{
							tab.PropertiesContainers.Remove(pContainer);
							// Tab containers are renumbered after a removal; top-level containers
							// are not.
							this.RenumberContainers(tab.PropertiesContainers);
							foreach (var displayUnit in DisplayUnits)
							{
								if (displayUnit is DisplayProperty)
								{
									var dp = (DisplayProperty)displayUnit;
									if (pContainer.DisplayUnits.OfType<DisplayProperty>().Any(dunits => dp.PropertyName == dunits.PropertyName))
									{
										displayUnit.IsUsed = false;
									}
								}
								else
									if (displayUnit is DisplayComposite)
								{
									var dp = (DisplayComposite)displayUnit;
									if (pContainer.DisplayUnits.OfType<DisplayComposite>().Any(dunits => dp.PropertyName == dunits.PropertyName))
									{
										displayUnit.IsUsed = false;
									}
								}
							}

							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Edits the container.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="column">The column.</param>
		public void EditContainer(string key, int column)
		{
			PropertiesContainer container = GetContainer(key);

			// Growing only raises Columns; existing units stay where they are.
			if (column > container.Columns)
			{
				container.Columns = column;
			}
			else
			{
				// Units beyond the new width are flagged unused and then dropped from the
				// container.
				container.DisplayUnits.Where(du => du.Column > column).ToList().ForEach(d => d.IsUsed = false);
				container.Columns = column;

				List<DisplayUnit> displayunistListUsed = new List<DisplayUnit>();
				List<DisplayUnit> displayunistListNotUsed = new List<DisplayUnit>();

				container.DisplayUnits.Where(du => du.Column <= column).ToList().ForEach(d => displayunistListUsed.Add(d));
				container.DisplayUnits.Where(du => du.Column > column).ToList().ForEach(d => displayunistListNotUsed.Add(d));

				container.DisplayUnits = displayunistListUsed;

				foreach (var item in displayunistListNotUsed)
				{
					// Palette entries are matched by Caption here, not by PropertyName.
					DisplayUnits.Where(du => du.Caption == item.Caption).ToList().ForEach(d => d.IsUsed = false);

					// A dropped composite in the editor also frees its children.
					if (item is DisplayComposite && LayoutType == LayoutTypeEnum.Editor)
					{
						var dc = (DisplayComposite)item;
						this.ToggleIsUsedOnCompositeForProps(dc);
					}
				}
			}
		}

		/// <summary>
		/// Edits the tab.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="isvisible">if set to <c>true</c> [isvisible].</param>
		public PropTabContainer EditTab(string key, string caption, bool isvisible)
		{
			foreach (var dContainer in DisplayContainers)
			{
				//cast the TabContainer
				if (dContainer is TabsContainer)
				{
					//Find the Tab that has the DisplayContainer with the given Key in its PropertiesContainers
					foreach (var tab in ((TabsContainer)dContainer).Tabs)
					{
						if (tab.Key == key)
						{
							// CustomCaption is set and Caption is kept. Returns null when no tab
							// has the key.
							tab.CustomCaption = caption;
							tab.IsVisible = isvisible;

							return (PropTabContainer)tab;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		///  Validates the collection of display containers, ensuring the required props are filled, as well as
		///  the data is proper.
		/// </summary>
		public void Validate()
		{
			//skip for detail layouts
			if (LayoutType == LayoutTypeEnum.Details)
				return;

			var invalids = new List<string>();
			var missingProps = new List<object>();

			var enableFX = SessionHelper.GetPrefValue("EnableFX", typeof(bool), false);

			//we must find every required propunit, and make sure they are in the displayunit collection, if not, throw an error
			foreach (var forb in from a in (from p in PropertyUnits
												 join d in DisplayUnits.OfType<DisplayProperty>() on p.Key equals d.PropertyName
												 select new { p, d })
								where a.p.IsRequired || (UIHelper.IsDocType(RecordType, SessionHelper.GetSessionInfo()) && a.p.Key == "DocNo") ||
											( RecordType == RecordTypeEnum.DistributionOrders && (a.p.Key == "IsDropShip" || a.p.Key == "DropShipCustomerRef" || a.p.Key == "DropShipAddressRef" || a.p.Key == "DropShipCustomerPO"))
								select new { d = a.d, p = a.p })
			{
				// A required prop with a palette entry is missing when no container holds a unit
				// with its name.
				if (FindDisplayProperty(forb.d.PropertyName) == null)
				{
					// ExchangeRate is not needed while the EnableFX preference is off.
					if ((forb.d.PropertyName == "ExchangeRate") && (enableFX == false))
						continue;

					missingProps.Add(forb);
				}
			}

			if (missingProps.Count > 0)
			{
				// Record-type exceptions may empty the list, so the count is checked again before
				// throwing.
				missingProps = MissingPropertiesExceptions(missingProps.ToList());

				foreach (dynamic m in missingProps)
				{
					invalids.Add(m.d.Caption);
				}

				if (missingProps.Count > 0)
				{
					// The message lists the missing captions, one per line.
					throw new Exception(string.Format(Resources.UIMsgs.RequiredPropertiesMissing, string.Join(Environment.NewLine, invalids)));
				}
			}
		}

		/// <summary>
		/// If there are missing properties that the user can not access or do not appear
		/// due to business logic reasons, we need to remove them from the list.
		/// </summary>
		/// <param name="missingProps">The missing props.</param>
		/// <returns></returns>
		private List<object> MissingPropertiesExceptions(List<object> missingProps)
		{
			if (RecordType == RecordTypeEnum.PaymentReceipts || RecordType == RecordTypeEnum.AutomatedReceipts)
			{
				// Entries are anonymous {d, p} objects built in Validate, so the name is read
				// through dynamic. Only the first match is removed.
				var proj = missingProps.Where(obj => ((dynamic)obj).d.PropertyName == "CustomerRef").FirstOrDefault();
				if (proj != null)
				{
					missingProps.Remove(proj);
				}
			}
			else if (RecordType == RecordTypeEnum.PaymentDisbursements)
			{
				var proj = missingProps.Where(obj => ((dynamic)obj).d.PropertyName == "VendorRef").FirstOrDefault();
				if (proj != null)
				{
					missingProps.Remove(proj);
				}
			}

			return missingProps;
		}

		/// <summary>
		/// Marks the display unit objects in the display containers, if there are corresponding proper unit with IsUsed == true.
		/// If the container.IsUsed == true, then the display unit has IsUsed = true, else it does not.
		/// </summary>
		public void DetermineDisplayUnitsUsed()
		{
			foreach (var container in this.DisplayContainers)
			{
				// Missing keys get a Guid so later lookups by key can find every container and
				// tab.
				if (string.IsNullOrEmpty(container.Key))
					container.Key = Guid.NewGuid().ToString();

				if (container.Type == DisplayContainerTypeEnum.Properties)
					DetermineDisplayUnitsUsedSub((PropertiesContainer)container);
				else
					if (container.Type == DisplayContainerTypeEnum.Tabs)
				{
					var tabContainer = (TabsContainer)container;

					foreach (PropTabContainer tabs in tabContainer.Tabs.OrderBy(o => o.DisplayOrder))
					{
						if (string.IsNullOrEmpty(tabs.Key))
							tabs.Key = Guid.NewGuid().ToString();

						//make sure we get the defaut tab captions set on each container prior to serializing
						tabs.Caption = GetDefaultTabCaption(tabs);

						foreach (PropertiesContainer container1 in tabs.PropertiesContainers.OrderBy(x => x.DisplayOrder))
						{
							if (string.IsNullOrEmpty(container1.Key))
								container1.Key = Guid.NewGuid().ToString();

							DetermineDisplayUnitsUsedSub(container1);
						}
					}
				}
			}
		}
		/// <summary>
		/// Determine_s the display units used sub.
		/// </summary>
		/// <param name="container">The container.</param>
		private void DetermineDisplayUnitsUsedSub(PropertiesContainer container)
		{
			foreach (var d in container.DisplayUnits.OfType<DisplayProperty>())
			{
				// The palette entry with the same name is the source of truth for caption and
				// flags.
				var dp = DisplayUnits.OfType<DisplayProperty>().Where(x => x.PropertyName == d.PropertyName).FirstOrDefault();

				if (dp != null)
				{
					if (LayoutType == LayoutTypeEnum.Editor)
						dp.IsUsed = true;

					// Placed copies always take the palette caption.
					d.Caption = dp.Caption;

					//need to make sure the Prop is marked as required
					//determine which proper should be required
					var prop = PropertyUnits.Where(p => p.Key == d.PropertyName).FirstOrDefault();

					// Required can only be turned on here, never cleared. A palette entry always
					// implies a matching PropertyUnit, since prop is dereferenced.
					if (dp.Required)
						prop.IsRequired = true;

					//if there is a child prop, mark the composite as IsUsed = true
					if (prop.DateType != DataTypeEnum.ncMemo && !string.IsNullOrEmpty(prop.ChildProperty))
					{
						var dc = DisplayUnits.OfType<DisplayComposite>().Where(x => x.PropertyName == prop.ParentProperty).FirstOrDefault();

						if (dc != null)
							if (LayoutType == LayoutTypeEnum.Editor)
								dc.IsUsed = true;
					}
				}
			}

			//now iterate widgets

			if (LayoutType == LayoutTypeEnum.Details || RecordType == RecordTypeEnum.SalesQuotes || RecordType == RecordTypeEnum.SalesOrders ||
				RecordType == RecordTypeEnum.PurchaseQuotes || RecordType == RecordTypeEnum.PurchaseOrders
				|| RecordType == RecordTypeEnum.SalesInvoices)
			{
				foreach (var d in container.DisplayUnits.OfType<DisplayWidget>().Where(s => s.WidgetType != WidgetTypeEnum.Editor))
				{
					var dp = DisplayUnits.OfType<DisplayProperty>().Where(x => x.PropertyName == d.PropertyName).FirstOrDefault();

					//get the display prop
					d.Caption = dp.Caption;

					var hint = PropertyUnits.Where(pu => pu.Key == dp.PropertyName).Select(uh => uh.UIHint).FirstOrDefault();

					// Only Details TextArea widgets flag their palette entry as used.
					if (LayoutType == LayoutTypeEnum.Details && hint == "TextArea")
						dp.IsUsed = true;
				}
			}

			//let's handle composites
			foreach (var d in container.DisplayUnits.OfType<DisplayComposite>())
			{
				//get the display prop
				var dc = DisplayUnits.OfType<DisplayComposite>().Where(x => x.PropertyName == d.PropertyName).FirstOrDefault();

				if (LayoutType == LayoutTypeEnum.Editor)
				{
					// Placing a composite in the editor marks it and all its children as used.
					dc.IsUsed = true;

					//mark the child props IsUsed == true
					this.MarkChildProperties(d.PropertyName, true);
				}

				d.Caption = dc.Caption;
			}
		}
		/// <summary>
		/// Marks the child properties.
		/// </summary>
		/// <param name="parentPropName">Name of the parent prop.</param>
		/// <param name="isUsed">if set to <c>true</c> [is used].</param>
		private void MarkChildProperties(string parentPropName, bool isUsed)
		{
			foreach (var prop in from p in PropertyUnits
													 join d in DisplayUnits.OfType<DisplayProperty>() on p.Key equals d.PropertyName
													 where p.ParentProperty == parentPropName
													 select d)
			{
				// The flag is set on the first palette entry with that name.
				var disp = DisplayUnits.OfType<DisplayProperty>().Where(p => p.PropertyName == prop.PropertyName).FirstOrDefault();
				disp.IsUsed = isUsed;
			}
		}

		/// <summary>
		/// Gets the container.
		/// </summary>
		/// <param name="containerKey">The container key.</param>
		/// <returns></returns>
		private PropertiesContainer GetContainer(string containerKey)
		{
			// Returns null when no properties container, top-level or inside a tab, has the key;
			// the first match wins.
			PropertiesContainer container = null;

			foreach (var dContainer in this.DisplayContainers)
			{
				//cast the PropertiesContainer
				if (dContainer.Type == DisplayContainerTypeEnum.Properties)
				{
					//Find a DisplayContainer with the given key
					if (containerKey == dContainer.Key)
						container = (PropertiesContainer)dContainer;
				}
				else //cast the TabContainer
					if (dContainer.Type == DisplayContainerTypeEnum.Tabs)
				{
					//Find the Tab that has the DisplayContainer with the given Key in its PropertiesContainers
					foreach (PropTabContainer tab in ((TabsContainer)dContainer).Tabs.OrderBy(o => o.DisplayOrder))
					{
						//figure out what tab the properties container is on by going through each and checking the key
						foreach (PropertiesContainer dContainer1 in tab.PropertiesContainers.OrderBy(x => x.DisplayOrder))
						{
							if (containerKey == dContainer1.Key)
							{
								container = dContainer1;
								break;
							}
						}

						if (container != null)
							break;
					}
				}

				if (container != null)
					break;
			}
			return container;
		}

		/// <summary>
		/// Only units in this column are renumbered, 1..n in list order.
		/// </summary>
		private void RemumberRows(PropertiesContainer container, int col)
		{
			int j = 1;
			foreach (var unit in container.DisplayUnits.Where(c => c.Column == col))
			{
				unit.Row = j++;
			}
		}

		private void RenumberContainers(List<PropertiesContainer> containers)
		{
			int j = 1;
			foreach (var dc in containers)
			{
				dc.DisplayOrder = j++;
			}
		}

		/// <summary>
		/// Toggles the properties on display unit to mark them used or not used.
		/// </summary>
		/// <param name="dp">The dp.</param>
		private void ToggleIsUsedOnDisplayPropForComposite(DisplayProperty dp, bool childAdded = false)
		{
			//determine if the item has one of the composite properties
			var prop = PropertyUnits.Where(p => p.Key == dp.PropertyName).FirstOrDefault();

			//it is a composite since it has a child prop and it is not a custom field
			if (!string.IsNullOrEmpty(prop.ChildProperty) && !prop.IsCustomField)
			{
				//get the other children
				var list = from p in PropertyUnits
									 join d in DisplayUnits.OfType<DisplayProperty>() on p.Key equals d.PropertyName
									 where p.ParentProperty == prop.ParentProperty
									 select d;

				var dc = DisplayUnits.OfType<DisplayComposite>().Where(c => c.PropertyName == prop.ParentProperty).FirstOrDefault();

				if (dc != null)
				{
					//get the ones that are marked used
					var count = list.Where(d => d.IsUsed == true).Count();

					// The composite is used exactly when at least one child is used. Custom fields
					// are never treated as composite children.
					dc.IsUsed = count > 0;

					// A removal passes childRemoved, an addition passes childAdded; exactly one of
					// them is true.
					ToggleIsUsedOnCompositeForProps(dc, list, !childAdded, childAdded);
				}
			}
		}

		/// <summary>
		/// Toggles the is used on composite for props.
		/// </summary>
		/// <param name="dc">The dc.</param>
		private void ToggleIsUsedOnCompositeForProps(DisplayComposite dc, IEnumerable<DisplayProperty> list = null, bool childRemoved = false, bool childAdded = false)
		{
			if (list == null)
			{
				list = from p in PropertyUnits
							 join d in DisplayUnits.OfType<DisplayProperty>() on p.Key equals d.PropertyName
							 where p.ParentProperty == dc.PropertyName
							 select d;
			}

			foreach (var child in list)
			{
				var dprop = DisplayUnits.OfType<DisplayProperty>().Where(x => x.PropertyName == child.PropertyName).FirstOrDefault();
				// childRemoved clears children only once the composite is unused; childAdded only
				// marks the composite; with neither, children copy the composite's flag.
				if (childRemoved)
				{
					if (dc.IsUsed == false)
						dprop.IsUsed = false;
				}
				else if (childAdded)
					dc.IsUsed = true;
				else
					dprop.IsUsed = dc.IsUsed;
			}
		}

		/// <summary>
		///  Finds the display property that matches the property name
		/// </summary>
		internal DisplayUnit FindDisplayProperty(string propertyName)
		{
			dynamic result = null;

			// Top-level containers are searched in list order, tab containers by DisplayOrder; a
			// DisplayProperty is tried before a DisplayComposite. Null when nothing is placed
			// under this name.
			foreach (var dContainer in this.DisplayContainers)
			{
				if (dContainer.Type == DisplayContainerTypeEnum.Properties)
				{
					var container = (PropertiesContainer)dContainer;

					result = container.DisplayUnits.OfType<DisplayProperty>().Where(p => p.PropertyName == propertyName).FirstOrDefault();

					if (result != null)
						break;

					result = container.DisplayUnits.OfType<DisplayComposite>().Where(p => p.PropertyName == propertyName).FirstOrDefault();

					if (result != null)
						break;
				}
				else //cast the TabContainer
					if (dContainer.Type == DisplayContainerTypeEnum.Tabs)
				{
					//Find the Tab that has the DisplayContainer with the given Key in its PropertiesContainers
					foreach (PropTabContainer tab in ((TabsContainer)dContainer).Tabs.OrderBy(o => o.DisplayOrder))
					{
						//figure out what tab the properties container is on by going through each and checking the key
						foreach (PropertiesContainer container in tab.PropertiesContainers.OrderBy(x => x.DisplayOrder))
						{
							result = container.DisplayUnits.OfType<DisplayProperty>().Where(p => p.PropertyName == propertyName).FirstOrDefault();

							if (result != null)
								break;

							result = container.DisplayUnits.OfType<DisplayComposite>().Where(p => p.PropertyName == propertyName).FirstOrDefault();

							if (result != null)
								break;
						}

						if (result != null)
							break;
					}

					if (result != null)
						break;
				}
			}
			return result;
		}
	}
}
