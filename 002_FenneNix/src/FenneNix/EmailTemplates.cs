
/*
 * Defines the email template model. It is a SavedTemplateBase whose constructor fixes the type to
 * Email and the format to plain text. It also defines SpecialNotification, which holds an untyped
 * subject and template with a row number. RecordTypeRef, Property, MergeToken and
 * SpecialNotification carry NCExcludeFromLoad and NCExcludeFromSave, unlike Subject and
 * RecordType.
 */
using FenneNix.Resources;

using Newtonsoft.Json;



using System.ComponentModel.DataAnnotations;






namespace FenneNix

{
    /// <summary>
    /// Value and text both come from Id, unlike FormTemplate, whose text is Name.
    /// </summary>
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Id")]

    public class EmailTemplate : SavedTemplateBase

    {

        public EmailTemplate()

            : base()

        {

            // These are set after base(), so they replace whatever the base constructor assigned.
            TemplateType = TemplateTypeEnum.Email;

            FormatType = TemplateFormatTypeEmun.Text;

        }



        [Display(ResourceType =typeof(PropertyNames))]

        [StringLength(255, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]

        public string Subject { get; set; }



        [NCColumn(Name = "RecordType")]

        public RecordTypeEnum RecordType { get; set; }



        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]

        [Display(ResourceType = typeof(PropertyNames))]

        [NCExcludeFromLoad, NCExcludeFromSave]

        public EntityRef RecordTypeRef { get; set; }



        [NCExcludeFromLoad, NCExcludeFromSave]

        public EntityRef Property { get; set; }



        [Display(ResourceType = typeof(PropertyNames))]

        [NCExcludeFromSave, NCExcludeFromLoad]

        public string MergeToken { get; set; }







        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]

        public SpecialNotification SpecialNotification { get; set; }



    }



    public class SpecialNotification

    {

        /// <summary>
        /// Subject and Template are typed object, so any value can be assigned, and readers must
        /// check or cast it.
        /// </summary>
        public object Subject { get; set; }

        public object Template { get; set; }

        public int row { get; set; }



    }

}
