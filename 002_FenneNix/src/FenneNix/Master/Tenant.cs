/*
 * Describes a tenant record whose address and contact properties carry DataAnnotations for
 * validation. Error texts come from the ValidationErrors resources under the keys "Required" and
 * "MaxStringLen". Display names come from the PropertyNames resources. Properties without
 * attributes, such as timestamps, flags, server ids and marketing ids, are not checked by this
 * validation, so code that sets them must keep them consistent itself.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix.Master
{
	public class Tenant : IAORecord
	{
		public int Id { get; set; }
		public Guid TenantGuid { get; set; }
        /// <summary>
        /// Required and capped at 255 characters; a 256-character name fails the StringLength
        /// check.
        /// </summary>
        [Required(   ErrorMessageResourceName="Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(255, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		[Display(ResourceType = typeof (Resources.PropertyNames))]
		public string CompanyName { get; set; }

		/// <summary>
		/// Required like CompanyName, with the same 255-character limit.
		/// </summary>
		[Display(ResourceType = typeof (Resources.PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(255, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public string Street { get; set; }
		

        /// <summary>
        /// Optional because it has no Required attribute, but any value given must be 50 characters
        /// or fewer.
        /// </summary>
        [Display(ResourceType = typeof (Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public string Floor { get; set; }
		
        [Display(ResourceType = typeof (Resources.PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public string City { get; set; }
		
		/// <summary>
		/// Required but without a StringLength attribute, so this validation sets no maximum
		/// length.
		/// </summary>
		[Display(ResourceType = typeof (Resources.PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public string StateCode { get; set; }
		
		[Display(ResourceType = typeof (Resources.PropertyNames))]
		[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public string CountryCode { get; set; }

		/// <summary>
		/// Kept separate from CountryCode, so the two codes can hold different values.
		/// </summary>
		[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		[Display(ResourceType = typeof (Resources.PropertyNames))]
		public string TaxCountryCode { get; set; }

		[Display(ResourceType = typeof (Resources.PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public string Zip { get; set; }

        /// <summary>
        /// Optional, limited to 50 characters when present.
        /// </summary>
        [Display(ResourceType = typeof (Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public string Phone { get; set; }


		public DateTime DateTimeCreated { get; set; }
		public DateTime DateTimeModified { get; set; }
		public bool IsActive { get; set; }
		
		public DateTime TrialStartDate { get; set; }

		/// <summary>
		/// Declared nullable yet marked Required, so a null value passes the type but fails
		/// validation.
		/// </summary>
		[Display(ResourceType = typeof (Resources.PropertyNames))]
		[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public short? TimeZoneId { get; set; }
		/// <summary>
		/// To convert databases from the old site
		/// </summary>
		public int? OLD_CustomerID { get; set; }

		/// <summary>
		/// Nullable server references, left null when no server is assigned.
		/// </summary>
		public int? DBServerId { get; set; }
		public int? StorageServerId { get; set; }

		public bool IsRecording { get; set; }
		public DateTime? LastReRecord { get; set; }

		public int? MarketingId { get; set; }

		public DateTime? InActivityNotified { get; set; }
		

	}
}
