/*
 * Extends the fill lot or serial record with an expiry date and a list of custom fields, both
 * marked to be left out of saves. Their attributes tie both to the joined LotOrSerialRef record,
 * the date to its Expiry field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class DocFillLotOrSerial : FillLotOrSerial
    {
        public DocFillLotOrSerial()
        {
            // Starts at today's date with no time part, so ApplyCompanyRules in
            // DocFillLotOrSerialService can push it forward by the company's default expiry days.
            ExpirationDate = DateTime.Now.Date;
        }

        [NCExcludeFromSave]
        [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.overrideattributes)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "LotOrSerialRef", FieldName = "Expiry")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("Date")]
        public DateTime ExpirationDate
        {
            get;
            set;
        }

        [NCExcludeFromSave]
        [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.overrideattributes)]
        [NCJoinedCustomFields(new[] { "LotOrSerialRef" })]
        public List<CustomFieldData> CustomFields
        {
            get;
            set;
        }
    }
}
