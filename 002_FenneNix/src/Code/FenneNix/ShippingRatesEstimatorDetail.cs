/*
 * Holds one estimated shipping rate option. The rates and the delivery information are text, while
 * the markup, the chosen ship method rate and the customer charges are decimals. AssignRateToDoc
 * flags whether this option's rate goes onto the document. The class is marked Serializable, so
 * every property type it holds must also be serializable for binary serialization to succeed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
	[Serializable]
	public class ShippingRatesEstimatorDetail
	{
		public ShippingRatesEstimatorDetail()
		{
			// The logo name starts as "default" until a caller sets a specific one.
			ShippingRatesEstimatorDetailLogo = "default";
		}

		public string Identifier { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
		public string ShippingRatesEstimatorDetailLogo { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
		public string AccountNegotiatedRate { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
		public string PublishedListRate { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
		public string ServiceDeliveryDateOrTransitDays { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
		public string ServiceTypeDescription { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public decimal MarkupPercentage { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ShipMethodRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public decimal ShipMethodRate { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool AssignRateToDoc { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public decimal CustomerCharges { get; set; }
	}
}
