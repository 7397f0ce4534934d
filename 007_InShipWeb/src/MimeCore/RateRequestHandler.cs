/*
 * Builds, sends and checks a shipment rate request as a SOAP XML document, layered on the
 * inherited request-writing and reply-handling members. GetAlternateKey drives the run: it
 * requires at least one package, calls GetServerUrl to validate the service type and adjust
 * packaging, and writes every request section in a fixed order. It then sends the text, checks for
 * a fault and parses the reply. Packaging changes are reported through OnNotificationText, which
 * forwards to the owner only when the owner implements the notifier interface.
 */
using MimeCore;
using System;
using System.Web;
using System.Windows.Forms;

namespace MimeCore
{
	internal sealed class RateRequestHandler : MimeCore.RateReplyXmlWriter
	{
		/// <summary>
		/// Set only by the constructor, and only when the owner implements the notifier interface;
		/// otherwise it stays null and notifications are dropped.
		/// </summary>
		internal MimeCore.IManifestErrorNotifier notifier;

		private MimeCore.TrackingOption options = new MimeCore.TrackingOption();

		private MimeCore.ObjectList freightItems = new MimeCore.ObjectList();

		public RateRequestHandler(object owner, object context) : base(owner, context)
		{
			if (owner is MimeCore.IManifestErrorNotifier)
			{
				this.notifier = (MimeCore.IManifestErrorNotifier)owner;
			}
			// An engine exception from the reset is swallowed so that construction still succeeds.
			try
			{
				this.ResetRequest();
			}
			catch (MimeCore.EngineException)
			{
			}
		}

		public MimeCore.TrackingOption GetClientAccount()
		{
			return this.options;
		}

		public MimeCore.TrackingRecord IsCertify()
		{
			return this.freightAccount;
		}

		public MimeCore.ObjectList GetCurrencyCode()
		{
			return this.freightItems;
		}

		public void SetOptions(MimeCore.TrackingOption value)
		{
			this.options = value;
		}

		public void SetAccountInfo(MimeCore.TrackingRecord value)
		{
			this.freightAccount = value;
		}

		protected internal void GetServerUrl()
		{
			// Accepts only service modes 17, 18, 19, 23, 24, 28, 30 and 31; any other value throws
			// error 528 before any packaging is touched.
			if (!((this.ShipmentMode == 17 || this.ShipmentMode == 18 || this.ShipmentMode == 19 || this.ShipmentMode == 28 || this.ShipmentMode == 30 || this.ShipmentMode == 31 || this.ShipmentMode == 24 ? true : this.ShipmentMode == 23)))
			{
				throw new MimeCore.EngineException(528, "FedEx Freight service type is invalid.");
			}
			// Modes 23 and 24 are rejected when the sender/recipient comparison returns zero.
			if (this.I(base.Sender.FE(), this.Recipient.FE()) == 0 && (this.ShipmentMode == 24 || this.ShipmentMode == 23))
			{
				throw new MimeCore.EngineException(528, "The selected service type is not valid for domestic shipments.");
			}
			MimeCore.ExportRecord firstPackage = (MimeCore.ExportRecord)this.packages.Z(0);
			// True only for modes 23, 24 or 28 while the first package is not type 31; then every
			// package, not just the first, is switched to 31.
			if (!((this.ShipmentMode == 28 || this.ShipmentMode == 24 ? false : this.ShipmentMode != 23) || firstPackage.FilingType() == 31))
			{
				for (int j = 0; j < this.packages.H(); j++)
				{
					((MimeCore.ExportRecord)this.packages.Z(j)).xG(31);
				}
				this.notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for selected service type. \r\r\n");
				this.OnNotificationText(this.notificationText.q());
			}
			// When the special-service flag O is set, only the first package is forced to type 31,
			// unlike the loop above.
			if (!((this.specialServiceFlags & MimeCore.FlagValues.O) == 0L || firstPackage.FilingType() == 31))
			{
				firstPackage.xG(31);
				this.notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for Dry Ice shipment(s). \r\n");
				this.OnNotificationText(this.notificationText.q());
			}
		}

		public override void ResetRequest()
		{
			base.ResetRequest();
		}

		public void GetAlternateKey()
		{
			XmlRequestWriter request = new XmlRequestWriter();
			if (this.packages.H() == 0)
			{
				throw new MimeCore.EngineException(530, "Please add and specify at least one package before calling GetRates method.");
			}
			this.GetServerUrl();
			// Runs after validation, so a non-empty hub id replaces the mode with 26 even though
			// 26 is not in the accepted list.
			if (this.hubId.Length() > 0)
			{
				this.ShipmentMode = 26;
			}
			MimeCore.ExportRecord firstPackage = (MimeCore.ExportRecord)this.packages.Z(0);
			MimeCore.TextBuffer namespaceUri = new MimeCore.TextBuffer();
			namespaceUri.Append("http://fedex.com/ws/rate/v");
			namespaceUri.Append(this.ApiVersion.q());
			this.WriteSoapEnvelopeStart(request, "RateRequest", namespaceUri.q());
			this.WriteWebAuthenticationDetail(request);
			request.Eq("TransactionDetail", true);
			// Falls back to the literal "test rates" when no customer transaction id is set.
			request.Ev("CustomerTransactionId", (this.CustomerTransactionId.Length() > 0 ? this.GetNotificationText() : "test rates"));
			request.xI("TransactionDetail");
			request.Eq("Version", true);
			request.Ev("ServiceId", "crs");
			request.Ev("Major", this.ApiVersion.q());
			request.Ev("Intermediate", "0");
			request.Ev("Minor", "0");
			request.xI("Version");
			request.Ev("ReturnTransitAndCommit", "true");
			request.Eq("RequestedShipment", true);
			this.WriteTimestamp(request, "ShipTimestamp", false);
			request.Ev("DropoffType", ((MimeCore.FedExShipRequest)this).ReferenceTypeName(this.GetResponseXml()));
			request.Ev("ServiceType", this.ContactTypeName(this.ShipmentMode));
			request.Ev("PackagingType", this.StateCodeName(firstPackage.FilingType()));
			request.Eq("TotalWeight", true);
			request.K("Units", ((MimeCore.FedExShipRequest)this).GetWeightUnit(), true);
			request.K("Value", ((MimeCore.FedExShipRequest)this).GetApiVersion(), true);
			request.xI("TotalWeight");
			request.xb("TotalInsuredValue");
			request.K("Currency", this.CurrencyCode.q(), true);
			request.n("Amount", this.DeclaredValue, true);
			request.xI("TotalInsuredValue");
			request.Ev("PreferredCurrency", this.CurrencyCode.q());
			request.Eq("Shipper", true);
			this.WriteAddress(request, base.Sender, "Address");
			request.xI("Shipper");
			request.Eq("Recipient", true);
			this.WriteAddress(request, this.Recipient, "Address");
			request.xI("Recipient");
			this.WriteShippingChargesPayment(request);
			request.xb("SpecialServicesRequested");
			this.WriteSpecialServiceTypes(request);
			this.WriteCodDetail(request);
			this.WriteDryIceDetail(request);
			this.WriteFreightGuaranteeDetail(request);
			request.xI("SpecialServicesRequested");
			this.WriteFreightItems(request, this.ShipmentMode, this.freightItems);
			request.Ev("RateRequestTypes", this.FormatNumber(this.GetWeightUnit(), ((MimeCore.LicenseChecker)this).FF(this.ApiVersion.q()) >= 16));
			// The count is written first, followed by one line item per package in list order,
			// indexed from 0.
			request.T("PackageCount", this.packages.H(), true);
			for (int j = 0; j < this.packages.H(); j++)
			{
				this.WriteRequestedPackageLineItem(request, j);
			}
			request.n("</RequestedShipment>");
			this.WriteSoapEnvelopeEnd(request, "RateRequest");
			if (this.packages.H() == 0)
			{
				throw new MimeCore.EngineException(530, "Please add and specify at least one package before calling GetRates method.");
			}
			// With any nonzero mode, each package from index 1 onward must pass the weight check;
			// the first package is not checked here. A failure throws before SendRequest, so
			// nothing is sent.
			if (this.ShipmentMode != 0)
			{
				for (int j = 1; j < this.packages.H(); j++)
				{
					MimeCore.ExportRecord packageRecord = (MimeCore.ExportRecord)this.packages.Z(j);
					if (((MimeCore.LicenseChecker)this).Lv(packageRecord.DefaultFormat()) == 0)
					{
						throw new MimeCore.EngineException(528, "In a MPS request, package weight is required to be provided for each package contained in the shipment being rated.");
					}
				}
			}
			this.SendRequest(request.q());
			// The fault path checked depends on whether the reply is SOAP-enveloped.
			this.ThrowIfFault((((MimeCore.FedExShipRequest)this).useSoap ? "/Envelope/Body/Fault/" : "/soapenv:Fault/"));
			if (this.TraceLog.LK(this.GetPackageCount()))
			{
				this.ParseNotifications(this.GetPackageCount());
				this.ValidateRequest();
			}
			// An empty reply list alone does not throw; error 527 is raised only when the result
			// buffer also holds text, which becomes the message.
			if ((this.RateReplies.H() != 0 ? false : this.resultBuffer.Length() > 0))
			{
				throw new MimeCore.EngineException(527, this.resultBuffer.q());
			}
		}

		protected internal override string GetOptionValue(MimeCore.FieldReader field)
		{
			return base.GetOptionValue(field);
		}

		public override void OnNotificationText(string message)
		{
			// Forwards only when mt is null and a notifier exists; in every other case the message
			// is silently dropped.
			if ((this.mt != null ? true : this.notifier == null))
			{
				return;
			}
			this.notifier.FireNotification(message);
		}
	}
}
