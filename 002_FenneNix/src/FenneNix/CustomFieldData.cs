/*
 * Holds one custom field's name, caption and value, with the value marked as a date shown as
 * day/month/year.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class CustomFieldData
    {
        public string Name { get; set; }
        [DataType(System.ComponentModel.DataAnnotations.DataType.Date)]
        [DisplayFormat( DataFormatString = "{0:dd/MM/yyyy}", ApplyFormatInEditMode = true )]
        public object Value { get; set; }
        public string Caption { get; set; }
    }
}
