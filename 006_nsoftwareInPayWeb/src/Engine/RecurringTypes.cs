// Public types of the Recurringbilling component written from its properties and constructor: its gateway and
// eCheck payment-type enums, the licence provider (same rule as the other components: a saved key is handed on, none
// is made), the About editor, the card wrapper and the owner interfaces its engines report to.
using System;
using PaymentGateway;

namespace PaymentGateway {
	/// <summary>A component hosting the recurring-billing engine (receives its errors).</summary>
	internal interface IHostedComponent : IErrorListener {
	}

	/// <summary>A component hosting the retail (card-present) engine.</summary>
	internal interface IRetailHost : IErrorListener {
	}
}

namespace nsoftware.InPay {
	/// <summary>Gateways of Recurringbilling (codes of its engine's gateway table).</summary>
	public enum RecurringbillingGateways {
		gwNoGateway = 0, gwAuthorizeNet = 1, gwEprocessing = 2, gwITransact = 4, gwPayFlowPro = 6, gwUSAePay = 7,
		gwPlugNPay = 8, gwPaymentech = 23, gwLinkPoint = 24, gwMoneris = 25, gwNetworkMerchants = 28, gwCyberSource = 37,
		gweWay = 38, gwBeanstream = 53, gwPayTrace = 70, gwGoToBilling = 73, gwAuthorizeNetCIM = 85, gwThePayPlace = 90
	}

	/// <summary>ACH entry class (SEC code) of recurring eCheck payments.</summary>
	public enum RecurringbillingECheckPaymentTypes {
		ptWEB = 0, ptPPD = 1, ptTEL = 2, ptCCD = 3
	}

	/// <summary>A card for recurring billing; the same record as EPCard.</summary>
	public class CCCard : EPCard {
		public CCCard() : base() {
		}

		public CCCard(string number, int expMonth, int expYear) : base(number, expMonth, expYear) {
		}

		internal CCCard(CardEntry card) : base(card) {
		}
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public class AboutRecurringbillingTypeEditor : TypeEditorBase {
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return EditAbout(27, context, provider, value);
		}
	}

	/// <summary>Licence provider of Recurringbilling: a key saved by the host is handed to the component (whose
	/// check then decides on it); otherwise the licence object carries no key and the first call is refused.</summary>
	internal sealed class RecurringbillingExtraValues : System.ComponentModel.LicenseProvider {
		public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions) {
			if (context == null) return null;
			if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
				string saved = null;
				try { saved = context.GetSavedLicenseKey(type, null); } catch (System.Security.SecurityException) { }
				if (saved != null) {
					Recurringbilling component = instance as Recurringbilling;
					if (component != null) component.RuntimeLicense = saved;
					return new ByteLicense(System.Text.Encoding.Default.GetBytes(saved + "\0"));
				}
			}
			try {
				int status = 0;
				string key = LicenseKeyStore.M(27, type, ref status);
				if (key != null) context.SetSavedLicenseKey(type, key);
			}
			catch (Exception) { }
			return new ByteLicense(null);
		}
	}
}
