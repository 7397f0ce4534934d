/*
 * Builds sample data for the form preview. GetCompanyData loads the first stored company and fills
 * each empty string property from a fixed sample company. GetContactData returns a wholly fixed
 * sample contact. GetPropertyValue reads a possibly nested property from such a record as text for
 * a template. Both data getters go through GetValueForEmptyProperty, which picks its sample by
 * record type, while EditFormLogo applies one logo setting to the container and appends matching
 * CSS overrides to the stylesheet text it is given.
 */
using System;
using System.Data;
using System.Web;
using System.Dynamic;
using System.Web.Mvc;
using System.Web.Routing;
using System.Reflection;
using FenneNix;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace ELVODEX
{
	public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
	{

        /// <summary>
        /// Returns the first company from CompanyService with blank strings replaced by sample
        /// values, so the preview shows filled fields even for a sparse record. The record is
        /// changed in place through reflection, one property at a time.
        /// </summary>
        public Company GetCompanyData()
        {
            Company contactData = new CompanyService(this.AppSession).List().FirstOrDefault<Company>();

            foreach (PropertyInfo propertyInfo in contactData.GetType().GetProperties())
            {
                var value = contactData.GetType().GetProperty(propertyInfo.Name).GetValue(contactData, null);

                if (propertyInfo.PropertyType == typeof(int))
                {
                    if (value == null)
                    {
                        propertyInfo.SetValue(contactData, 1, null);
                    }
                }
                else if (propertyInfo.PropertyType == typeof(string))
                {
                    // Null and empty strings alike get the value of the same-named property of the
                    // sample company; for example an empty City becomes the sample city, while a
                    // non-empty Phone is left as stored.
                    if ((string)value == null || string.IsNullOrEmpty((string)value))
                    {
                        propertyInfo.SetValue(contactData, GetValueForEmptyProperty(propertyInfo.Name, RecordTypeEnum.Company, contactData), null); // Company
                    }
                }
                else if (propertyInfo.PropertyType == typeof(Int16))
                {
                    if (value == null)
                    {
                        propertyInfo.SetValue(contactData, 1, null);
                    }
                }
            }

            return contactData;
        }

        /// <summary>
        /// Returns the fixed sample contact; the new Contact and the empty property name only fill
        /// the helper's parameters, since its Contact branch reads neither.
        /// </summary>
        public Contact GetContactData()
        {

            Contact contactData = new Contact();
            contactData = GetValueForEmptyProperty(string.Empty, RecordTypeEnum.Contact, contactData);

            return contactData;
        }

        /// <summary>
        /// The key is trimmed before both the lookup and the hint step, so " Name " and "Name"
        /// resolve to the same property; the value is turned into a string before AppendHint gets
        /// it.
        /// </summary>
        public string GetPropertyValue(object data, string key)
        {
            dynamic objValue = Convert.ToString(DataServiceHelper.GetNestedPropertyValue(data, key.Trim()));
            objValue = TemplateHelper.AppendHint(data, objValue, key.Trim());
            return objValue;
        }

        /// <summary>
        /// Picks a sample by record type. For a company it builds a whole sample company but
        /// returns only the one named property, cast to string, so callers pass a string property
        /// name. For a contact it ignores the name and returns the whole sample record. Any other
        /// type yields null.
        /// </summary>
        private dynamic GetValueForEmptyProperty(string propertyName, RecordTypeEnum type, dynamic Obj)
        {
            switch (type)
            {
                case RecordTypeEnum.Company:

                    Company cObj = (Company)Obj;

                    // Addr1 falls back to the real company's own name rather than a fixed street;
                    // whether that name is the stored one or an already filled sample depends on
                    // the order in which the loop reached CompanyName.
                    Company EditedCompany = new Company()
                    {
                        Addr1 = string.IsNullOrEmpty(cObj.Addr1) ? cObj.CompanyName : cObj.Addr1,
                        Addr2 = "100 Sample Street",
                        Addr3 = "Apt C-3",
                        City = "Washington",
                        CompanyLogo = "",
                        CompanyName = "NC",
                        Country = "US",
                        Email = "somebody@sample.example",
                        Fax = "555-0100",
                        Phone = "555-0100",
                        PostalCode = "20024",
                        State = "DC",
                        Website = "www.sample-company.example",
                        IsAwsHosted = SystemVariables.IsAWSHosted,
                    };

                    return (string)EditedCompany.GetType().GetProperty(propertyName).GetValue(EditedCompany, null);

                case RecordTypeEnum.Contact:


                    // The record timestamps use the current time, so each call gives fresh dates.
                    Contact Contact = new Contact()
                    {
                        AddressRef = new EntityRef() { Id = 1, Name = "100 Sample Street..." },
                        AltPhone = "555-0100",
                        CustomerRef = new EntityRef() { Id = 1, Name = "Amazon.com Inc" },
                        Email = "somebody@sample.example",
                        Fax = "555-0100",
                        FirstName = "Mary",
                        Id = 1,
                        LastName = "Sample",
                        MiddleName = "Ann",
                        Name = "Mary\u00A0Ann",
                        Note = "A note to remember something",
                        Phone = "555-0100",
                        Position = "Procurement Clerk",
                        SalesRepRef = new EntityRef() { Id = 1, Name = "Sales Representative" },
                        Salutation = "Hi, my name is Mary",
                        RecordInfo = new RecordInfoDetail()
                        {
                            CreatedBy = "Jhon Doe",
                            CreatedDate = DateTime.Now,
                            ModifiedBy = "Jane Doe",
                            ModifiedDate = DateTime.Now,
                        },
                    };

                    return Contact;
            }

            return null;
        }

        /// <summary>
        /// Applies one logo setting, chosen by the runtime type of the named property's current
        /// value: a bool sets visibility, a SizeEnum sets size, and anything else is treated as
        /// placement. An override is appended only when css already mentions the target selector,
        /// and since later CSS rules of equal weight win, each append overrides earlier ones. The
        /// logo object is changed in place and the extended css returned.
        /// </summary>
        public string EditFormLogo(string propertyName, FormContainer container, string css, dynamic value)
        {
            // propertyName only decides the branch; each branch writes its own fixed logo property
            // from value.
            dynamic propertyValue = container.FormLogo.GetType().GetProperty(propertyName).GetValue(container.FormLogo, null);

            if (propertyValue is bool)
            {
                container.FormLogo.IsVisibleLogo = Convert.ToBoolean(value);
                if (container.FormLogo.IsVisibleLogo)
                {
                    if (css.Contains(".editable_logo"))
                    {
                        css += ".editable_logo{display: initial}";
                    }
                }
                else
                {
                    if (css.Contains(".editable_logo"))
                    {
                        css += ".editable_logo{display: none}";
                    }
                }

            }
            else if (propertyValue is SizeEnum)
            {
                // value is read as an integer code and mapped by DataServiceHelper; a result
                // outside the three cases below appends nothing.
                container.FormLogo.Size = DataServiceHelper.GetFormLogoSizeEnum(Convert.ToInt32(value));
                switch (container.FormLogo.Size)
                {
                    case SizeEnum.Small:
                        if (css.Contains(".editable_logo"))
                        {
                            // Sizes grow together: Small is capped at 60px with no bottom margin,
                            // Medium at 80px with 5%, Large at 130px with 10%.
                            css += ".editable_logo{max-height: 60px; margin-bottom :0%}";
                        }
                        break;
                    case SizeEnum.Medium:
                        if (css.Contains(".editable_logo"))
                        {
                            css += ".editable_logo{max-height: 80px; margin-bottom :5%}";
                        }
                        break;
                    case SizeEnum.Large:
                        if (css.Contains(".editable_logo"))
                        {
                            css += ".editable_logo{max-height: 130px; margin-bottom :10%}";
                        }
                        break;
                }

            }
            else
            {

                container.FormLogo.Placement = DataServiceHelper.GetFormLogoPositionEnum(Convert.ToInt32(value));
                switch (container.FormLogo.Placement)
                {
                    case PositionEnum.Left:
                    case PositionEnum.Right:
                        // Left and Right share a case but mirror each other: a left logo makes the
                        // title float right, a right logo makes it float left. Both offsets are
                        // written each time so the opposite one from an earlier rule is cleared.
                        if (container.FormLogo.Placement == PositionEnum.Left)
                        {
                            if (css.Contains("h1.formEdit_Title"))
                            {
                                css += "h1.formEdit_Title{float: right}";
                            }
                            if (css.Contains(".editable_logo"))
                            {
                                css += ".editable_logo{left: 0}";
                                css += ".editable_logo{right: auto}";
                            }
                        }
                        else
                        {
                            if (css.Contains("h1.formEdit_Title"))
                            {
                                css += "h1.formEdit_Title{float: left}";
                            }
                            if (css.Contains(".editable_logo"))
                            {
                                css += ".editable_logo{left: auto}";
                                css += ".editable_logo{right: 0}";
                            }
                        }
                        break;
                    case PositionEnum.Center:
                        if (css.Contains(".editable_logo"))
                        {
                            // Equal 40% offsets from both sides centre the logo; no title rule is
                            // appended, so any earlier title float stays in effect.
                            css += ".editable_logo{right: 40%; left :40%}";
                        }
                        break;
                }
            }
            return css;
        }


    }
}
