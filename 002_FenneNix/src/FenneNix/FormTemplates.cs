
/*
 * Defines the form template model. It is a SavedTemplateBase whose constructor fixes the type to
 * Form and the format to HTML. It has a required RecordType and an IsDefault flag, which
 * FormTemplateService uses to keep one default per record type. Layout-excluded fields hold
 * raw-HTML, lock and form container JSON data.
 */
using FenneNix.Resources;

using Newtonsoft.Json;



using System.ComponentModel.DataAnnotations;






namespace FenneNix

{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]

    public class FormTemplate : SavedTemplateBase

    {

        public FormTemplate() : base()

        {

            TemplateType = TemplateTypeEnum.Form;

            FormatType = TemplateFormatTypeEmun.Html;

        }



        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]

        [Display(ResourceType = typeof(PropertyNames))]

        public RecordTypeEnum RecordType { get; set; }



        [Display(ResourceType = typeof(PropertyNames))]

        public bool IsDefault { get; set; }



        [NCExcludeFromLayout]

        public bool IsRawHtmlMethod { get; set; }

        [NCExcludeFromLayout]

        public bool IsLocked { get; set; }

        [NCExcludeFromLayout]

        public string FormContainerJson { get; set; }



    }

}
