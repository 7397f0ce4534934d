/*
 * Describes one section of a form by its type and display order, with its subsections and a custom
 * footer message; SubSections stays null until assigned.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class FormSection
    {

        public FormSection()
        {
        }
        public FormSectionEnum Type { get; set; }
        public int DisplayOrder { get; set; }
        public List<FormSubSection> SubSections { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public string CustomMessageFooter { get; set; }
    }
}
