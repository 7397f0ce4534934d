/*
 * Builds two kinds of carrier requests, a time-in-transit query and a rate query, in SOAP or plain
 * XML form depending on UseSoap. Each request is written with an XmlRequestWriter, sent through
 * ProcessRequest and checked by ParseErrors, and then values are read back from the response.
 * Response values go into the text buffers, the address objects and the Results list, which both
 * queries clear before they fill it. Reset sets the defaults and is run by the constructor.
 * Resolve gives get and set access to the settings by name, and GetPackageLabel copies one rated
 * shipment's per-package charges into the package records after a rate query.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;

namespace MimeCore
{
	internal sealed class ShipmentQuery : UpsRequest
	{
		/// <summary>
		/// Customer classification number, kept in 0 to 3 by GetDestinationLabel or derived from
		/// PickupType by GetShipToCountry.
		/// </summary>
		private int customerType;
		/// <summary>
		/// List size limit for transit results; the default 35 is never written into the request,
		/// and any other value is.
		/// </summary>
		private int maxRecords;
		/// <summary>
		/// Zero-based index of the rated shipment whose charges GetPackageLabel copied into the
		/// packages.
		/// </summary>
		private int selectedRate;
		/// <summary>
		/// When true, the rate request asks for negotiated rates; Reset turns it on.
		/// </summary>
		private bool includeNegotiatedRates;
		/// <summary>
		/// Marks that GetDestinationLabel set customerType, so the rate request keeps it instead of
		/// deriving one from PickupType.
		/// </summary>
		private bool customerTypeSet;
		internal RequestContext RequestContext;
		/// <summary>
		/// CommodityLine entries from the last transit query (one per service summary) or rate
		/// query (one per rated shipment).
		/// </summary>
		protected internal ObjectList Results = new ObjectList();
		private TextBuffer disclaimer = new TextBuffer();
		private TextBuffer dutyStatus = new TextBuffer();
		/// <summary>
		/// Candidate text for the ship-to side, taken from the transit response's candidate list.
		/// </summary>
		private TextBuffer recipientCandidates = new TextBuffer();
		private TextBuffer recipientCountryName = new TextBuffer();
		private TextBuffer recipientTown = new TextBuffer();
		private TextBuffer senderCandidates = new TextBuffer();
		private TextBuffer senderCountryName = new TextBuffer();
		private TextBuffer senderTown = new TextBuffer();
		private TextBuffer pickupDate = new TextBuffer();
		private TextBuffer invoiceValue = new TextBuffer();
		private TextBuffer shipmentWeight = new TextBuffer();
		private TextBuffer rateCurrency = new TextBuffer();
		private TextBuffer verbalConfirmationName = new TextBuffer();
		private TextBuffer verbalConfirmationPhone = new TextBuffer();

		/// <summary>
		/// RequestContext stays null unless the context argument is a RequestContext.
		/// </summary>
		public ShipmentQuery(object context, object owner) : base(context, owner)
		{
			if (context is RequestContext)
			{
				RequestContext = (RequestContext) context;
			}
			// An EngineException from Reset is caught and discarded, so construction still
			// completes.
			try
			{
				Reset();
			}
			catch (EngineException)
			{
			}
		}

		private string GetCustomerClassificationCode(int type)
		{
			return CodeTables.GetOptionCode(type);
		}

		public ObjectList GetPackages()
		{
			return Results;
		}
		/// <summary>
		/// Returns the customer classification number, not address data.
		/// </summary>
		public int GetBillToAddress()
		{
			return customerType;
		}
		/// <summary>
		/// Returns the disclaimer text from the last transit response.
		/// </summary>
		public string GetShipFromAddress()
		{
			return disclaimer.q();
		}
		/// <summary>
		/// Returns the duty status label, "Dutiable" after Reset or the label mapped from the
		/// response's AutoDutyCode.
		/// </summary>
		public string GetShipToAddress()
		{
			return dutyStatus.q();
		}
		public int GetCredentials()
		{
			return maxRecords;
		}
		/// <summary>
		/// Returns the index of the selected rated shipment.
		/// </summary>
		public int IsCertified()
		{
			return selectedRate;
		}
		public string GetRawPayload()
		{
			return recipientCandidates.q();
		}
		public string GetAccessLicense()
		{
			return recipientCountryName.q();
		}
		public string GetCodAmount()
		{
			return recipientTown.q();
		}
		public int GetCodFundsCode()
		{
			return ServiceOption;
		}
		public string GetCurrencyCode()
		{
			return senderCandidates.q();
		}
		public string ShouldIncludeDetails()
		{
			return senderCountryName.q();
		}
		/// <summary>
		/// Returns the sender town, which the transit request writes as Town or PoliticalDivision3.
		/// </summary>
		public string GetResponseXml()
		{
			return senderTown.q();
		}
		public string GetRequestXml()
		{
			return pickupDate.q();
		}
		/// <summary>
		/// Returns the invoice value text, written as the MonetaryValue of InvoiceLineTotal.
		/// </summary>
		public string GetPickupType()
		{
			return invoiceValue.q();
		}
		/// <summary>
		/// Returns the shipment weight text used in the transit request's ShipmentWeight element.
		/// </summary>
		public string GetShipToName()
		{
			return shipmentWeight.q();
		}
		/// <summary>
		/// Returns the currency read from the first rated shipment, "USD" after Reset.
		/// </summary>
		public string GetShipToCity()
		{
			return rateCurrency.q();
		}

		/// <summary>
		/// Accepts only 0 to 3; for example 3 is stored and 4 throws. Setting it also stops
		/// GetShipToCountry from replacing the value.
		/// </summary>
		public void GetDestinationLabel(int type)
		{
			if (0 <= type && type < 4)
			{
				customerTypeSet = true;
				customerType = type;
			}
			else
			{
				throw new EngineException(528, "Customer Type is invalid.");
			}
		}

		/// <summary>
		/// Stores the count without checks; a value of 35 leaves MaximumListSize out of the transit
		/// request.
		/// </summary>
		public void GetContainerLabel(int count)
		{
			maxRecords = count;
		}

		/// <summary>
		/// Does nothing while Results is empty. Otherwise it records the index and fills each
		/// package's charges from that rated shipment.
		/// </summary>
		public void GetPackageLabel(int index)
		{
			if (Results.H() > 0)
			{
				selectedRate = index;
				for (int i = 0; i < Packages.H(); i++)
				{
					FillPackageCharges(index, i);
				}
			}
		}

		public void SetRecipientTown(string value)
		{
			recipientTown.SetText(value);
		}

		/// <summary>
		/// Accepts 0 or 40 to 60; for example 39 and 61 throw. A value of 0 makes the rate request
		/// ask to "Shop" and leave out the Service element.
		/// </summary>
		public void GetRegionLabel(int service)
		{
			if (service == 0 || (40 <= service && service <= 60))
			{
				ServiceOption = service;
			}
			else
			{
				throw new EngineException(528, "Service Type is invalid.");
			}
		}

		public void SetSenderTown(string value)
		{
			senderTown.SetText(value);
		}

		public void SetPickupDate(string value)
		{
			pickupDate.SetText(value);
		}

		public void SetInvoiceValue(string value)
		{
			invoiceValue.SetText(value);
		}

		public void SetShipmentWeight(string value)
		{
			shipmentWeight.SetText(value);
		}

		public void SetCurrencyCode2(string value)
		{
			rateCurrency.SetText(value);
		}

		/// <summary>
		/// Builds the response path prefix. For example, element "RateResponse" gives
		/// "/Envelope/Body/RateResponse/" when UseSoap is set, and "/RateResponse/" otherwise.
		/// </summary>
		private void BuildResponsePath(string element, TextBuffer path)
		{
			path.SetText(UseSoap ? "/Envelope/Body/" : "/");
			path.Append(element);
			path.Append("/");
		}

		private void FillPackageCharges(int rate, int package)
		{
			TextBuffer path = new TextBuffer();
			BuildResponsePath(UseSoap ? "RateResponse" : "RatingServiceSelectionResponse", path);
			int shipmentIndex = T(path.q(), "RatedShipment", rate + 1) - 1;
			int packageIndex = d(path.q(), shipmentIndex + 1, "RatedPackage", package + 1) - 1;
			ExportRecord record = (ExportRecord) Packages.Z(package);
			TextBuffer details = new TextBuffer();
			TraceLog.LT("/");
			record.FZ(j(path.q(), shipmentIndex, packageIndex, "/TotalCharges/MonetaryValue"));
			record.Fu(j(path.q(), shipmentIndex, packageIndex, "/TransportationCharges/MonetaryValue"));
			record.xd(j(path.q(), shipmentIndex, packageIndex, "/ServiceOptionsCharges/MonetaryValue"));
			I(path.q(), details, shipmentIndex + 1, packageIndex + 1);
			record.xM(details.q());
		}

		/// <summary>
		/// Reads a field of the rated shipment at the zero-based index, using the same add-one and
		/// subtract-one step as FillPackageCharges.
		/// </summary>
		private string GetRatedShipmentValue(string field, int index)
		{
			TextBuffer path = new TextBuffer();
			BuildResponsePath(UseSoap ? "RateResponse" : "RatingServiceSelectionResponse", path);
			return S(path.q(), T(path.q(), "RatedShipment", index + 1) - 1, field);
		}

		/// <summary>
		/// Field paths start with "/", so a field such as "/PickupDate" is joined to the response
		/// prefix.
		/// </summary>
		private string GetTransitValue(string field)
		{
			TextBuffer path = new TextBuffer();
			BuildResponsePath("TimeInTransitResponse", path);
			return MO(path.q(), field);
		}

		/// <summary>
		/// The path is fixed to the plain XML response layout and does not depend on UseSoap.
		/// </summary>
		public string GetShipToState()
		{
			return Fv("/RatingServiceSelectionResponse/RatedShipment/RatedShipmentWarning");
		}

		/// <summary>
		/// base.Reset runs first, then this class's defaults: "Dutiable", a list size of 35,
		/// invoice "0.00", weight "1.0", currency "USD" and negotiated rates on. Packages and
		/// Results are emptied.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			ShipToAddress.Fq();
			ShipFromAddress.Fq();
			customerType = 0;
			customerTypeSet = false;
			selectedRate = 0;
			includeNegotiatedRates = true;
			disclaimer.Clear();
			dutyStatus.SetText("Dutiable");
			maxRecords = 35;
			Packages.Clear();
			recipientCandidates.Clear();
			recipientCountryName.Clear();
			recipientTown.Clear();
			senderCandidates.Clear();
			senderCountryName.Clear();
			senderTown.Clear();
			pickupDate.Clear();
			invoiceValue.SetText("0.00");
			shipmentWeight.SetText("1.0");
			Results.Clear();
			SetCurrencyCode2("USD");
			verbalConfirmationName.Clear();
			verbalConfirmationPhone.Clear();
		}

		/// <summary>
		/// Sends the time-in-transit query. The steps are: write the request, check the server URL,
		/// send, check errors, copy normalized values back into the inputs, then turn each service
		/// summary into a Results entry.
		/// </summary>
		public void GetShipToPostalCode()
		{
			XmlRequestWriter writer = new XmlRequestWriter();
			TextBuffer candidates = new TextBuffer();

			Results.Clear();
			WriteRequestHeader(writer, "TimeInTransitRequest", "http://www.ups.com/XMLSchema/XOLTWS/tnt/v1.0");

			// Only the plain XML form carries a RequestAction; in SOAP form an empty string is
			// written.
			writer.n(UseSoap ? "" : "<RequestAction>TimeInTransit</RequestAction>\r\n");
			writer.n("<TransactionReference>\r\n");
			writer.n("<CustomerContext>TimeInTransit Request</CustomerContext>\r\n");
			writer.n("</TransactionReference>\r\n");
			writer.n("</Request>\r\n");

			// The SOAP form uses ShipFrom and ShipTo with Town and City. The plain form uses
			// TransitFrom and TransitTo, where PoliticalDivision3, 2 and 1 carry town, city and
			// state.
			if (UseSoap)
			{
				writer.n("<ShipFrom>\r\n");
				writer.n("<Address>\r\n");
				writer.Ev("Town", GetResponseXml());
				writer.Ev("City", ShipFromAddress.FM());
				writer.Ev("StateProvinceCode", ShipFromAddress.FL());
				writer.K("CountryCode", ShipFromAddress.FE(), true);
				writer.Ev("PostalCode", ShipFromAddress.FF());
				writer.n("</Address>\r\n");
				writer.n("</ShipFrom>\r\n");
				writer.n("<ShipTo>\r\n");
				writer.n("<Address>\r\n");
				writer.Ev("Town", GetCodAmount());
				writer.Ev("City", ShipToAddress.FM());
				writer.Ev("StateProvinceCode", ShipToAddress.FL());
				writer.K("CountryCode", ShipToAddress.FE(), true);
				writer.Ev("PostalCode", ShipToAddress.FF());
				if (ShipToAddress.Fu())
				{
					writer.n("<ResidentialAddressIndicator/>\r\n");
				}
				writer.n("</Address>\r\n");
				writer.n("</ShipTo>\r\n");
				writer.n("<Pickup>\r\n");
				// In SOAP form the pickup date is written as stored. Only the plain form goes
				// through WritePickupDate, which fills in today's date when the date is empty.
				writer.n("Date", pickupDate, true);
				writer.n("</Pickup>\r\n");
			}
			else
			{
				writer.n("<TransitFrom>\r\n");
				writer.n("<AddressArtifactFormat>\r\n");
				writer.Ev("PoliticalDivision3", GetResponseXml());
				writer.Ev("PoliticalDivision2", ShipFromAddress.FM());
				writer.Ev("PoliticalDivision1", ShipFromAddress.FL());
				writer.K("CountryCode", ShipFromAddress.FE(), true);
				writer.Ev("PostcodePrimaryLow", ShipFromAddress.FF());

				writer.n("</AddressArtifactFormat>\r\n");
				writer.n("</TransitFrom>\r\n");
				writer.n("<TransitTo>\r\n");
				writer.n("<AddressArtifactFormat>\r\n");
				writer.Ev("PoliticalDivision3", GetCodAmount());
				writer.Ev("PoliticalDivision2", ShipToAddress.FM());
				writer.Ev("PoliticalDivision1", ShipToAddress.FL());
				writer.K("CountryCode", ShipToAddress.FE(), true);
				writer.Ev("PostcodePrimaryLow", ShipToAddress.FF());

				if (ShipToAddress.Fu())
				{
					writer.n("<ResidentialAddressIndicator/>\r\n");
				}
				writer.n("</AddressArtifactFormat>\r\n");
				writer.n("</TransitTo>\r\n");
			}
			writer.n("<ShipmentWeight>\r\n");
			writer.n("<UnitOfMeasurement>\r\n");
			writer.Ev("Code", GetWeightUnit());
			writer.n("</UnitOfMeasurement>\r\n");
			writer.Ev("Weight", GetShipToName());
			writer.n("</ShipmentWeight>\r\n");
			writer.n("<InvoiceLineTotal>\r\n");
			writer.Ev("CurrencyCode", base.GetCurrencyCode());
			writer.Ev("MonetaryValue", GetPickupType());
			writer.n("</InvoiceLineTotal>\r\n");

			if (!UseSoap)
			{
				WritePickupDate(writer);
			}

			if (IncludeDetails)
			{
				writer.n("<DocumentsOnlyIndicator/>\r\n");
			}

			// GetCredentials returns maxRecords, so this compares the list size with its default
			// of 35.
			if (GetCredentials() != 35)
			{
				writer.EH("MaximumListSize", maxRecords);
			}

			// Saturday delivery information is requested only in SOAP form and only when the
			// FlagValues.aux bit is set in SpecialServices.
			if (UseSoap && (SpecialServices & FlagValues.aux) != 0L)
			{
				writer.n("<SaturdayDeliveryInfoRequestIndicator/>\r\n");
			}

			WriteRequestFooter(writer, "TimeInTransitRequest");
			// The server URL must contain "TimeInTransit", case ignored; otherwise error 102 is
			// thrown before anything is sent.
			TextBuffer serverUrl = new TextBuffer();
			serverUrl.SetText(Credentials.GetCookiePath());
			if (!serverUrl.ContainsIgnoreCase("TimeInTransit"))
				throw new EngineException(102, "Invalid server URL.");

			ProcessRequest(writer.q());
			ParseErrors(UseSoap ? "/Envelope/Body/Fault/detail/Errors/" : "/TimeInTransitResponse/Response/");
			// Values from the response overwrite the request inputs (pickup date, towns,
			// addresses, country names, weight), so a later call sends the values the server
			// returned.
			SetPickupDate(GetTransitValue("/PickupDate"));

			if (UseSoap)
			{
				SetSenderTown(GetTransitValue("/ShipFrom/Address/Town"));
				ShipFromAddress.Fr(GetTransitValue("/ShipFrom/Address/City"));
				ShipFromAddress.Fv(GetTransitValue("/ShipFrom/Address/StateProvinceCode"));
				ShipFromAddress.Fq(GetTransitValue("/ShipFrom/Address/CountryCode"));
				senderCountryName.SetText(GetTransitValue("/ShipFrom/Address/Country"));
				ShipFromAddress.Fy(GetTransitValue("/ShipFrom/Address/PostalCode"));
				SetRecipientTown(GetTransitValue("/ShipTo/Address/Town"));
				ShipToAddress.Fr(GetTransitValue("/ShipTo/Address/City"));
				ShipToAddress.Fv(GetTransitValue("/ShipTo/Address/StateProvinceCode"));
				ShipToAddress.Fq(GetTransitValue("/ShipTo/Address/CountryCode"));
				recipientCountryName.SetText(GetTransitValue("/ShipTo/Address/Country"));
				ShipToAddress.Fy(GetTransitValue("/ShipTo/Address/PostalCode"));
				SetShipmentWeight(GetTransitValue("/ShipmentWeight/Weight"));
			}
			else
			{
				SetSenderTown(GetTransitValue("/TransitFrom/AddressArtifactFormat/PoliticalDivision3"));
				ShipFromAddress.Fr(GetTransitValue("/TransitFrom/AddressArtifactFormat/PoliticalDivision2"));
				ShipFromAddress.Fv(GetTransitValue("/TransitFrom/AddressArtifactFormat/PoliticalDivision1"));
				ShipFromAddress.Fq(GetTransitValue("/TransitFrom/AddressArtifactFormat/CountryCode"));
				senderCountryName.SetText(GetTransitValue("/TransitFrom/AddressArtifactFormat/Country"));
				ShipFromAddress.Fy(GetTransitValue("/TransitFrom/AddressArtifactFormat/PostcodePrimaryLow"));
				SetRecipientTown(GetTransitValue("/TransitTo/AddressArtifactFormat/PoliticalDivision3"));
				ShipToAddress.Fr(GetTransitValue("/TransitTo/AddressArtifactFormat/PoliticalDivision2"));
				ShipToAddress.Fv(GetTransitValue("/TransitTo/AddressArtifactFormat/PoliticalDivision1"));
				ShipToAddress.Fq(GetTransitValue("/TransitTo/AddressArtifactFormat/CountryCode"));
				recipientCountryName.SetText(GetTransitValue("/TransitTo/AddressArtifactFormat/Country"));
				ShipToAddress.Fy(GetTransitValue("/TransitTo/AddressArtifactFormat/PostcodePrimaryLow"));
				SetShipmentWeight(GetTransitValue("/ShipmentWeight/Weight"));
			}

			// MaximumListSize replaces maxRecords only when Lv of its text is positive; int.Parse
			// throws if that text is not a number.
			if (Lv(GetTransitValue("/MaximumListSize")) > 0)
			{
				GetContainerLabel(int.Parse(GetTransitValue("/MaximumListSize")));
			}
			disclaimer.SetText(GetTransitValue("/Disclaimer"));

			// Codes "01" to "09" each map to a label. Any other code leaves dutyStatus as it was,
			// which is "Dutiable" after Reset. The response value is read again for each
			// comparison.
			if (I(GetTransitValue("/AutoDutyCode"), "01") == 0)
			{
				dutyStatus.SetText("Dutiable");
			}
			else if (I(GetTransitValue("/AutoDutyCode"), "02") == 0)
			{
				dutyStatus.SetText("Non-Dutiable");
			}
			else if (I(GetTransitValue("/AutoDutyCode"), "03") == 0)
			{
				dutyStatus.SetText("Low-value");
			}
			else if (I(GetTransitValue("/AutoDutyCode"), "04") == 0)
			{
				dutyStatus.SetText("Courier Remission");
			}
			else if (I(GetTransitValue("/AutoDutyCode"), "05") == 0)
			{
				dutyStatus.SetText("Gift");
			}
			else if (I(GetTransitValue("/AutoDutyCode"), "06") == 0)
			{
				dutyStatus.SetText("Military");
			}
			else if (I(GetTransitValue("/AutoDutyCode"), "07") == 0)
			{
				dutyStatus.SetText("Exception");
			}
			else if (I(GetTransitValue("/AutoDutyCode"), "08") == 0)
			{
				dutyStatus.SetText("Line Release");
			}
			else if (I(GetTransitValue("/AutoDutyCode"), "09") == 0)
			{
				dutyStatus.SetText("Section 321 Low Value");
			}

			// The ship-to candidate list goes into recipientCandidates and the ship-from list into
			// senderCandidates. The buffer is emptied before each list is read, and an
			// EngineException from MF is ignored, so whatever text the buffer then holds is
			// stored.
			if (UseSoap)
			{
				int responseCount = MM("/Envelope/Body/TimeInTransitResponse", "CandidateResponse");
				if (responseCount > 0)
				{
					int candidateCount = MM("/Envelope/Body/TimeInTransitResponse/CandidateResponse/ShipToList", "Candidate");
					if (candidateCount > 0)
					{
						candidates.SetText("");
						try
						{
							MF("/Envelope/Body/TimeInTransitResponse/CandidateResponse/ShipToList/", candidates);
						}
						catch (EngineException)
						{
						}
						recipientCandidates.SetText(candidates.q());
					}

					candidateCount = MM("/Envelope/Body/TimeInTransitResponse/CandidateResponse/ShipFromList", "Candidate");
					if (candidateCount > 0)
					{
						candidates.SetText("");
						try
						{
							MF("/Envelope/Body/TimeInTransitResponse/CandidateResponse/ShipFromList/", candidates);
						}
						catch (EngineException)
						{
						}
						senderCandidates.SetText(candidates.q());
					}
				}
			}
			else
			{
				int candidateCount = MM("/TimeInTransitResponse/TransitToList", "Candidate");
				if (candidateCount > 0)
				{
					candidates.SetText("");
					try
					{
						MF("/TimeInTransitResponse/TransitToList/", candidates);
					}
					catch (EngineException)
					{
					}
					recipientCandidates.SetText(candidates.q());
				}

				candidateCount = MM("/TimeInTransitResponse/TransitFromList", "Candidate");
				if (candidateCount > 0)
				{
					candidates.SetText("");
					try
					{
						MF("/TimeInTransitResponse/TransitFromList/", candidates);
					}
					catch (EngineException)
					{
					}
					senderCandidates.SetText(candidates.q());
				}
			}

			// Each ServiceSummary becomes one CommodityLine appended to Results, in response
			// order.
			TextBuffer summaryPath = new TextBuffer();

			BuildResponsePath("TimeInTransitResponse/TransitResponse", summaryPath);
			int count = MM(summaryPath.q(), "ServiceSummary");
			for (int i = 0; i < count; i++)
			{
				TextBuffer number = new TextBuffer();
				CommodityLine service = new CommodityLine();

				service.xv(GetServiceCode(GetServiceSummaryValue("/Service/Code", i)));
				service.xy(GetServiceSummaryValue("/Service/Description", i));

				// In SOAP form the guaranteed flag is "True" or "False", depending on TraceLog.LK
				// for the indexed GuaranteedIndicator path. The plain form stores the Guaranteed
				// description text instead.
				if (UseSoap)
				{
					TextBuffer indicatorPath = new TextBuffer();
					indicatorPath.SetText(summaryPath.q());
					indicatorPath.Append("[");
					indicatorPath.AppendNumber(T(summaryPath.q(), "ServiceSummary", i + 1));
					indicatorPath.Append("]/GuaranteedIndicator");
					if (TraceLog.LK(indicatorPath.q()))
					{
						service.FS("True");
					}
					else
					{
						service.FS("False");
					}
				}
				else
				{
					service.FS(GetServiceSummaryValue("/Guaranteed/Description", i));
				}
				service.FI(GetServiceSummaryValue("/EstimatedArrival/CustomerCenterCutoff", i));
				// The business-days element name differs between the forms. The day counts are
				// converted with ToInt before they are stored.
				number.SetText(GetServiceSummaryValue(UseSoap ? "/EstimatedArrival/BusinessDaysInTransit" : "/EstimatedArrival/BusinessTransitDays", i));
				service.FH(number.ToInt());
				service.xI(GetServiceSummaryValue("/EstimatedArrival/TotalTransitDays", i));
				number.SetText(GetServiceSummaryValue("/EstimatedArrival/RestDays", i));
				service.xq(number.ToInt());
				number.SetText(GetServiceSummaryValue("/EstimatedArrival/HolidayCount", i));
				service.FP(number.ToInt());
				number.SetText(GetServiceSummaryValue("/EstimatedArrival/DelayCount", i));
				service.FK(number.ToInt());
				service.FT(GetServiceSummaryValue("/EstimatedArrival/DayOfWeek", i));
				service.Fn(GetServiceSummaryValue(UseSoap? "/EstimatedArrival/Arrival/Date" : "/EstimatedArrival/Date", i));
				service.Fj(GetServiceSummaryValue(UseSoap? "/EstimatedArrival/Arrival/Time" : "/EstimatedArrival/Time", i));
				service.xH(GetServiceSummaryValue(UseSoap ? "/EstimatedArrival/Pickup/Date" : "/EstimatedArrival/PickupDate", i));
				service.xd(GetServiceSummaryValue(UseSoap ? "/EstimatedArrival/Pickup/Time" : "/EstimatedArrival/PickupTime", i));
				Results.Add(service);
			}
		}

		private string GetServiceSummaryValue(string field, int index)
		{
			TextBuffer path = new TextBuffer();
			BuildResponsePath("TimeInTransitResponse/TransitResponse", path);
			return S(path.q(), T(path.q(), "ServiceSummary", index + 1) - 1, field);
		}

		/// <summary>
		/// An empty pickup date, as Lv judges it, is replaced by today's local date in yyyyMMdd
		/// form. The date is stored in pickupDate, so it also remains for later calls.
		/// </summary>
		private void WritePickupDate(XmlRequestWriter writer)
		{
			if (Lv(GetRequestXml()) == 0)
			{
				SetPickupDate(System.DateTime.Now.ToString("yyyyMMdd"));
			}
			writer.Eq("PickupDate", false);
			writer.n(GetRequestXml());
			writer.xI("PickupDate");
		}

		/// <summary>
		/// Sends the rate query and rebuilds Results from the rated shipments in the response.
		/// </summary>
		public void GetShipToCountry()
		{
			XmlRequestWriter writer = new XmlRequestWriter();

			Results.Clear();
			WriteRequestHeader(writer, UseSoap ? "RateRequest" : "RatingServiceSelectionRequest", "http://www.ups.com/XMLSchema/XOLTWS/Rate/v1.1");
			writer.xb("TransactionReference");
			writer.Ev("CustomerContext", "Rate Request");
			writer.xI("TransactionReference");
			writer.n(UseSoap ? "" : "<RequestAction>Rate</RequestAction>\r\n");
			// A ServiceOption of 0 asks for every service ("Shop"); any other value rates only
			// that service.
			writer.Ev("RequestOption", GetCodFundsCode() == 0 ? "Shop" : "Rate");
			writer.xI("Request");
			writer.xb("PickupType");
			writer.Ev("Code", base.GetRegionLabel(base.GetPickupType()));
			writer.xI("PickupType");
			writer.xb("CustomerClassification");
			int count;
			// When customerType was not set explicitly, it is derived again on each call:
			// PickupType 0 gives 1, PickupType 2 to 5 gives 2, and anything else gives 0.
			if (!customerTypeSet)
			{
				if (PickupType == 0)
				{
					customerType = 1;
				}
				else if (PickupType == 2 || PickupType == 3 || PickupType == 4 || PickupType == 5)
				{
					customerType = 2;
				}
				else
				{
					customerType = 0;
				}
			}
			// If the bill-to address has no city, state or postal code by Lv, the ship-from
			// address is used as the shipper address.
			if (Lv(BillToAddress.FM()) == 0 && Lv(BillToAddress.FL()) == 0 && Lv(BillToAddress.FF()) == 0)
			{
				BillToAddress = ShipFromAddress;
			}
			writer.Ev("Code", GetCustomerClassificationCode(GetBillToAddress()));
			writer.xI("CustomerClassification");
			writer.xb("Shipment");
			writer.xb("Shipper");
			writer.Ev("ShipperNumber", Credentials.GetValue());
			WriteAddress(writer, BillToAddress);
			writer.xI("Shipper");
			writer.xb("ShipTo");
			// Only ShipTo may carry the residential indicator; the Shipper and ShipFrom addresses
			// go through WriteAddress, which passes false.
			WriteAddressElement(writer, ShipToAddress, true);
			writer.xI("ShipTo");
			writer.xb("ShipFrom");
			WriteAddress(writer, ShipFromAddress);
			writer.xI("ShipFrom");
			if (GetCodFundsCode() != 0)
			{
				writer.xb("Service");
				writer.Ev("Code", GetServiceIdentifier(ServiceOption, ShipFromAddress.FE(), ShipToAddress.FE(), true));
				writer.Ev("Description", UpsRequest.GetServiceName(ServiceOption));
				writer.xI("Service");
			}
			if (base.ShouldIncludeDetails())
			{
				writer.xK(UseSoap ? "DocumentsOnlyIndicator" : "DocumentsOnly");
			}
			// NumOfPieces is the count of package records, each of which WritePackages writes out.
			count = Packages.H();
			writer.EH("NumOfPieces", count);
			WritePackages(writer);
			writer.xb("ShipmentServiceOptions");
			WriteShipmentServiceOptions(writer);
			writer.xI("ShipmentServiceOptions");
			if (includeNegotiatedRates)
			{
				writer.xb(UseSoap ? "ShipmentRatingOptions" : "RateInformation");
				writer.xK("NegotiatedRatesIndicator");
				writer.xI(UseSoap ? "ShipmentRatingOptions" : "RateInformation");
			}
			writer.xI("Shipment");
			WriteRequestFooter(writer, UseSoap ? "RateRequest" : "RatingServiceSelectionRequest");
			ProcessRequest(writer.q());
			ParseErrors(UseSoap ? "/Envelope/Body/Fault/detail/Errors/" : "/RatingServiceSelectionResponse/Response/");
			ParseRatedShipments();
		}

		/// <summary>
		/// Shipment-level COD is written with index -1, while WritePackages passes each package's
		/// own index.
		/// </summary>
		private void WriteShipmentServiceOptions(XmlRequestWriter writer)
		{
			WriteSpecialServices(writer);
			WriteCod(writer, -1);
		}

		/// <summary>
		/// Each RatedShipment becomes one CommodityLine. The service code is mapped using both
		/// country codes, and the name is taken from that code.
		/// </summary>
		private void ParseRatedShipments()
		{
			Results.Clear();
			TextBuffer path = new TextBuffer();

			BuildResponsePath(UseSoap ? "RateResponse" : "RatingServiceSelectionResponse", path);
			int count = MM(path.q(), "RatedShipment");
			for (int i = 0; i < count; i++)
			{
				CommodityLine rate = new CommodityLine();
				rate.xv(GetServiceCodeForCountry(GetRatedShipmentValue("/Service/Code", i), ShipFromAddress.FE(), ShipToAddress.FE(), true));
				rate.xy(GetServiceName(rate.xF()));
				rate.xM(GetRatedShipmentValue("/TransportationCharges/MonetaryValue", i));
				rate.xF(GetRatedShipmentValue("/ServiceOptionsCharges/MonetaryValue", i));
				rate.xE(GetRatedShipmentValue("/TotalCharges/MonetaryValue", i));
				// The SOAP and plain forms read negotiated totals and delivery timing from
				// different paths.
				rate.Fr(GetRatedShipmentValue(UseSoap ? "/NegotiatedRateCharges/TotalCharge/MonetaryValue" : "/NegotiatedRates/NetSummaryCharges/GrandTotal/MonetaryValue", i));
				rate.Fj(GetRatedShipmentValue(UseSoap ? "/GuaranteedDelivery/DeliveryByTime" : "/ScheduledDeliveryTime", i));
				rate.xI(GetRatedShipmentValue(UseSoap ? "/GuaranteedDelivery/BusinessDaysInTransit" : "/GuaranteedDaysToDelivery", i));
				Results.Add(rate);
			}
			// The rate currency comes from the first shipment's transportation charges. With no
			// rated shipments it keeps its previous value.
			if (count > 0)
			{
				SetCurrencyCode2(GetRatedShipmentValue("/TransportationCharges/CurrencyCode", 0));
			}
		}

		private void WriteAddress(XmlRequestWriter writer, AddressData address)
		{
			WriteAddressElement(writer, address, false);
		}

		/// <summary>
		/// City and CountryCode go through K with true, while state and postal code go through Ev.
		/// The residential indicator is added only when residential is true and address.Fu() is
		/// true.
		/// </summary>
		private void WriteAddressElement(XmlRequestWriter writer, AddressData address, bool residential)
		{
			writer.xb("Address");
			writer.K("City", address.FM(), true);
			writer.Ev("StateProvinceCode", address.FL());
			writer.Ev("PostalCode", address.FF());
			writer.K("CountryCode", address.FE(), true);
			if (residential && address.Fu())
			{
				writer.n("<ResidentialAddressIndicator/>\r\n");
			}
			writer.xI("Address");
		}

		/// <summary>
		/// Writes one Package element per package record, in list order.
		/// </summary>
		private void WritePackages(XmlRequestWriter writer)
		{
			for (int i = 0; i < Packages.H(); i++)
			{
				ExportRecord package = (ExportRecord) Packages.Z(i);
				writer.xb("Package");
				writer.xb("PackagingType");
				writer.K("Code", GetTypeLabel(package.FilingType()), true);
				writer.K("Description", GetCodeLabel(package.FilingType()), true);
				writer.xI("PackagingType");
				// Dimensions are written only when all three measures are positive. The unit is
				// "IN" when the weight unit compares equal to "LBS", and "CM" for anything else.
				if (package.LineCount() > 0 && package.Priority() > 0 && package.VersionNumber() > 0)
				{
					writer.xb("Dimensions");
					writer.xb("UnitOfMeasurement");
					string unit = "";
					if (I(GetWeightUnit(), "LBS") == 0)
					{
						unit = "IN";
					}
					else
					{
						unit = "CM";
					}
					writer.Ev("Code", unit);
					writer.xI("UnitOfMeasurement");
					writer.EH("Length", package.LineCount());
					writer.EH("Width", package.Priority());
					writer.EH("Height", package.VersionNumber());
					writer.xI("Dimensions");
				}
				// Packages whose FilingType is 2 get no PackageWeight element.
				if (package.FilingType() != 2)
				{
					writer.xb("PackageWeight");
					writer.xb("UnitOfMeasurement");
					writer.Ev("Code", GetWeightUnit());
					writer.xI("UnitOfMeasurement");
					writer.K("Weight", package.DefaultFormat(), true);
					writer.xI("PackageWeight");
				}
				// The flag value 16 adds LargePackageIndicator before the service options, and 64
				// adds AdditionalHandling after them.
				long flags = package.ValueAmount();
				if ((flags & 16L) != 0L)
				{
					writer.xK("LargePackageIndicator");
				}
				writer.xb("PackageServiceOptions");
				// A value given with SubmitCount 0 is written as DeclaredValue in SOAP form and as
				// InsuredValue in plain form; with SubmitCount 1 it is written as
				// ShipperDeclaredValue in both forms. The SOAP form marks verbal confirmation with
				// an indicator only, while the plain form sends the name and phone. Both are
				// needed in either form.
				if (UseSoap)
				{
					if (package.ItemCount() != 0)
					{
						writer.xb("DeliveryConfirmation");
						writer.Ev("DCISType", GetPickupLabel(package.ItemCount()));
						writer.xI("DeliveryConfirmation");
					}
					if (Lv(package.Fx()) > 0 && Z(package.Fx(), 2) != 0d)
					{
						WriteCod(writer, i);
					}
					if (Lv(package.Destination()) > 0 && Z(package.Destination(), 2) != 0d && package.SubmitCount() == 0)
					{
						writer.xb("DeclaredValue");
						writer.Ev("CurrencyCode", base.GetCurrencyCode());
						writer.Ev("MonetaryValue", package.Destination());
						writer.xI("DeclaredValue");
					}
					if (Lv(package.Destination()) > 0 && Z(package.Destination(), 2) != 0d && package.SubmitCount() == 1)
					{
						writer.xb("ShipperDeclaredValue");
						writer.Ev("CurrencyCode", base.GetCurrencyCode());
						writer.Ev("MonetaryValue", package.Destination());
						writer.xI("ShipperDeclaredValue");
					}
					if (Lv(verbalConfirmationName.q()) > 0 && Lv(verbalConfirmationPhone.q()) > 0)
					{
						writer.xK("VerbalConfirmationIndicator");
					}
				}
				else
				{
					if (Lv(package.Destination()) > 0 && Z(package.Destination(), 2) != 0d && package.SubmitCount() == 0)
					{
						writer.xb("InsuredValue");
						writer.Ev("CurrencyCode", base.GetCurrencyCode());
						writer.Ev("MonetaryValue", package.Destination());
						writer.xI("InsuredValue");
					}
					if (Lv(package.Fx()) > 0 && Z(package.Fx(), 2) != 0d)
					{
						WriteCod(writer, i);
					}
					if (package.ItemCount() != 0)
					{
						writer.xb("DeliveryConfirmation");
						writer.Ev("DCISType", GetPickupLabel(package.ItemCount()));
						writer.xI("DeliveryConfirmation");
					}
					if (Lv(package.Destination()) > 0 && Z(package.Destination(), 2) != 0d && package.SubmitCount() == 1)
					{
						writer.xb("ShipperDeclaredValue");
						writer.Ev("CurrencyCode", base.GetCurrencyCode());
						writer.Ev("MonetaryValue", package.Destination());
						writer.xI("ShipperDeclaredValue");
					}
					if (Lv(verbalConfirmationName.q()) > 0 && Lv(verbalConfirmationPhone.q()) > 0)
					{
						writer.xb("VerbalConfirmation");
						writer.Ev("Name", verbalConfirmationName.q());
						writer.Ev("PhoneNumber", verbalConfirmationPhone.q());
						writer.xI("VerbalConfirmation");
					}
				}
				writer.xI("PackageServiceOptions");
				if ((flags & 64L) != 0L)
				{
					writer.xK("AdditionalHandling");
				}
				writer.xI("Package");
			}
		}

		/// <summary>
		/// Handles the named settings. When reader.y() is true it returns the current value as
		/// text; otherwise it stores the reader's value and returns "". RatesWarning,
		/// SenderCountryName, RecipientCountryName and RateCurrency can only be read, so a set on
		/// them just returns "". Unknown names go to base.Resolve.
		/// </summary>
		protected internal override string Resolve(FieldReader reader)
		{
			ExportRecord package;
			if (reader.A("RatesWarning"))
			{
				if (reader.y())
				{
					return GetShipToState();
				}
			}
			else if (reader.A("CurrencyCode"))
			{
				if (reader.y())
				{
					return base.GetCurrencyCode();
				}
				SetCurrencyCode(reader.d());
			}
			else if (reader.A("WeightUnit"))
			{
				if (reader.y())
				{
					return GetWeightUnit();
				}
				SetWeightUnit(reader.d());
			}
			else if (reader.A("Documents"))
			{
				if (reader.y())
				{
					return (IncludeDetails ? "True" : "False");
				}
				IncludeDetails = reader.I();
			}
			else if (reader.A("MaxRecords"))
			{
				if (reader.y())
				{
					return "" + maxRecords;
				}
				maxRecords = reader.K();
			}
			else if (reader.A("SenderTown"))
			{
				if (reader.y())
				{
					return senderTown.q();
				}
				senderTown.SetText(reader.d());
			}
			else if (reader.A("RecipientTown"))
			{
				if (reader.y())
				{
					return recipientTown.q();
				}
				recipientTown.SetText(reader.d());
			}
			else if (reader.A("SenderCountryName"))
			{
				if (reader.y())
				{
					return ShouldIncludeDetails();
				}
			}
			else if (reader.A("RecipientCountryName"))
			{
				if (reader.y())
				{
					return GetAccessLicense();
				}
			}
			else if (reader.A("IncludeNegotiatedRates"))
			{
				if (reader.y())
				{
					// Concatenating the bool gives "True" or "False", the same text the Documents
					// setting returns.
					return "" + includeNegotiatedRates;
				}
				includeNegotiatedRates = reader.I();
			}
			else if (reader.A("RateCurrency"))
			{
				if (reader.y())
				{
					return GetShipToCity();
				}
			}
			else if (reader.A("PackageDeclaredValueType"))
			{
				package = (ExportRecord) Packages.Z(reader.v());
				// Reads or sets the package selected by reader.v() from Packages.
				if (reader.y())
				{
					return "" + package.SubmitCount();
				}
				package.Fn(reader.K());
			}
			else if (reader.A("VerbalConfirmationName"))
			{
				if (reader.y())
				{
					return verbalConfirmationName.q();
				}
				verbalConfirmationName.SetText(reader.d());
			}
			else if (reader.A("VerbalConfirmationPhone"))
			{
				if (reader.y())
				{
					return verbalConfirmationPhone.q();
				}
				verbalConfirmationPhone.SetText(reader.d());
			}
			else
			{
				return base.Resolve(reader);
			}

			return "";
		}
	}
}
