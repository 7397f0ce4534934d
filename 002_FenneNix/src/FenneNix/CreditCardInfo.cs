/*
 * Carries the card number, expiry, cardholder name, address and zip entered for a card payment,
 * along with the gateway request type to send. Data-annotation attributes mark most of these
 * fields required and take their display names and validation messages from the PropertyNames and
 * ValidationErrors resource classes. The Prev fields describe an earlier gateway transaction
 * alongside the current request.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
  /// <summary>
  /// Summary description for CreditCardInfo
  /// </summary>
  public class CreditCardInfo
  {
    public CreditCardInfo()
    {
      // A new instance requests an authorization unless a caller sets another type, and the flag
      // for updating the customer's stored card details starts off.
      this.GatewayRequestType = GatewayTranTypeEnum.Authorize;
      this.UpdateCustomerCCInfo = false;
    }

    [Display(ResourceType = typeof(Resources.PropertyNames))]
    [Required(ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
    public string CreditCardNo { get; set; }

    [Display(ResourceType = typeof(Resources.PropertyNames))]
    [Required(ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
    public short ExpMonth { get; set; }

    [Display(ResourceType = typeof(Resources.PropertyNames))]
    [Required(ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
    public short ExpYear { get; set; }

    [Display(ResourceType = typeof(Resources.PropertyNames))]
    [Required(ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
    public string CreditCardName { get; set; }

    [Display(ResourceType = typeof(Resources.PropertyNames))]
    [Required(ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
    public string CreditCardAddress { get; set; }

    [Display(ResourceType = typeof(Resources.PropertyNames))]
    [Required(ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
    public string CreditCardZip { get; set; }

    public string DKey { get; set; }

    [Display(ResourceType = typeof(Resources.PropertyNames))]
    [Range(0, 9999, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Range")]
    public string CVVData { get; set; }

    [Display(ResourceType = typeof(Resources.PropertyNames))]
    public bool UpdateCustomerCCInfo { get; set; }

    [Display(ResourceType = typeof(Resources.PropertyNames))]
    public GatewayTranTypeEnum GatewayRequestType { get; set; }

    public string Email { get; set; }

    /// <summary>
    /// These three hold a previous gateway transaction's id, its request type and the
    /// PrevGatewayAOId value, separate from the current GatewayRequestType.
    /// </summary>
    public int PrevGatewayAOId { get; set; }
    public string PrevGatewayTransactionId { get; set; }
    public GatewayTranTypeEnum PrevGatewayRequestType { get; set; }
  }
}
