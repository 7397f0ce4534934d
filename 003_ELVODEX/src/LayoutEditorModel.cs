using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FenneNix;
using RazorEngine.Templating;
using Resources;

namespace ELVODEX
{
    /// <summary>
    /// Model for LayoutEditor.
    /// </summary>
    public partial class LayoutEditorModel: GenericEditorModel<SavedLayout>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutEditorModel"/> class.
        /// </summary>
        public LayoutEditorModel() : base(RecordTypeEnum.SavedLayout, false)
        {
            HideSideMenu = true;    //Hide the record Editor Menu since the User cannot save it.
        }

        /// <summary>
        /// Gets or sets the list of display units for the layout.
        /// </summary>
        /// <value>
        /// The display containers.
        /// </value>
        public List<DisplayContainer> DisplayContainers { get; set; }
        /// <summary>
        /// Gets or sets the model for the list grid.
        /// </summary>
        /// <value>
        /// The NCList model.
        /// </value>
        public NCListJson NCListModel { get; set; }

        /// <summary>
        /// Gets or sets the UIElements for the model.
        /// </summary>
        /// <value>
        /// The UI elements.
        /// </value>
        public LayoutEditorUIElements UIElements { get; set; }

        /// <summary>
        /// Gets or sets the editor.
        /// </summary>
        /// <value>
        /// The editor.
        /// </value>
        public LayoutEditor Editor { get; set; }

        /// <summary>
        /// Deletes the layout for all users.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="layout">The layout.</param>
        public void DeleteLayout(RecordTypeEnum type, LayoutTypeEnum layout)
        {
            SavedLayoutService s = new SavedLayoutService(AppSession);
            List<SavedLayout> layouts = s.List(AppSession.AOId, type, layout);

            //Delete the saved layout.
            if (layouts.Count > 0)
            {
                // Only the first matching saved layout is deleted. Any others for the same type
                // and layout remain.
                var savedLayout = layouts.FirstOrDefault();
                s.Delete(savedLayout.Id);
            }

            //Erase layout from cache as well
            CacheManager.RemoveCache(CacheManager.ConstructKey(AppSession.TenantId, type, layout));
        }

        /// <summary>
        /// Prepares for edit.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="layout">The layout.</param>
        public void PrepareForEdit(RecordTypeEnum type, LayoutTypeEnum layout)
        {
            Editor = new LayoutEditor()
            {
                RecordType = type,
                LayoutType = layout
            };

            Editor.PropertyUnits = SessionHelper.GetPropertyUnits(type, layout, null, true, false);
            Editor.PopulateDisplayUnits();

            // This creates an empty instance of the record's data type, because no real record
            // exists while editing a layout. Activator.CreateInstance throws if the type has no
            // public parameterless constructor.
            var data = Activator.CreateInstance(DataServiceHelper.GetType(type));
            PropertyUnits = Editor.PropertyUnits;

            // The return value is discarded. The next line reads the DisplayContainers property,
            // which the saved-layout branch of GetDisplayContainer assigns.
            GetDisplayContainer(type, layout, Editor.PropertyUnits, data, false, true);

            Editor.DisplayContainers = DisplayContainers;

            // This must follow the DisplayContainers assignment, since it works on the layout just
            // loaded.
            Editor.DetermineDisplayUnitsUsed();

            Messages.Add(new Notification()
            {
                Title = "RevertDefaultMsg",
                Message = UIMsgs.RevertDefaultMsg
            });
        }

        /// <summary>
        /// Gets the list layout.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="layout">The layout.</param>
        /// <param name="parentType"></param>
        /// <param name="subType"></param>
        /// <param name="parentId"></param>
        /// <param name="applySysFilters"></param>
        /// <returns></returns>
        public NCListJson GetListLayout(RecordTypeEnum type, LayoutTypeEnum layout, RecordTypeEnum parentType, LayoutSubTypeEnum subType = 0, int parentId = 0, bool applySysFilters = false)
        {
            NCListJson list = null;
            SavedLayoutService s = new SavedLayoutService(AppSession);

            //Apply layout
            List<SavedLayout> layouts = s.List(AppSession.AOId, type, layout, parentType);

            //There is none, we use the default.
            if (layouts.Count == 0)
            {
                list = GetDefaultListLayout(type, layout, subType, parentType, parentId);
                // IsDefaultLayout is only ever set to true here, never back to false, so it
                // reflects an earlier call on the same instance too.
                IsDefaultLayout = true;

            }
            else
            {
                // When several saved layouts match, the one marked last viewed is preferred,
                // otherwise the first. Data is assigned before DeserializeLayout is called.
                this.Data = layouts.Where(l => l.IsLastViewed == true).FirstOrDefault() ?? layouts.First();
                list = DeserializeLayout();
                list.ParentId = parentId;
            }

            if (applySysFilters)
            {
                // System filters are applied to both saved and default lists. The second argument
                // is true only when a saved layout was used.
                ApplySystemFiltersToList(list, !IsDefaultLayout);
            }

            return list;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is using default layout.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is default layout; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsDefaultLayout { get; set; }

        /// <summary>
        /// Gets the display container, the contents of the actual model.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="layout">The layout.</param>
        /// <param name="propertytUnits">The property units.</param>
        /// <param name="data">The data.</param>
        /// <param name="IsForCRMCenter">if set to <c>true</c> [is for CRMC enter].</param>
        /// <param name="IsOnlyForLayout">if set to <c>true</c> the container is only used for the layout.</param>
        /// <param name="DisableQty">Disable quiantity box on model</param>
        /// <param name="helperObject"> helpobject - for custom views</param>
        /// <returns></returns>
        public List<DisplayContainer> GetDisplayContainer(RecordTypeEnum type, LayoutTypeEnum layout, 
            List<PropertyUnit> propertytUnits, object data, bool IsForCRMCenter = false, bool IsOnlyForLayout = false, 
            bool DisableQty = false, object helperObject = null)
        {
            //Apply layout, if no SavedLayout json exists use the default layout
            
            SavedLayoutService s = new SavedLayoutService(AppSession);
            List<SavedLayout> layouts = s.List(AppSession.AOId, type, layout);

            if (layouts.Count == 0)
            {
               // This returns without assigning DisplayContainers here, unlike the saved-layout
               // branch below.
               return GetDefaultDisplayContainer(type, layout, propertytUnits, data, IsForCRMCenter, IsOnlyForLayout, DisableQty, helperObject);

            }

            // Only the first matching saved layout is used. Its LayoutJson replaces
            // DisplayContainers entirely.
            var savedlayout = layouts.FirstOrDefault();
            
            this.DisplayContainers =  JsonHelper.ToObjectAuto<List<DisplayContainer>>(savedlayout.LayoutJson);
            return DisplayContainers;
        }

        /// <summary>
        /// We override the save method to make sure that we save the layout based on [Type][Layout] not Id.
        /// </summary>
        /// <param name="formCollection"></param>
        /// <returns></returns>
        public override int SaveData(FormCollection formCollection)
        {
            // Columns are compacted before validation and serialization, so the stored JSON holds
            // the renumbered columns.
            GetTheCorrectColumns(Editor);   //Lets try to get the correct columns

            Editor.Validate();

            SavedLayoutService s = new SavedLayoutService(AppSession);
            List<SavedLayout> layouts = s.List(AppSession.AOId, Editor.RecordType, Editor.LayoutType);

            string SavedLayoutJson = JsonHelper.ToJSONAuto(Editor.DisplayContainers);

            if (layouts.Count > 0)
            {
                // An existing record for this record type and layout type is overwritten instead
                // of a new one being added, so the layout is keyed by type rather than by Id.
                Data = layouts.FirstOrDefault();
                
            }
            else
            {
                Data = new SavedLayout();
                Data.IsActive = true;
                Data.LayoutType = Editor.LayoutType;
                Data.Name = Editor.LayoutType.ToString(); ;
                Data.RecordType = Editor.RecordType;
            }

            Data.LayoutJson = SavedLayoutJson;

            //Lets save the custom captions as well.
            CustomCaptionService CustomCaptionService = new CustomCaptionService(AppSession);

            // A caption is saved for every property unit, including units whose CustomCaption was
            // not changed.
            foreach (PropertyUnit pu in Editor.PropertyUnits)
            {
                var caption = new CustomCaption()
                {
                    RecordType = Editor.RecordType,
                    PropertyKey = pu.Key,
                    Caption = pu.CustomCaption
                };

                CustomCaptionService.Save(caption);
            }

            //Erase layouts from cache so it will be reloaded from cache when needed.
            CacheManager.RemoveCache(CacheManager.ConstructKey(AppSession.TenantId, Editor.RecordType, LayoutTypeEnum.Lookups));  // Lookup
            // These cache entries are cleared before the record is saved, so a failing Save still
            // leaves the cache empty. All four layout types are cleared, whatever
            // Editor.LayoutType is.
            CacheManager.RemoveCache(CacheManager.ConstructKey(AppSession.TenantId, Editor.RecordType, LayoutTypeEnum.NavigationMenus));
            CacheManager.RemoveCache(CacheManager.ConstructKey(AppSession.TenantId, Editor.RecordType, LayoutTypeEnum.FullList));
            CacheManager.RemoveCache(CacheManager.ConstructKey(AppSession.TenantId, Editor.RecordType, LayoutTypeEnum.Editor));

            return s.Save(Data).Id;
        }

        /// <summary>
        /// Gets the correct columns.
        /// Attempt to get the correct columns
        /// number of columns vs items. 
        /// 1st fix columns, then reorder the columns left to right. 
        /// </summary>
        /// <param name="editor">The editor.</param>
        public void GetTheCorrectColumns(LayoutEditor editor)
        {
            int nocol = 0;
            foreach (var displaycontainer in editor.DisplayContainers)
            {

                if (displaycontainer is PropertiesContainer)
                {
                    nocol = 0;
                    var container = (PropertiesContainer)displaycontainer;


                    //determine the correct columns,
                    for (int ctr = 1; ctr <= container.Columns; ctr++)
                    {
                        // A column counts as empty when no unit is placed in it. For example,
                        // Columns = 3 with units only in columns 1 and 3 gives nocol = 1.
                        if ((container.DisplayUnits.Where(du => du.Column == ctr)).Count() == 0)
                        {
                            nocol++;
                        }

                    }

                    // The count is reduced before reordering, so ReorderColumns renumbers into the
                    // smaller range. In the example, units in column 3 move to column 2.
                    container.Columns = container.Columns - nocol;




                    if (displaycontainer is PropertiesContainer)
                    {
                        var pc = (PropertiesContainer)displaycontainer;

                        //reorder the displayunits .  
                        ReorderColumns(pc.DisplayUnits, pc.Columns);
                    }
                }
                else if (displaycontainer is TabsContainer)
                {
                    nocol = 0;
                    var tabscontainer = (TabsContainer)displaycontainer;

                    if (tabscontainer.Tabs.Count > 0)
                    {
                        foreach (PropTabContainer item in tabscontainer.Tabs)
                        {
                            //repeat from above
                            foreach (var pc in item.PropertiesContainers)
                            {
                                nocol = 0;

                                //determine the correct columns,
                                for (int ctr = 1; ctr <= pc.Columns; ctr++)
                                {
                                    if ((pc.DisplayUnits.Where(du => du.Column == ctr)).Count() == 0)
                                    {
                                        nocol++;
                                    }

                                }

                                pc.Columns = pc.Columns - nocol;
                            }


                            //remove empty properties containers (pc in this case)
                            for (int ctr = item.PropertiesContainers.Count-1; ctr >= 0; ctr--)
                            {
                                // This also runs backwards for the same index reason. Zero-column
                                // containers without NoDefaultContainer are kept.
                                if (item.PropertiesContainers[ctr].Columns == 0)
                                {
                                    if (item.PropertiesContainers[ctr].NoDefaultContainer)
                                    {
                                        item.PropertiesContainers.RemoveAt(ctr);
                                    }
                                }
                            }



                            //reorder the displayunits .  
                            foreach (var pc in item.PropertiesContainers)
                            {
                                ReorderColumns(pc.DisplayUnits, pc.Columns);
                            }


                            nocol = 0;
                        }


                    }


                }
            }

            // Top-level removal happens after the foreach because removing from a List while
            // enumerating it throws InvalidOperationException. The loop runs backwards so RemoveAt
            // does not shift indexes still to be visited.
            for (int ctr = editor.DisplayContainers.Count - 1; ctr >= 0; ctr--)
            {
                if (editor.DisplayContainers[ctr] is PropertiesContainer)
                {
                    var displaycontainer = (PropertiesContainer)editor.DisplayContainers[ctr];
                    if (displaycontainer.Columns == 0)
                    {
                        // Only containers flagged NoDefaultContainer are dropped; other containers
                        // with zero columns stay in the layout.
                        if (displaycontainer.NoDefaultContainer)
                        {
                            editor.DisplayContainers.RemoveAt(ctr);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Reorders the columns.
        /// </summary>
        /// <param name="units">The units.</param>
        /// <param name="containerColumns">The container columns.</param>
        private void ReorderColumns(List<DisplayUnit> units, int containerColumns)
        {
            //1st sort.
            units = units.OrderBy(du => du.Column).ToList();

           // Each group holds the units of one original column, in ascending column order. For
           // example, columns 1, 3 and 4 give three groups that become columns 1, 2 and 3.
           // Reassigning units above leaves the caller's list order unchanged; only the Column
           // values of the shared unit objects are rewritten.
           var groups = Split(units);


            int grpctr = 0;

            //Restructuring teh columns
            for (int ctr = 1; ctr <= containerColumns; ctr++)
            {
                // Groups beyond containerColumns keep their original Column values.
                if (grpctr < groups.Count)
                {
                    foreach (var du in groups[grpctr])
                    {
                        du.Column = ctr;
                    }

                    grpctr++;
                }
            }
        }

        /// <summary>
        /// Splits the specified units.
        /// </summary>
        /// <param name="units">The units.</param>
        /// <returns></returns>
        private List<List<DisplayUnit>> Split(List<DisplayUnit> units)
        {
            return units.Select(du => du).GroupBy(c => c.Column).Select(x => x.Select(v => v).ToList()).ToList();
        }
    }
}
