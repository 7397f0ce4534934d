/*
 * Preview model for a form container editor that hides the side menu and uses the form-template
 * edit menu. Its private helpers read a container's display properties, find a subsection, and
 * list the names marked used in edit order. They then rebuild a subsection's display list from
 * copies of the properties, with the used names first and every entry renumbered.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        public RecordTypeEnum PrimaryRecordType { get; set; }
        /// <summary>
        /// With this constructor the base gets the FormEditModel record type and forJason false.
        /// </summary>
        public FormContainerPreviewModel()
            : base(RecordTypeEnum.FormEditModel, false)
        {
            this.HideSideMenu = true;
            this.MenuId = MenuConst.FROMTEMPLATE_EDIT;
        }
        /// <summary>
        /// The type argument is kept as both PrimaryRecordType and ParentType. The base still
        /// receives FormEditModel, and forJason is passed through.
        /// </summary>
        public FormContainerPreviewModel(RecordTypeEnum type, bool Isdefault, bool forJason = false)
            : base(RecordTypeEnum.FormEditModel, forJason)
        {
            this.HideSideMenu = true;
            this.MenuId = MenuConst.FROMTEMPLATE_EDIT;
            this.IsDefault = Isdefault;
            this.PrimaryRecordType = type;
            this.ParentType = PrimaryRecordType;
            IsforChildListLayoutEditor_FormEditor = true;
        }
        public bool IsDefault { get; set; }
        public List<DisplayContainer> DisplayContainers { get; set; }
        public int ParentId { get; set; }
        public FormSectionEnum SectionType { get; set; }
        public List<FormContainerDataTab> DataTab { get; set; }
        public string TmpStyle { get; set; }
        public RecordTypeEnum ParentType { get; set; }
        public bool IsforChildListLayoutEditor_FormEditor { get; set; }
        #region section properties

        private List<DisplayProperty> getSectionDisplayUnits(string[] excludedPropereties)
        {
            // Returns the container's DisplayProperty units, minus those whose PropertyName is
            // excluded. Other DisplayUnit kinds are dropped.
            return Data.Container.DisplayUnits.OfType<DisplayProperty>().Where(d => !excludedPropereties.Contains(d.PropertyName)).ToList();
        }
        private FormSubSection getSubSection(FormEditModel container, FormSectionEnum section, FormSubSectionEnum subsection)
        {
            // A section of the given type must exist, since a missing one leaves null to
            // dereference. A missing subsection returns null.
            return container.Container.Sections.Where(s => s.Type == section).FirstOrDefault().SubSections.Where(ss => ss.Type == subsection).FirstOrDefault();
        }
        private string[] getUsedSubSection(FormSubSection subsection)
        {
            // Produces names in the order that setSectionDisplayUnitsOnly expects for
            // includedPropsInOrder.
            return subsection.DisplayUnitsList.OfType<DisplayProperty>().Where(s => s.IsUsed == true).OrderBy(s => s.DisplayOrderToFormEdit).Select(s => s.PropertyName).ToArray();
        }
        private void setSectionDisplayUnits(FormSubSection subsection, List<DisplayProperty> units, string[] includedPropsInOrder, int col = 1)
        {
            setSectionDisplayUnitsOnly(subsection.DisplayUnitsList, units, includedPropsInOrder, col);
        }
        private void setSectionDisplayUnitsOnly(List<DisplayUnit> displayUnits, List<DisplayProperty> units, string[] includedPropsInOrder, int col = 1)
        {
            // Copies each property so the subsection gets its own objects rather than those in
            // units.
            var clonedList = new List<DisplayProperty>();
            foreach (var d in units)
            {
                var o = new DisplayProperty();
                d.CopyCommonProperties<DisplayProperty, DisplayProperty>(o);
                clonedList.Add(o);
            }
            // Join follows includedPropsInOrder, so used properties arrive in that order. Names
            // without a matching unit are skipped, and a repeated name adds the unit twice.
            displayUnits.AddRange(includedPropsInOrder.Join(clonedList, i => i, c => c.PropertyName, (i, c) => c));
            // The remaining copies follow in their original order.
            displayUnits.AddRange(clonedList.Where(u => !includedPropsInOrder.Contains(u.PropertyName)));

            // Renumbers every DisplayProperty in displayUnits, including any already there. Row is
            // read after the increment, so it is one higher than the order. Example: included [B,
            // A] with units A, B, C gives B (order 1, Row 2, used), A (2, Row 3, used), C (3, Row
            // 4, unused).
            int displayOrder = 1;
            displayUnits.OfType<DisplayProperty>()
                .ToList()
                .ForEach(z =>
                {
                    z.IsUsed = includedPropsInOrder.Contains(z.PropertyName);
                    z.DisplayOrderToFormEdit = displayOrder++;
                    z.Row = displayOrder;
                    z.Column = col;
                });
        }
        #endregion
    }
}
