/*
 * Builds a freight shipment request from properties held on this object and its base class, sends
 * it, and reads the results back into the same properties. Callers get and set values by name
 * through Resolve. GetShipToAddress does the round trip: it checks the account credential, writes
 * each Shipment section into one XmlRequestWriter in a fixed order, then calls ProcessRequest,
 * ParseFaultErrors and ParseResponse. bolNumber and shipmentNumber are both request inputs and
 * response outputs, so after a call they hold the returned values until Reset runs.
 */
using System;

namespace MimeCore
{
	/// <summary>
	/// Holds the freight-only fields. The reference, document and commodity lists live in the base
	/// class and are cast to ReferenceCode, ParcelOptions and CommodityItem where they are read.
	/// </summary>
	sealed internal class FreightShipment : RateRequestBuilder
	{
		/// <summary>
		/// Set through the BarCodeReference property; when true, only the first reference written
		/// by WriteReferences gets a BarCodeIndicator.
		/// </summary>
		bool barCodeReference;
		
		/// <summary>
		/// Set by the constructor only when the owner implements IShipErrorNotifier; otherwise it
		/// stays null.
		/// </summary>
		internal IShipErrorNotifier apiContext;
        
		/// <summary>
		/// Written into ExistingShipmentID when non-empty, and overwritten with the BOLID from each
		/// response; GetPackages returns it.
		/// </summary>
		TextBuffer bolNumber = new TextBuffer();
		/// <summary>
		/// Used the same two ways as bolNumber: it is sent as ShipmentNumber when non-empty,
		/// replaced from the response's ShipmentNumber, and returned by GetShipFromAddress.
		/// </summary>
		TextBuffer shipmentNumber = new TextBuffer();
		/// <summary>
		/// Supplies the PickupRequest contact; WritePickupRequest writes nothing unless this
		/// object's phone value passes the Lv check.
		/// </summary>
		Address2 requester = new Address2();
        
		NoteRecord notes = new NoteRecord();
		TextBuffer handlingInstructions = new TextBuffer();
		TextBuffer deliveryInstructions = new TextBuffer();
		TextBuffer pickupInstructions = new TextBuffer();
		TextBuffer specialInstructions = new TextBuffer();
		/// <summary>
		/// Resolve has no setter branch for this field, so only ParseResponse fills it.
		/// </summary>
		TextBuffer pickupConfirmationNumber = new TextBuffer();
		TextBuffer pickupEarliestTime = new TextBuffer();
		TextBuffer pickupLatestTime = new TextBuffer();
        
		public FreightShipment(object owner, object context) : base(owner, context)
		{
			if (owner is IShipErrorNotifier)
			{
				apiContext = (IShipErrorNotifier)owner;
			}
			
			// Reset is called so a new object starts from the same defaults as a reset one. An
			// EngineException from Reset is swallowed, so construction still succeeds with the
			// field initializers in place.
			try
			{
				this.Reset();
			}
			catch (EngineException)
			{}
		}
		
		public string GetPackages()
		{
			// Returns the BOL number, which after GetShipToAddress is the BOLID read from the
			// response.
			return this.bolNumber.q();
		}
		
		public Address2 GetBillToAddress()
		{
			return requester;
		}
		
		public void SetRequester(Address2 value)
		{
			// Replaces the reference, so the caller's Address2 object is the one that Reset later
			// clears and WritePickupRequest reads.
			requester = value;
		}
		
		// Service code (notice it is an integer not a string).
		public void GetServiceLabel(int value)
		{
			// Stores the integer that GetShipToAddress later translates with
			// CodeTables.GetServiceCode; only 0 and 1 map to a code.
			ServiceOption = value;
		}
		
		public string GetShipFromAddress()
		{
			// Returns shipmentNumber, which ParseResponse sets from the response's ShipmentNumber.
			return this.shipmentNumber.q();
		}
		
		//--------------------------------------------------------------------------------
		
		public override void Reset()
		{
			//
			// This method clears the object and sets the properties to their defaults.
			base.defaultBilling.Clear();
			// The base reference and document lists are emptied as well, so Reset drops requested
			// references and documents, not just the freight text fields.
			base.secondaryAddress.Clear();
			
			this.bolNumber.SetText(""); // BOL ID
			this.shipmentNumber.SetText(""); // ExistingShipmentId
			this.handlingInstructions.SetText(""); // HandlingInstructions
			this.deliveryInstructions.SetText(""); // DeliveryInstructions
			this.pickupInstructions.SetText(""); // PickupInstructions
			this.specialInstructions.SetText(""); // SpecialInstructions
			this.pickupConfirmationNumber.SetText(""); // PickupRequestConfirmationNumber
			this.pickupEarliestTime.SetText(""); // PickupEarliestTime
			this.pickupLatestTime.SetText(""); // PickupLatestTime
			this.requester.ClearAll(); // PickupRequester
			
			barCodeReference = false;
			
			// The base Reset runs last, after this class's own fields are cleared.
			base.Reset();
		}
		
		//--------------------------------------------------------------------------------
		
		public void GetShipToAddress()
		{
			// Builds the FreightShip request, submits it and reads the response.
			XmlRequestWriter xml_string = new XmlRequestWriter();
			
			// The check runs before any XML is written, so a missing account raises
			// EngineException 528 and no request goes out. The same Credentials.FL() value is
			// written as ShipperNumber in WriteParties.
			if (this.Lv(((UpsRequest)this).Credentials.FL()) == 0)
			{
				// Account Number is required.
				throw new EngineException(528, "The Account Number is required.");
			}
			
			this.WriteRequestHeader(xml_string, "FreightShipRequest", "http://www.ups.com/XMLSchema/XOLTWS/FreightShip/v1.0");
			
			// Request
			xml_string.Ev("RequestOption", this.GetRequestOption());
			// RequestOption belongs inside Request, so it must be written before the literal
			// closing tag on this line and before Shipment begins.
			xml_string.n("</Request>");
			
			// Shipment
			xml_string.xb("Shipment");
			
			// Each call appends to the same writer, so this sequence fixes the order of the
			// elements inside Shipment; moving a call moves its element.
			this.WriteParties(xml_string);
			this.WritePaymentInfo(xml_string);
			
			//Service
			xml_string.xb("Service");
			xml_string.Ev("Code", CodeTables.GetServiceCode(ServiceOption));
			xml_string.xI("Service");
			
			this.WriteHandlingUnits(xml_string);
			this.WriteExistingShipment(xml_string);
			this.WriteInstructions(xml_string);
			// False here marks the Shipment copy of the commodities; WritePackingList writes its
			// own copy with true.
			this.WriteCommodities(xml_string, false);
			this.WriteReferences(xml_string);
			this.WriteServiceOptions(xml_string);
			this.WritePickupRequest(xml_string);
			this.WriteDocuments(xml_string);
			
			xml_string.xI("Shipment");
			this.WriteRequestFooter(xml_string, "FreightShipRequest");
			
			// Faults are parsed before results. If ParseFaultErrors throws, ParseResponse never
			// runs and the output fields keep their previous values.
			this.ProcessRequest(xml_string.q()); // Set this base property.
			
			this.ParseFaultErrors();
			this.ParseResponse();
		}
		
		//--------------------------------------------------------------------------------
		
		private void ParseResponse()
		{
			// Parses the response to a FreightShip request. It gathers both
			// general alert messages and the shipment results.
			
			// Clean up the properties set in other methods
			rateItems.Clear();
			// Clearing first means a value missing from this response is not left over from an
			// earlier call.
			this.totalCharge.Clear();
			this.billableWeight.Clear();
			dimensionalWeight.Clear();
			this.bolNumber.Clear();
			this.shipmentNumber.Clear();
			
			//Get the Response alerts
			int i = 1;
			TextBuffer altCode = new TextBuffer();
            // Alerts are numbered from 1 in the XPath but passed to S as i - 1, so the first pass
            // builds Alert[1] and reads index 0. The loop stops at the first i for which
            // TraceLog.LT throws EngineException.
            while (true)
            {
                // Construct an XPath for the next Alert.
                altCode.SetText("/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/common:Response/common:Alert[");
                altCode.AppendNumber(i);
                altCode.Append("]");

                try
                {
                    TraceLog.LT(altCode.q());
                }
                catch (EngineException)
                {
                    break;
                }

                // Add the results to the base warnings.
                base.Warnings.Append(
                    (i > 0 ? "\r\n" : "") +
                    "Code: [" + this.S("/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/common:Response/common:Alert", i - 1, "/common:Code") +
                    "]" +
                    " Description: [" + this.S("/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/common:Response/common:Alert", i - 1, "/common:Description"));

                i++;
            }
			
			// Get the Rate information.
			// We are saving it in a list of objects because it is a lightweight item - only
			// type, description, and charge.
			i = 1;
			// Uses the same numbering as the alert loop: Rate[i] in the path, i - 1 for S, and an
			// exit at the first EngineException from TraceLog.LT.
			while(true)
			{
				altCode.SetText("/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:Rate[");
				altCode.AppendNumber(i);
				altCode.Append("]");
				try
				{
					TraceLog.LT(altCode.q());
				}
				catch (EngineException)
				{
					break;
				}
				string sKeyString = this.S("/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:Rate", i - 1, "/freightShip:Type/freightShip:Code");
                // Returns -1 if the Code returned was not one of the known values
				int iType = CodeTables.FindSurchargeIndex(sKeyString);
				// The raw type code goes in through SetDescription, the readable text through
				// SetCode and the factor value through SetName. A code of LIFTGATE gets the text
				// "Liftgate Fee", while a code not in the list takes the response's own
				// Description.
				ServiceLabel uq = new ServiceLabel();
				uq.SetDescription(sKeyString);
                if (iType > -1)
                {
                    // Translates the returned type to its description
                    uq.SetCode(CodeTables.GetSurchargeDescription(iType));
                }
                else
                {
                    // In the case there is no translated value for the query
                    uq.SetCode(this.S("/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:Rate", i - 1, "/freightShip:Type/freightShip:Description"));
                }
				uq.SetName(this.S("/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:Rate", i - 1, "/freightShip:Factor/freightShip:Value"));
				
				// Add this object to the list.
				rateItems.Add(uq);

				i++;
			}
			
			String sPathBase1 = "/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:TotalShipmentCharge/freightShip:MonetaryValue";
			String sPathBase2 = "/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:BillableShipmentWeight/freightShip:Value";
			String sPathBase3 = "/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:DimensionalWeight/freightShip:Value";
			String sPathBase4 = "/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:BOLID";
			
			// Despite their names, these two paths read the shipment number and the pickup
			// confirmation number.
			String sBaseError1 = "/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:ShipmentNumber";
			String sBaseError2 = "/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:PickupRequestConfirmationNumber";
			
			// Each value is read once from its fixed path through Fv and replaces what was cleared
			// above.
			this.totalCharge.SetText(this.Fv(sPathBase1));
			this.billableWeight.SetText(this.Fv(sPathBase2));
			dimensionalWeight.SetText(this.Fv(sPathBase3));
			this.bolNumber.SetText(this.Fv(sPathBase4));
			
			this.shipmentNumber.SetText(this.Fv(sBaseError1));
			// pickupConfirmationNumber is not in the clearing list above, but it is overwritten
			// here on every parse.
			this.pickupConfirmationNumber.SetText(this.Fv(sBaseError2));
			
			// Get the Document information. Loop through documents.
			String sBaseDocumentCode = "/soapenv:Envelope/soapenv:Body/freightShip:FreightShipResponse/freightShip:ShipmentResults/freightShip:Documents";
			TextBuffer xml_document = new TextBuffer();
            
            // Get the image information.
            i = 1;
			// Images are matched to requested documents by their Type/Code. The first
			// ParcelOptions that FindDocumentByCode finds receives the content, and an image with
			// no match is skipped.
			while (true)
			{
				altCode.SetText(sBaseDocumentCode);
				altCode.Append("/Image[");
				altCode.AppendNumber(i);
				altCode.Append("]"); // Construct the xpath to the document.
				try
				{
					TraceLog.LT(altCode.q());
				}
				catch (EngineException)
				{
					break;
				}
				
				TextBuffer xml_PathBase = new TextBuffer();
				TextBuffer sLabelType = new TextBuffer();
				
				// The image path is copied before altCode is extended, so Type/Code and
				// GraphicImage are both read under the same Image[i].
				xml_PathBase.SetText(altCode.q());
				
				// Get the code.
				xml_PathBase.Append("/Type/Code");
				sLabelType.SetText(this.Fv(xml_PathBase.q()));
				
				// Get the label or receipt content.
				altCode.Append("/GraphicImage");
				xml_document.SetText(this.Fv(altCode.q()));
				
				// Get the file type.
				int j = this.FindDocumentByCode(sLabelType.q());
				if (j >= 0)
				{
					ParcelOptions nx = (ParcelOptions)base.secondaryAddress.Z(j);
					// The content is decoded before WriteLabel takes its bytes. When the entry's
					// memo passes the Lv check, the same buffer also goes to Mv with that memo.
					xml_document.DecodeIfBase64();
					nx.WriteLabel(xml_document.GetBytes());
					
					if (this.Lv(nx.GetMemo()) > 0)
					{
						base.Mv(nx.GetMemo(), xml_document);
					}
				}
				
				i++;
			}
			
			// Get the form information.
			i = 1;
			// Forms use the same 1-based path numbering, but this loop ends with return, which is
			// also the end of ParseResponse.
			while (true)
			{
				altCode.SetText(sBaseDocumentCode);
				altCode.Append("/Forms[");
				altCode.AppendNumber(i);
				altCode.Append("]"); // Construct the xpath to the document.
				try
				{
					TraceLog.LT(altCode.q());
				}
				catch (EngineException)
				{
					return;
				}
				TextBuffer xml_temp = new TextBuffer();
				TextBuffer sLabelType = new TextBuffer();
				
				xml_temp.SetText(altCode.q());
				
				// Get the code.
				xml_temp.Append("/Type/Code");
				sLabelType.SetText(this.Fv(xml_temp.q()));
				
				// Get the label or receipt content.
				xml_temp.SetText(altCode.q());
				xml_temp.Append("/GraphicImage");
				xml_document.SetText(this.Fv(xml_temp.q()));
				
				if (this.I(sLabelType.q(), "02") == 0)
				{
					int j = this.FindDocumentByType(4);
					if (j >= 0)
					{
						ParcelOptions nx = (ParcelOptions)base.secondaryAddress.Z(j);
						xml_document.DecodeIfBase64();
						nx.WriteLabel(xml_document.GetBytes());
						
						if (this.Lv(nx.GetMemo()) > 0)
						{
							base.Mv(nx.GetMemo(), xml_document);
						}
					}
				}
				
				i++;
			}
		}
		
		//--------------------------------------------------------------------------------
		
		private void WritePickupRequest(XmlRequestWriter writer)
		{
			// The whole PickupRequest block depends on the requester's GetPhone value; if that
			// check fails, no pickup element is written even when pickup times are set.
			if (this.Lv(requester.GetPhone()) > 0)
			{
				writer.xb("PickupRequest");
				
				writer.xb("Requester");
				writer.n("<AttentionName>");
				writer.n(requester.GetFirstName());
				writer.n(" ");
				writer.n(requester.GetLastName());
				writer.n("</AttentionName>\r\n");
				writer.Ev("EMailAddress", requester.GetEmail());
				// The GetPhone value is written as Name, and GetCompany is what gets passed to
				// WritePhone.
				writer.Ev("Name", requester.GetPhone());
				this.WritePhone(writer, requester.GetCompany());
				writer.xI("Requester");
				
				// EnsureShipDate runs right before GetShipDate is read for PickupDate.
				this.EnsureShipDate();
				writer.Ev("PickupDate", this.GetShipDate());
				
				// Each pickup time is optional and is left out when empty.
				if (this.pickupEarliestTime.Length() > 0)
				{
					writer.Ev("EarliestTimeReady", this.pickupEarliestTime.q());
				}
				
				if (this.pickupLatestTime.Length() > 0)
				{
					writer.Ev("LatestTimeReady", this.pickupLatestTime.q());
				}
				
				writer.xI("PickupRequest");
			}
		}
		
		private void WriteReference(XmlRequestWriter writer, string label, string value)
		{
			// Writes one Label and Value pair under Reference; only WritePackingList calls it.
			writer.xb("Reference");
			writer.Ev("Label", label);
			writer.Ev("Value", value);
			writer.xI("Reference");
		}
		
		private void WritePackingList(XmlRequestWriter writer)
		{
			// The packing list is written only when a document of service type 4 was requested,
			// the same type ParseResponse uses for returned forms.
			if (this.FindDocumentByType(4) >= 0)
			{
				int i, x, y;
				
				writer.xb("PackingList");
				// These two address calls repeat the argument lists in WriteParties, so a change
				// to one must be made in both.
				this.WriteAddress(writer, "ShipFrom", this.GetShipToCity(), ((UpsRequest)this).ShipFromAddress.Lw(), ((UpsRequest)this).ShipFromAddress.LZ(), this.GetCurrencyCode(), ((UpsRequest)this).ShipFromAddress.FM(), ((UpsRequest)this).ShipFromAddress.FL(), this.ShouldIncludeDetails(), ((UpsRequest)this).ShipFromAddress.FF(), ((UpsRequest)this).ShipFromAddress.FE(), this.GetShipToPostalCode(), this.GetShipToState());
				this.WriteAddress(writer, "ShipTo", this.GetShipToPhone(), ((UpsRequest)this).ShipToAddress.Lw(), ((UpsRequest)this).ShipToAddress.LZ(), this.GetResponseXml(), ((UpsRequest)this).ShipToAddress.FM(), ((UpsRequest)this).ShipToAddress.FL(), this.GetRequestXml(), ((UpsRequest)this).ShipToAddress.FF(), ((UpsRequest)this).ShipToAddress.FE(), this.GetShipFromCity(), this.GetShipFromName());
				
				// At most the first two references go into the packing list, however many the list
				// holds.
				for (i = 0; i < base.defaultBilling.H() && i < 2; i++)
				{
					ReferenceCode lr = (ReferenceCode)base.defaultBilling.Z(i);
					
					this.WriteReference(writer, CodeTables.GetReferenceTypeCode(lr.Length()), lr.Label());
				}
				
				writer.xb("HandlingUnit");
				this.WriteCommodities(writer, true);
				
				if (this.specialInstructions.Length() > 0)
				{
					writer.Ev("SpecialInstructions", this.specialInstructions.q());
				}
				
				
				// Totals are summed over every commodity. Two commodities with 3 and 2 units give
				// TotalNumberOfPieces 5, and their GetUnitWeightPrecision values add into
				// TotalWeight the same way.
				x = 0;
				y = 0;
				for (i = 0; i < base.commodities.H(); i++)
				{
					CommodityItem bs = (CommodityItem)base.commodities.Z(i);
					
					x += bs.GetNumberOfUnits();
					y += bs.GetUnitWeightPrecision();
				}
				
				writer.EH("TotalNumberOfPieces", x);
				
				writer.EH("TotalWeight", y);
				
				writer.xb("UnitOfMeasurement");
				writer.Ev("Code", ((UpsRequest)this).GetWeightUnit());
				writer.xI("UnitOfMeasurement");
				
				writer.Ev("CurrencyCode", ((UpsRequest)this).GetCurrencyCode());
				writer.xI("HandlingUnit");
				
				writer.xI("PackingList");
			}
		}
		
		private void WritePrintSize(XmlRequestWriter writer, int size)
		{
			// size selects a pair of numbers: 0 gives 4 and 6, 1 gives 4 and 8, and 2 gives 8 and
			// 11. Any other size leaves both at 0. E is written as Length and L as Width.
			int E = 0;
			int L = 0;
			
			switch (size)
			{
				case 0:
					E = 4;
					L = 6;
					break;
				
				case 1:
					E = 4;
					L = 8;
					break;
				
				case 2:
					E = 8;
					L = 11;
					break;
			}
			
			writer.xb("PrintSize");
			writer.EH("Length", E);
			writer.EH("Width", L);
			writer.xI("PrintSize");
		}
		
		private void WriteImages(XmlRequestWriter writer)
		{
			int i;
			
			for (i = 0; i < base.secondaryAddress.H(); i++)
			{
				ParcelOptions no = (ParcelOptions)base.secondaryAddress.Z(i);
				
				// Entries for which IsExpress is true are not written as Image elements.
				if (!no.IsExpress())
				{
					writer.xb("Image");
					
					writer.xb("Type");
					writer.Ev("Code", no.GetServiceCode());
					writer.xI("Type");
					
					// LabelsPerPage, PrintFormat and PrintSize appear only for entries where
					// IsStandard is true, while Format Code is always "01".
					if (no.IsStandard())
					{
						writer.Ev("LabelsPerPage", no.GetPackageCode());
					}
					
					writer.xb("Format");
					writer.Ev("Code", "01");
					writer.xI("Format");
					
					if (no.IsStandard())
					{
						writer.xb("PrintFormat");
						// GetWidth chooses the print format code and GetHeight the print size; for
						// example, a height of 1 gives 4 by 8.
						writer.Ev("Code", CodeTables.GetPrintModeCode(no.GetWidth()));
						writer.xI("PrintFormat");
						
						this.WritePrintSize(writer, no.GetHeight());
					}
					
					writer.xI("Image");
				}
			}
		}
		
		private void WriteDocuments(XmlRequestWriter writer)
		{
			// The Documents wrapper is skipped entirely unless secondaryAddress.H() is positive.
			// Inside it, images come before the packing list.
			if (base.secondaryAddress.H() > 0)
			{
				writer.xb("Documents");
				
				this.WriteImages(writer);
				this.WritePackingList(writer);
				
				writer.xI("Documents");
			}
		}
		
		private void WriteParties(XmlRequestWriter writer)
		{
			this.WriteAddress(writer, "ShipFrom", this.GetShipToCity(), ((UpsRequest)this).ShipFromAddress.Lw(), ((UpsRequest)this).ShipFromAddress.LZ(), this.GetCurrencyCode(), ((UpsRequest)this).ShipFromAddress.FM(), ((UpsRequest)this).ShipFromAddress.FL(), this.ShouldIncludeDetails(), ((UpsRequest)this).ShipFromAddress.FF(), ((UpsRequest)this).ShipFromAddress.FE(), this.GetShipToPostalCode(), this.GetShipToState());
			
			// ShipperNumber sits between the two address blocks and uses the same credential value
			// that GetShipToAddress checks.
			writer.Ev("ShipperNumber", ((UpsRequest)this).Credentials.FL());
			
			this.WriteAddress(writer, "ShipTo", this.GetShipToPhone(), ((UpsRequest)this).ShipToAddress.Lw(), ((UpsRequest)this).ShipToAddress.LZ(), this.GetResponseXml(), ((UpsRequest)this).ShipToAddress.FM(), ((UpsRequest)this).ShipToAddress.FL(), this.GetRequestXml(), ((UpsRequest)this).ShipToAddress.FF(), ((UpsRequest)this).ShipToAddress.FE(), this.GetShipFromCity(), this.GetShipFromName());
		}
		
		private void WriteExistingShipment(XmlRequestWriter writer)
		{
			// Either number alone opens ExistingShipmentID. The BOL number is sent as a
			// ConfirmationNumber with Type Code "01".
			if ((this.shipmentNumber.Length() > 0) || (this.bolNumber.Length() > 0))
			{
				writer.xb("ExistingShipmentID");
				if (this.shipmentNumber.Length() > 0)
				{
					writer.Ev("ShipmentNumber", this.shipmentNumber.q());
				}
				
				if (this.bolNumber.Length() > 0)
				{
					writer.xb("ConfirmationNumber");
					
					writer.xb("Type");
					writer.Ev("Code", "01");
					writer.xI("Type");
					
					writer.Ev("Value", this.bolNumber.q());
					
					writer.xI("ConfirmationNumber");
				}
				
				writer.xI("ExistingShipmentID");
			}
		}
		
		private void WriteInstructions(XmlRequestWriter writer)
		{
			// Each instruction is written only if non-empty. SpecialInstructions can appear here
			// and again inside the packing list.
			if (this.handlingInstructions.Length() > 0)
			{
				writer.Ev("HandlingInstructions", this.handlingInstructions.q());
			}
			
			if (this.deliveryInstructions.Length() > 0)
			{
				writer.Ev("DeliveryInstructions", this.deliveryInstructions.q());
			}
			
			if (this.pickupInstructions.Length() > 0)
			{
				writer.Ev("PickupInstructions", this.pickupInstructions.q());
			}
			
			if (this.specialInstructions.Length() > 0)
			{
				writer.Ev("SpecialInstructions", this.specialInstructions.q());
			}
		}
		
		private void WriteReferences(XmlRequestWriter writer)
		{
			int i;
			
			// Every ReferenceCode in defaultBilling becomes a Reference. Its Length() picks the
			// type code, so 1 gives "28"; Sequence() gives NumberOfCartons and Value() gives the
			// weight.
			for (i = 0; i < base.defaultBilling.H(); i++)
			{
				ReferenceCode lr = (ReferenceCode)base.defaultBilling.Z(i);
				
				writer.xb("Reference");
				
				writer.xb("Number");
				writer.Ev("Code", CodeTables.GetReferenceTypeCode(lr.Length()));
				writer.Ev("Value", lr.Label());
				writer.xI("Number");
				
				// Only the first reference carries BarCodeIndicator, and only when
				// BarCodeReference has been set.
				if ((i == 0) && (barCodeReference))
				{
					writer.xK("BarCodeIndicator");
				}
				
				writer.EH("NumberOfCartons", lr.Sequence());
				
				writer.xb("Weight");
				writer.xb("UnitOfMeasurement");
				writer.Ev("Code", ((UpsRequest)this).GetWeightUnit());
				writer.xI("UnitOfMeasurement");
				writer.Ev("Value", lr.Value());
				writer.xI("Weight");
				writer.xI("Reference");
			}
		}
		
		/// <summary>
		/// Linear search that returns the index of the first ParcelOptions with the given service
		/// type, or -1 when none matches.
		/// </summary>
		private int FindDocumentByType(int type)
		{
			int i;
			
			for (i = 0; i < base.secondaryAddress.H(); i++)
			{
				ParcelOptions no = (ParcelOptions)base.secondaryAddress.Z(i);
				
				if (no.GetServiceType() == type)
				{
					return i;
				}
			}
			
			return -1;
		}
		
		private int FindDocumentByCode(string code)
		{
			int i;
			
			for (i = 0; i < base.secondaryAddress.H(); i++)
			{
				ParcelOptions no = (ParcelOptions)base.secondaryAddress.Z(i);
				
				if (this.I(no.GetServiceCode(), code) == 0)
				{
					return i;
				}
			}
			
			return -1;
		}
		
		//--------------------------------------------------------------------------------
		
		protected internal override string Resolve(FieldReader field)
		{
			// Each named branch returns the stored value when field.y() is true; otherwise it
			// stores field.b() and returns "".
			if (field.A("HandlingInstructions"))
			{
				if (field.y())
				{
					return this.handlingInstructions.q();
				}
				else
				{
					this.handlingInstructions.SetText(field.b());
					return "";
				}
			}
			else if (field.A("DeliveryInstructions"))
			{
				if (field.y())
				{
					return this.deliveryInstructions.q();
				}
				else
				{
					this.deliveryInstructions.SetText(field.b());
					return "";
				}
			}
			else if (field.A("PickupInstructions"))
			{
				if (field.y())
				{
					return this.pickupInstructions.q();
				}
				else
				{
					this.pickupInstructions.SetText(field.b());
					return "";
				}
			}
			else if (field.A("SpecialInstructions"))
			{
				if (field.y())
				{
					return this.specialInstructions.q();
				}
				else
				{
					this.specialInstructions.SetText(field.b());
					return "";
				}
			}
			else if (field.A("PickupEarliestTime"))
			{
				if (field.y())
				{
					return this.pickupEarliestTime.q();
				}
				else
				{
					this.pickupEarliestTime.SetText(field.b());
					return "";
				}
			}
			else if (field.A("PickupLatestTime"))
			{
				if (field.y())
				{
					return this.pickupLatestTime.q();
				}
				else
				{
					this.pickupLatestTime.SetText(field.b());
					return "";
				}

			}
			else if (field.A("BarCodeReference"))
			{
				if (field.y())
				{
					// This flag is formatted through LicenseChecker.Fx, whereas Overwrite below
					// builds its "True"/"False" text directly.
					return LicenseChecker.Fx(barCodeReference);
				}
				else
				{
					barCodeReference = field.I();
					return "";
				}
			}
			else if (field.A("PickupRequestConfirmationNumber"))
			{
				// There is no setter branch: when field.y() is false, control falls through to the
				// final return "" and the value is left for ParseResponse to fill.
				if (field.y())
				{
					return this.pickupConfirmationNumber.q();
				}
			}
            else if (field.A("Overwrite"))
            {
                if (field.y())
                {
                    // avk is an inherited field; this branch only reads and writes it.
                    return avk ? "True" : "False";
                }
                else
                {
                    avk = field.I();
                    return "";
                }
            }
                
			else
			{
				// Any name not matched here is passed to the base class.
				return base.Resolve(field);
			}
			return "";
		}
	}
}
