/*
 * Builds one freight rate SOAP request, sends it, and reads the reply into the result fields
 * inherited from RateRequestBuilder. Callers fill the shipment settings, set serviceType through
 * SetCodBillingOption, then call GetShipToAddress. That method writes the request sections in a
 * fixed order, sends the request, and turns a SOAP fault into an exception through
 * ParseFaultErrors. It then collects alerts, rate lines and shipment totals. Reset zeroes
 * serviceType before running the base reset.
 */
namespace MimeCore
{
	using System;

	internal sealed class FreightRateClient : RateRequestBuilder
	{
		private int serviceType;

		internal IRateErrorNotifier clientConfig;

		public FreightRateClient(object config, object context) : base(config, context)
		{
			// clientConfig stays null when config does not implement IRateErrorNotifier.
			if(config is IRateErrorNotifier)
			{
				this.clientConfig = (IRateErrorNotifier)config;
			}

			// Reset is virtual, so this runs FreightRateClient's version; an EngineException from
			// it is caught, so the object is still built.
			try
			{
				this.Reset();
			}
			catch(EngineException)
			{
			}
		}

		public int GetPackages()
		{
			return this.serviceType;
		}

		public void SetCodBillingOption(int value)
		{
			this.serviceType = value;
		}

		/// <summary>
		/// Returns the sender contact's GetPhone value through base.GetShipToCity; GetShipToAddress
		/// writes it as the ShipFrom Name.
		/// </summary>
		public string GetBillToAddress()
		{
			return base.GetShipToCity();
		}

		public void SetPayerEmailAddress(string value)
		{
			base.SetPayerEmail(value);
		}

		/// <summary>
		/// Returns the recipient contact's GetPhone value through base.GetShipToPhone;
		/// GetShipToAddress writes it as the ShipTo Name.
		/// </summary>
		public string GetShipFromAddress()
		{
			return base.GetShipToPhone();
		}

		/// <summary>
		/// On this type this hides the base SetHandlingUnits: it sets the recipient contact's phone
		/// value through SetShipperEmail and leaves the handling-unit text unchanged.
		/// </summary>
		public void SetHandlingUnits(string value)
		{
			base.SetShipperEmail(value);
		}

		public override void Reset()
		{
			this.serviceType = 0;
			base.Reset();
		}

		public void GetShipToAddress()
		{
			XmlRequestWriter request = new XmlRequestWriter();

			// The check comes before any result is cleared, so a 528 error here leaves the
			// previous results in place.
			if(!base.UseSoap) throw new EngineException(528, "Please make sure the config 'UseSOAP' is enabled.");

			// Clears results from an earlier call so they do not mix with this reply.
			this.rateItems.Clear();
			base.billableWeight.Clear();
			base.dimensionalWeight.Clear();
			base.totalCharge.Clear();
			base.totalCharge.Clear();
			base.billableWeight.Clear();
			base.dimensionalWeight.Clear();
			base.Warnings.Clear();
			this.WriteRequestHeader(request, "FreightRateRequest", "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0");
			request.Ev("RequestOption", this.GetRequestOption());
			request.n("</Request>");
			// The (UpsRequest) casts select UpsRequest's members rather than the same-named ones
			// RateRequestBuilder declares. Phone and email are passed empty, so neither block gets
			// Phone or EMailAddress, and only ShipFrom gets AttentionName.
			this.WriteAddress(request, "ShipFrom", this.GetBillToAddress(), ((UpsRequest)this).GetShipFromName(), ((UpsRequest)this).GetShipFromCity(), this.GetCurrencyCode(), ((UpsRequest)this).GetShipFromState(), ((UpsRequest)this).GetShipFromCountry(), this.ShouldIncludeDetails(), ((UpsRequest)this).GetShipFromPhone(), ((UpsRequest)this).GetShipFromPostalCode(), "", "");
			this.WriteAddress(request, "ShipTo", this.GetShipFromAddress(), ((UpsRequest)this).GetShipToName(), ((UpsRequest)this).GetShipToCity(), this.GetResponseXml(), ((UpsRequest)this).GetShipToState(), ((UpsRequest)this).GetShipToCountry(), this.GetRequestXml(), ((UpsRequest)this).GetShipToPhone(), ((UpsRequest)this).GetShipToPostalCode(), "", "");
			base.WritePaymentInfo(request);
			request.xb("Service");
			request.Ev("Code", CodeTables.GetServiceCode(this.serviceType));
			request.xI("Service");
			base.WriteHandlingUnits(request);
			// Must run before WriteServiceOptions, because it sets the dangerous-goods flag that
			// WriteServiceOptions reads.
			base.WriteCommodities(request, false);
			base.WriteServiceOptions(request);
			this.WriteRequestFooter(request, "FreightRateRequest");
			base.ProcessRequest(request.q());
			// Throws EngineException 527 when the reply holds a SOAP fault, so nothing below runs
			// for a fault.
			base.ParseFaultErrors();
			int alertIndex = 1;
			TextBuffer path = new TextBuffer();

			// Paths are 1-based while S takes a 0-based index: alertIndex 1 checks Alert[1] and
			// reads index 0. Two alerts give "Code: [a] Description: [b]", a CRLF, then "Code: [c]
			// Description: [d]".
			while(true)
			{
				path.SetText("/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/common:Response/common:Alert[");
				path.AppendNumber(alertIndex);
				path.Append("]");

				if(!avi.LK(path.q()))
				{
					break;
				}

				if(alertIndex > 1) base.Warnings.Append("\r\n");

				base.Warnings.Append("Code: [");
				base.Warnings.Append(this.S("/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/common:Response/common:Alert", alertIndex - 1, "/common:Code"));
				base.Warnings.Append("]");
				base.Warnings.Append(" Description: [");
				base.Warnings.Append(this.S("/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/common:Response/common:Alert", alertIndex - 1, "/common:Description"));
				base.Warnings.Append("]");
				alertIndex++;
			}

			// Each Rate element becomes a ServiceLabel. Description gets the type code. Code gets
			// the CodeTables surcharge text when FindSurchargeIndex finds the type code, and the
			// reply's own Description otherwise. Name gets the factor value.
			for(int rateIndex = 1; ; rateIndex++)
			{
				path.SetText("/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/freightRate:Rate[");
				path.AppendNumber(rateIndex);
				path.Append("]");

				if(!avi.LK(path.q()))
				{
					break;
				}

				ServiceLabel rate = new ServiceLabel();
				string typeCode = this.S("/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/freightRate:Rate", rateIndex - 1, "/freightRate:Type/freightRate:Code");
				rate.SetDescription(typeCode);
				int surchargeIndex = CodeTables.FindSurchargeIndex(typeCode);

				if(surchargeIndex > -1)
				{
					rate.SetCode(CodeTables.GetSurchargeDescription(surchargeIndex));
				}
				else
				{
					rate.SetCode(this.S("/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/freightRate:Rate", rateIndex - 1, "/freightRate:Type/freightRate:Description"));
				}

				rate.SetName(this.S("/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/freightRate:Rate", rateIndex - 1, "/freightRate:Factor/freightRate:Value"));
				this.rateItems.Add(rate);
			}

			string totalChargePath = "/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/freightRate:TotalShipmentCharge/freightRate:MonetaryValue";
			string billableWeightPath = "/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/freightRate:BillableShipmentWeight/freightRate:Value";
			string dimensionalWeightPath = "/soapenv:Envelope/soapenv:Body/freightRate:FreightRateResponse/freightRate:DimensionalWeight/freightRate:Value";
			base.totalCharge.SetText(this.Fv(totalChargePath));
			base.billableWeight.SetText(this.Fv(billableWeightPath));
			base.dimensionalWeight.SetText(this.Fv(dimensionalWeightPath));
		}
	}
}
