/*
 * Defines style attributes and their selectable values, the link from a style to an attribute with
 * a display order, and StyleAttributeService. Load fills an attribute's Selections with a query on
 * tblAttributeSelection. Save loads the stored selections first, saves the attribute, then
 * compares the posted selections with the stored ones by Id to decide which to insert, delete or
 * update. LoadByStyleId calls two stored procedures: the first builds the attribute list, and the
 * second attaches each selection to its attribute by AttrID.
 */
using FenneNix.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class StyleAttribute : AOEntity
    {
        public StyleAttribute()
        {
            // Starts empty so that selections can be added without a null check, as LoadByStyleId
            // does.
            Selections = new List<StyleAttributeSelection>();
        }

        [NCColumn(Name = "AttrID")]
        public override int Id { get; set; }

        [NCColumn(Name = "AttrName")]
        [Required(AllowEmptyStrings = false,
            ErrorMessageResourceName = "Required",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }

        [NCRecordInfoColumns(CreatedDate = "DateTimeCreated", ModifiedDate = "DateTimeModified",
            CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
        public override RecordInfoDetail RecordInfo { get; set; }

        [NCColumn(Name = "AttrIsActive")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override bool IsActive { get; set; }

        /// <summary>
        /// Not part of the base mapping. StyleAttributeService loads and saves it through
        /// StyleAttributeSelectionService.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<StyleAttributeSelection> Selections { get; set; }
    }

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class StyleAttributeSelection : AOEntity
    {
        [NCColumn(Name = "AttrSelID")]
        public override int Id { get; set; }

        [Required(AllowEmptyStrings = false,
            ErrorMessageResourceName = "Required",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen",
          ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCColumn(Name = "AttrSelName")]
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// The abbreviation is limited to 5 characters.
        /// </summary>
        [Required(AllowEmptyStrings = false,
            ErrorMessageResourceName = "Required",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        [StringLength(5, ErrorMessageResourceName = "MaxStringLen",
            ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCColumn(Name = "AttrSelShort")]
        [Display(ResourceType = typeof(PropertyNames))]
        [JsonProperty("Abbreviation")]
        public string Abbreviation { get; set; }

        /// <summary>
        /// Only a modified-date column is mapped for selections.
        /// </summary>
        [NCRecordInfoColumns(ModifiedDate = "DateTimeModified")]
        public override RecordInfoDetail RecordInfo { get; set; }

        [NCColumn(Name = "AttrSelIsActive")]
        [Display(ResourceType = typeof(PropertyNames))]
        [JsonProperty("IsActive")]
        public override bool IsActive { get; set; }

        /// <summary>
        /// Ties each selection to its parent attribute through AttrID.
        /// </summary>
        [NCJoinField(TableName = "tblAttribute",
            ForeignKey = "AttrID", PrimaryKey = "AttrID",
            PrimaryName = "AttrName", Type = JoinTypeEnum.Inner)]
        public EntityRef StyleAttributeRef { get; set; }
    }

    public class ItemStyleAttribute : IAORecord
    {
        public int Id { get; set; }


        [NCJoinField(TableName = "tblStyle",
            ForeignKey = "StyleID", PrimaryKey = "StyleId",
            PrimaryName = "StyleName", Type = JoinTypeEnum.Inner)]
        public EntityRef StyleRef { get; set; }

        [NCJoinField(TableName = "tblAttribute",
            ForeignKey = "AttributeID", PrimaryKey = "AttrID",
            PrimaryName = "AttrName", Type = JoinTypeEnum.Inner)]
        public EntityRef StyleAttributeRef { get; set; }

        /// <summary>
        /// Declared as short.
        /// </summary>
        public short DisplayOrder { get; set; }
    }

    public class StyleAttributeService : DataServiceAttributes<StyleAttribute>
    {
        public override StyleAttribute Save(StyleAttribute data)
        {
            try
            {
                List<StyleAttributeSelection> existingSelections = new List<StyleAttributeSelection>();
                List<StyleAttributeSelection> insertRecords = new List<StyleAttributeSelection>();
                List<StyleAttributeSelection> deleteRecords = new List<StyleAttributeSelection>();
                List<StyleAttributeSelection> updateRecords = new List<StyleAttributeSelection>();
                StyleAttributeSelectionService styleAttributeSelectionService = new StyleAttributeSelectionService(AppSession);

                // Read before the save, so existingSelections reflects the stored rows rather than
                // the posted ones.
                var loadedData = Load(data.Id);

                if (loadedData != null)
                {
                    existingSelections = loadedData.Selections;
                }

                data = base.Save(data);

                foreach (StyleAttributeSelection selection in data.Selections)
                {
                    // Points every posted selection at the attribute's Id after the save, so the
                    // selections of a newly created attribute get its new key.
                    selection.StyleAttributeRef = new EntityRef { Id = data.Id };
                }

                // Compares by Id. For example, stored {1,2,3} and posted {0,2,3} give inserts {0},
                // deletes {1} and updates {2,3}. Two posted rows with Id 0 are both inserted.
                insertRecords = data.Selections.Where(record => existingSelections.All(existing => existing.Id != record.Id)).ToList();
                deleteRecords = existingSelections.Where(record => data.Selections.All(selection => selection.Id != record.Id)).ToList();
                updateRecords = data.Selections.Where(record => existingSelections.Any(existing => existing.Id == record.Id)).ToList();

                foreach (StyleAttributeSelection selection in insertRecords)
                {
                    // Writes the new key back, so the returned data carries the inserted Ids.
                    selection.Id = styleAttributeSelectionService.Insert(selection).Id;
                }

                foreach (StyleAttributeSelection selection in deleteRecords)
                {
                    styleAttributeSelectionService.Delete(selection.Id);
                }

                foreach (StyleAttributeSelection selection in updateRecords)
                {
                    styleAttributeSelectionService.Update(selection);
                }

                return data;
            }
            finally
            {
                // There is no catch. Exceptions propagate after the connection on this.DB is
                // handed to DBFunc, and the writes are not wrapped in a transaction here.
                DBFunc.HandleCloseConnection(this.DB);
            }
        }

        public StyleAttributeService(SessionInfo session) : base(session, "tblAttribute", "AttrID", RecordTypeEnum.Attributes, true) { }

        public override StyleAttribute Load(int id)
        {
            StyleAttribute attribute = base.Load(id);

            StyleAttributeSelectionService selectionService = new StyleAttributeSelectionService(this.AppSession);

            // Uses the selection service's own load SQL, restricted to this attribute's rows by
            // AttrID.
            attribute.Selections = selectionService.List(selectionService.BuildLoadSQL(new StyleAttributeSelection())
                + " where tblAttributeSelection.AttrID = " + id);

            return attribute;
        }

        public override string LoadSelectionsJson(StyleAttribute Data)
        {
            return JsonConvert.SerializeObject(Data.Selections);
        }

        public List<StyleAttribute> LoadByStyleId(int id, bool loadSelections = true)
        {
            // Uses a fresh context from the session, not this.DB.
            DBConn db = AppSession.GetDBContext();
            List<StyleAttribute> styleAttributes = new List<StyleAttribute>();

            // Disposing the connection ends it after both readers have run.
            using (db.Connection)
            {
                using (SqlDataReader dr = db.ExecReader("EXEC sp_GetStyleAttributes " + id))
                {
                    while (dr.Read())
                    {
                        // Only Id and Name are filled here. Selections is the constructor's empty
                        // list.
                        StyleAttribute styleAttr = new StyleAttribute
                        {
                            Id = DBFunc.DBInt32Value(dr, "AttrID", 0),
                            Name = DBFunc.DBStringValue(dr, "AttrName", "")
                        };
                        styleAttributes.Add(styleAttr);
                    }
                }

                // With loadSelections false, every attribute keeps an empty Selections list.
                if (loadSelections)
                {
                    using (SqlDataReader dr = db.ExecReader("EXEC sp_GetStyleSelections " + id))
                    {
                        while (dr.Read())
                        {
                            // Finds the attribute already read in the first pass whose Id equals
                            // this row's AttrID.
                            StyleAttribute styleAttr = styleAttributes.Where(s => s.Id == DBFunc.DBInt32Value(dr, "AttrID", 0)).FirstOrDefault();

                            StyleAttributeSelection attributeSelection = new StyleAttributeSelection
                            {
                                Id = DBFunc.DBInt32Value(dr, "AttrSelID", 0),
                                Name = DBFunc.DBStringValue(dr, "AttrSelName", ""),
                                Abbreviation = DBFunc.DBStringValue(dr, "AttrSelShort", ""),
                                StyleAttributeRef = new EntityRef { Id = styleAttr.Id }
                            };
                            styleAttr.Selections.Add(attributeSelection);
                        }
                    }
                }
            }

            return styleAttributes;
        }
    }
}
