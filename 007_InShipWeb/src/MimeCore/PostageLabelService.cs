/*
 * Builds postage-label, confirmation-number and carrier-pickup requests as XML, then either sends
 * them or writes them to a file, and copies the results back into package records and shared
 * fields. A caller first sets options through the setters or ProcessRequest, then calls
 * RequestLabels or ProcessAllPackages, RequestConfirmationNumber, or one of the pickup methods.
 * Label work branches on PostageProvider and the server setting: provider 1 either posts a form
 * request or writes a request file, and other providers go through ProcessUspsPackage. Packages
 * are read from Errors as ExportRecord items. Each label's number, image text and postage are
 * stored back on its record with SetReportHash, SetInstructions and SetReference.
 */
namespace MimeCore
{
using System;

/// <summary>
/// Holds the label and pickup options as fields; ResetState gives them their defaults, and the
/// request builders read them when they write XML.
/// </summary>
sealed class PostageLabelService : LabelRequest
{
	/// <summary>
	/// Written as AddressServiceRequested in confirmation-label requests; ResetState clears it.
	/// </summary>
	private bool addressServiceRequested;

	/// <summary>
	/// Sent as AutomationRate in the form-posted label request; ResetState sets it false.
	/// </summary>
	private bool automationRate;

	/// <summary>
	/// Sent as AllowNonCleansedDestAddr in merchandise-return requests; ResetState sets it true,
	/// and the AllowBadAddress field in ProcessRequest can change it.
	/// </summary>
	private bool allowBadAddress;

	/// <summary>
	/// Sent as RMABarcode in merchandise-return requests.
	/// </summary>
	private bool rmaBarcode;

	/// <summary>
	/// Only the express-label request without the HasFlagBms path writes this, as
	/// StandardizeAddress.
	/// </summary>
	private bool standardizeAddress;

	/// <summary>
	/// ReplyPostage TRUE is written only when this is set, labelType is 0 or 2, serviceType is not
	/// 70 and the PostageApiClient HasFlagBnd check is false.
	/// </summary>
	private bool replyPostage;

	/// <summary>
	/// When set, the form-posted label sends an empty POZipCode plus PrintScanBasedPaymentLabel
	/// instead of poZipCode.
	/// </summary>
	private bool printScanBasedLabel;

	/// <summary>
	/// The four package counts are written as Package blocks in the schedule and change pickup
	/// requests, and ParsePickupResponse overwrites them from each pickup response.
	/// </summary>
	private int expressCount;

	private int internationalCount;

	private int otherPackageCount;

	private int priorityCount;

	/// <summary>
	/// Selects the LabelType attribute of the form-posted label: 0 Default, 1 CertifiedMail, 2
	/// DestinationConfirm. Any other value leaves the attribute empty. A value of 1 also turns
	/// CertifiedMail ON in the Services element.
	/// </summary>
	private int labelType;

	/// <summary>
	/// Kept in 0 to 9 by SetPackageLocation and turned into text by GetPackageLocationName.
	/// </summary>
	private int packageLocation;
	
	/// <summary>
	/// Mail service code. SetServiceType admits 70 to 76 and 79 to 81, and ResetState sets 72. The
	/// value 70 routes label requests to the express builder.
	/// </summary>
	private int serviceType;
	
	/// <summary>
	/// Written as EstimatedWeight in pickup requests and replaced from each pickup response.
	/// </summary>
	private int estimatedWeight;

	/// <summary>
	/// Supplies the PDU box, city, state and ZIP fields of the merchandise-return request.
	/// </summary>
	private AddressData toAddress2 = new AddressData();

	/// <summary>
	/// Supplies the permit-issuing post office city, state and ZIP5 of the merchandise-return
	/// request.
	/// </summary>
	private AddressData fromAddress2 = new AddressData();

	/// <summary>
	/// Filled from pickup responses; it is not written into any request built here.
	/// </summary>
	private TextBuffer carrierRoute = new TextBuffer();

	/// <summary>
	/// The express-label request sends this as EMCAAccount and emcaPassword as EMCAPassword.
	/// </summary>
	private TextBuffer emcaAccount = new TextBuffer();

	private TextBuffer emcaPassword = new TextBuffer();

	/// <summary>
	/// Sent as FacilityID only on the HasFlagBms express path.
	/// </summary>
	protected internal TextBuffer facilityId = new TextBuffer();

	/// <summary>
	/// Both insuranceCost and zone are filled from the merchandise-return response rather than
	/// sent.
	/// </summary>
	private TextBuffer insuranceCost = new TextBuffer();

	private TextBuffer permitNumber = new TextBuffer();

	private TextBuffer zone = new TextBuffer();

	/// <summary>
	/// POZipCode of the form-posted label, unless printScanBasedLabel is set.
	/// </summary>
	private TextBuffer poZipCode = new TextBuffer();

	private TextBuffer rma = new TextBuffer();

	/// <summary>
	/// Written into the schedule and change pickup requests and refreshed from each pickup
	/// response, along with specialInstructions.
	/// </summary>
	private TextBuffer phoneExtension = new TextBuffer();

	private TextBuffer specialInstructions = new TextBuffer();

	
	/// <summary>
	/// Runs ResetState so every option starts at its default. An EngineException raised during the
	/// reset is caught and ignored.
	/// </summary>
	public PostageLabelService(Object owner,Object context):base(owner,context)
	{
        try
        {
            ResetState();
        }
        catch (EngineException e)
        {
        }
    }

	
	/// <summary>
	/// Returns toAddress2, the PDU address used by the merchandise-return request.
	/// </summary>
	public AddressData GetSettings()
	{
		return toAddress2;
	}

	public void SetToAddress(AddressData value)
	{
		toAddress2=value;
	}

	/// <summary>
	/// Returns fromAddress2, the permit-office address used by the merchandise-return request.
	/// </summary>
	public AddressData GetCertify()
	{
		return fromAddress2;
	}

	public void SetFromAddress2(AddressData value)
	{
		fromAddress2=value;
	}

	
	public bool IsAddressServiceRequested()
	{
		return addressServiceRequested;
	}

	
	/// <summary>
	/// Reads the Postnet element of the last response, using an empty base path.
	/// </summary>
	public String GetRequestText()
	{
		return GetXmlText("","/Postnet");
	}
	
	/// <summary>
	/// Returns the express package count.
	/// </summary>
	public int GetPostageProvider()
	{
		return expressCount;
	}
	
	/// <summary>
	/// Returns the international package count.
	/// </summary>
	public int GetFlags()
	{
		return internationalCount;
	}
	
	/// <summary>
	/// Returns the other-packages count.
	/// </summary>
	public int HasFlagAud()
	{
		return otherPackageCount;
	}

	/// <summary>
	/// Returns the priority package count.
	/// </summary>
	public int HasFlagCnc()
	{
		return priorityCount;
	}

	
	/// <summary>
	/// Returns the stored EMCA account text; ProcessRequest uses this to answer a get of
	/// EMCAAccount.
	/// </summary>
	public String HasFlagBnd()
	{
		return emcaAccount.GetText();
	}
	
	public String HasFlagBne()
	{
		return emcaPassword.GetText();
	}
	
	public String HasFlagBms()
	{
		return insuranceCost.GetText();
	}
	
	public int HasFlagMo()
	{
		return packageLocation;
	}

	
	public String HasFlagMu()
	{
		return permitNumber.GetText();
	}
	
	public String HasFlagMr()
	{
		return zone.GetText();
	}

	
	/// <summary>
	/// Reads GetPostnet from the last response. ProcessRequest returns this value for a get of
	/// Postnet.
	/// </summary>
	public String HasFlagMy()
	{
		return GetXmlText("","/GetPostnet");
	}
	
	public bool HasFlagMq()
	{
		return rmaBarcode;
	}
	
	public String HasFlagMv()
	{
		return rma.GetText();
	}

	/// <summary>
	/// Returns the numeric serviceType code, not its name. GetServiceTypeName turns it into text.
	/// </summary>
	public int GetServiceText()
	{
		return serviceType;
	}

	
	public bool IsStandardizeAddress()
	{
		return standardizeAddress;
	}

	public int GetEstimatedWeight()
	{
		return estimatedWeight;
	}

	
	public void SetAddressServiceRequested(bool value)
	{
		addressServiceRequested=value;
	}
	
	public void SetExpressCount(int value)
	{
		expressCount=value;
	}

	public void SetInternationalCount(int value)
	{
		internationalCount=value;
	}

	public void SetOtherPackageCount(int value)
	{
		otherPackageCount=value;
	}

	public void SetPriorityCount(int value)
	{
		priorityCount=value;
	}

	
	/// <summary>
	/// Stores the EMCA account text. ProcessRequest calls this for a set of EMCAAccount.
	/// </summary>
	public void SetImageParameters(String value)
	{
		emcaAccount.SetText(value);
	}

	public void SetEmcaPassword(String value)
	{
		emcaPassword.SetText(value);
	}

	
	/// <summary>
	/// Accepts 0 to 9; for example, 10 or -1 raises error 432 and leaves the old value in place.
	/// </summary>
	public void SetPackageLocation(int value)
	{
		if(value<0||value>=10)
		{
		    throw new EngineException(432,"Invalid Package Location. Please see help files for more information.");
		}
		packageLocation=value;
	}

	
	public void SetPermitNumber(String value)
	{
		permitNumber.SetText(value);
	}
	
	public void SetRmaBarcode(bool value)
	{
		rmaBarcode=value;
	}
	
	public void SetRma(String value)
	{
		rma.SetText(value);
	}

	/// <summary>
	/// Rejects anything below 70 or above 81, and also 77 and 78, with error 528. For example, 74
	/// is kept, 78 throws, and 82 throws.
	/// </summary>
	public void SetServiceType(int value)
	{
		if(value<70||value>81||value==77||value==78)
		{
		    throw new EngineException(528,"Invalid Service Type.");
		}
		serviceType=value;
	}

	
	public void SetStandardizeAddress(bool value)
	{
		standardizeAddress=value;
	}
	
	public void SetEstimatedWeight(int value)
	{
		estimatedWeight=value;
	}

	/// <summary>
	/// Builds and sends one confirmation-label request for the package at index. The USERID and
	/// PASSWORD attributes come from Settings. The request name is the XML root and apiName selects
	/// the call. The package's instructions and report hash are emptied before sending, so a
	/// request that throws leaves them blank. The response is read by the caller.
	/// </summary>
	private void RequestConfirmationLabel(String requestName,String apiName,int index)
	{
		XmlRequestWriter writer=new XmlRequestWriter();
		ExportRecord package=(ExportRecord)Errors.GetItem(index);
		package.SetInstructions("");
		ThrowOnErrorAt("");
		package.SetReportHash("");
		writer.Append("<");
		writer.Append(requestName);
		writer.Append(" USERID=\"");
		writer.Append(Settings.GetUserId());
		writer.Append("\" PASSWORD=\"");
		writer.Append(Settings.GetPassword());
		writer.Append("\">\r\n");
		// Option is taken from Description and ImageParameters from the base field of the same
		// name.
		writer.WriteElement("Option",base.Description.GetText(),true);
		writer.WriteElement("ImageParameters",base.ImageParameters.GetText(),true);
		writer.WriteElement("FromName",FromName.GetName(),true);
		writer.WriteElement("FromFirm",FromName.GetCompany(),true);
		writer.WriteElement("FromAddress1",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("FromAddress2",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("FromCity",base.FromAddress.GetCity(),true);
		writer.WriteElement("FromState",base.FromAddress.GetState(),true);
		writer.WriteElement("FromZip5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("FromZip4",base.FromAddress.GetZip4(),true);
		writer.WriteElement("ToName",Recipient.GetName(),true);
		writer.WriteElement("ToFirm",Recipient.GetCompany(),true);
		writer.WriteElement("ToAddress1",base.ToAddress.GetAddress2(),true);
		writer.WriteElement("ToAddress2",base.ToAddress.GetAddress1(),true);
		writer.WriteElement("ToCity",base.ToAddress.GetCity(),true);
		writer.WriteElement("ToState",base.ToAddress.GetState(),true);
		writer.WriteElement("ToZip5",base.ToAddress.GetZipCode(),true);
		writer.WriteElement("ToZip4",base.ToAddress.GetZip4(),true);
		// The package's DefaultFormat value is converted by GetTotalOunces before it is written as
		// ounces.
		writer.WriteNumber("WeightInOunces",GetTotalOunces(package.DefaultFormat()),true);
		writer.WriteElement("ServiceType",GetServiceTypeName(serviceType),true);
		// An empty WaiverOfSignature element is written on every confirmation-label request,
		// whatever the package settings.
		writer.Append("<WaiverOfSignature></WaiverOfSignature>\r\n");
		// Enabled selects SeparateReceiptPage True or False.
		writer.AddElement("SeparateReceiptPage",Enabled?"True":"False");
		writer.WriteElement("POZipCode",base.ShipTime.GetText(),true);
		writer.WriteElement("ImageType",GetImageTypeName(ImageType),true);
		writer.WriteElement("LabelDate",this.ShipDate.GetText(),true);
		writer.WriteElement("CustomerRefNo",Note.GetText(),true);
		writer.AddElement("AddressServiceRequested",addressServiceRequested?"True":"False");
		// Every Warnings entry of level 2 adds a SenderName/SenderEMail pair and every level 1
		// entry adds a RecipientName/RecipientEMail pair. Other levels add nothing. Two level-2
		// entries therefore give two sender pairs.
		for(int i=0;i<Warnings.GetCount();i++)
		{
			StatusRecord notification=(StatusRecord)Warnings.GetItem(i);
			if(notification.GetLevel()==2)
			{
				writer.AddElement("SenderName",notification.GetReason());
				writer.AddElement("SenderEMail",notification.GetDetail());
			}
			else
			{
				if(notification.GetLevel()==1)
				{
					writer.AddElement("RecipientName",notification.GetReason());
					writer.AddElement("RecipientEMail",notification.GetDetail());
				}
			}
		}
		// The container name comes from the package's FilingType. WriteDimensions then adds its
		// size fields before CommercialPrice closes the body.
		writer.AddElement("Container",GetPackageTypeName(package.FilingType()));
		WriteDimensions(package,writer);
		writer.AddElement("CommercialPrice",CommercialPrice?"true":"false");
		writer.CloseTag(requestName);
		// Sends the text under apiName. The callers then read the response through RequestXml and
		// GetXmlText.
		SendXmlRequest(writer.GetText(),apiName);
	}

	/// <summary>
	/// Builds the number-only request. It carries just the two ZIP5 values, service, date,
	/// reference and notification pairs, with no addresses or image settings, and the package
	/// record is not touched before sending.
	/// </summary>
	private void RequestPicNumber(String requestName,String apiName)
	{
		XmlRequestWriter writer=new XmlRequestWriter();
		ThrowOnErrorAt("");
		writer.Append("<");
		writer.Append(requestName);
		writer.Append(" USERID=\"");
		writer.Append(Settings.GetUserId());
		writer.Append("\" PASSWORD=\"");
		writer.Append(Settings.GetPassword());
		writer.Append("\">\r\n");
		writer.WriteElement("FromZip5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("ToZip5",base.ToAddress.GetZipCode(),true);
		// GetServiceText returns serviceType, so this matches the code used by the label requests.
		writer.WriteElement("ServiceType",GetServiceTypeName(GetServiceText()),true);
		writer.Append("<WaiverOfSignature></WaiverOfSignature>\r\n");
		writer.WriteElement("POZipCode",base.ShipTime.GetText(),true);
		writer.WriteElement("LabelDate",this.ShipDate.GetText(),true);
		writer.WriteElement("CustomerRefNo",Note.GetText(),true);
		for(int i=0;i<Warnings.GetCount();i++)
		{
			StatusRecord notification=(StatusRecord)Warnings.GetItem(i);
			if(notification.GetLevel()==2)
			{
				writer.AddElement("SenderName",notification.GetReason());
				writer.AddElement("SenderEMail",notification.GetDetail());
			}
			else
			{
				if(notification.GetLevel()==1)
				{
					writer.AddElement("RecipientName",notification.GetReason());
					writer.AddElement("RecipientEMail",notification.GetDetail());
				}
			}
		}
		writer.CloseTag(requestName);
		SendXmlRequest(writer.GetText(),apiName);
	}

	/// <summary>
	/// Picks the certify or normal request names from the PostageApiClient GetCertify check, sends
	/// through RequestConfirmationLabel, and then reads the results.
	/// </summary>
	private void RequestDeliveryConfirmation(int index)
	{
		if(((PostageApiClient)this).GetCertify())
		{
			RequestConfirmationLabel("DelivConfirmCertifyV4.0Request","DelivConfirmCertifyV4",index);
		}
		else
		{
			RequestConfirmationLabel("DeliveryConfirmationV4.0Request","DeliveryConfirmationV4",index);
		}
		TextBuffer path=new TextBuffer();
		ExportRecord package=(ExportRecord)Errors.GetItem(index);
		// The response root's name is prefixed with '/' to form the base path for each child
		// lookup. For example, a root named XResponse gives base "/XResponse", and the number is
		// then read from its DeliveryConfirmationNumber child.
		RequestXml.SelectPath("/");
		path.SetChar('/');
		path.Append(RequestXml.GetElementName());
		// The receipt text is passed to ThrowOnErrorAt before the number and label are stored on
		// the package.
		ThrowOnErrorAt(GetXmlText(path.GetText(),"/DeliveryConfirmationReceipt"));
		package.SetReportHash(GetXmlText(path.GetText(),"/DeliveryConfirmationNumber"));
		String label=GetXmlText(path.GetText(),"/DeliveryConfirmationLabel");
		package.SetInstructions(label);
		// The label text just stored as the package instructions is written to the package's
		// LabelFile.
		SaveFile(package.Instructions(),package.LabelFile);
	}

	/// <summary>
	/// Requests only a tracking number for the first package. It stores the number as the report
	/// hash and saves no label image.
	/// </summary>
	private void RequestDeliveryConfirmationPic()
	{
		if(((PostageApiClient)this).GetCertify())
		{
			RequestPicNumber("DeliveryConfirmPICCertifyV3.0Request","DeliveryConfirmPICCertifyV3");
		}
		else
		{
			RequestPicNumber("DeliveryConfirmationPICV3.0Request","DeliveryConfirmationPICV3");
		}
		TextBuffer path=new TextBuffer();
		ExportRecord package=(ExportRecord)Errors.GetItem(0);
		RequestXml.SelectPath("/");
		path.SetChar('/');
		path.Append(RequestXml.GetElementName());
		package.SetReportHash(GetXmlText(path.GetText(),"/DeliveryConfirmationNumber"));
	}

	/// <summary>
	/// Signature-confirmation counterpart of RequestDeliveryConfirmation: it differs only in
	/// request names and the SignatureConfirmation response elements.
	/// </summary>
	private void RequestSignatureConfirmation(int index)
	{
		if(((PostageApiClient)this).GetCertify())
		{
			RequestConfirmationLabel("SigConfirmCertifyV4.0Request","SignatureConfirmationCertifyV4",index);
		}
		else
		{
			RequestConfirmationLabel("SignatureConfirmationV4.0Request","SignatureConfirmationV4",index);
		}
		TextBuffer path=new TextBuffer();
		ExportRecord package=(ExportRecord)Errors.GetItem(index);
		RequestXml.SelectPath("/");
		path.SetChar('/');
		path.Append(RequestXml.GetElementName());
		ThrowOnErrorAt(GetXmlText(path.GetText(),"/SignatureConfirmationReceipt"));
		package.SetReportHash(GetXmlText(path.GetText(),"/SignatureConfirmationNumber"));
		String label=GetXmlText(path.GetText(),"/SignatureConfirmationLabel");
		package.SetInstructions(label);
		SaveFile(package.Instructions(),package.LabelFile);
	}

	/// <summary>
	/// Signature-confirmation counterpart of RequestDeliveryConfirmationPic; it always works on
	/// package 0.
	/// </summary>
	private void RequestSignatureConfirmationPic()
	{
		if(((PostageApiClient)this).GetCertify())
		{
			RequestPicNumber("SignatureConfirmPICCertifyV3.0Request","SignatureConfirmPICCertifyV3");
		}
		else
		{
			RequestPicNumber("SignatureConfirmationPICV3.0Request","SignatureConfirmationPICV3");
		}
		TextBuffer path=new TextBuffer();
		ExportRecord package=(ExportRecord)Errors.GetItem(0);
		RequestXml.SelectPath("/");
		path.SetChar('/');
		path.Append(RequestXml.GetElementName());
		package.SetReportHash(GetXmlText(path.GetText(),"/SignatureConfirmationNumber"));
	}

	/// <summary>
	/// Builds and sends an express-label request for the package at index, then stores its number
	/// and label. The PostageApiClient HasFlagBms and GetCertify checks pick one of four request
	/// and API name pairs. The HasFlagBms path also changes several elements and reads EMHFP
	/// response names instead of EM names.
	/// </summary>
	private void RequestExpressMailLabel(int index)
	{
		XmlRequestWriter writer=new XmlRequestWriter();
		ExportRecord package=(ExportRecord)Errors.GetItem(index);
		TextBuffer requestName=new TextBuffer();
		String apiName="";
		if(((PostageApiClient)this).HasFlagBms())
		{
			if(((PostageApiClient)this).GetCertify())
			{
				requestName.SetText("HoldForPickupExpressCertifyRequest");
				apiName="HoldForPickupExpressCertify";
			}
			else
			{
				requestName.SetText("HoldForPickupExpressRequest");
				apiName="HoldForPickupExpress";
			}
		}
		else
		{
			if(((PostageApiClient)this).GetCertify())
			{
				requestName.SetText("ExpressMailLabelCertifyRequest");
				apiName="ExpressMailLabelCertify";
			}
			else
			{
				requestName.SetText("ExpressMailLabelRequest");
				apiName="ExpressMailLabel";
			}
		}
		package.SetInstructions("");
		ThrowOnErrorAt("");
		package.SetReportHash("");
		writer.Append("<");
		writer.Append(requestName.GetText());
		writer.Append(" USERID=\"");
		writer.Append(Settings.GetUserId());
		writer.Append("\" PASSWORD=\"");
		writer.Append(Settings.GetPassword());
		writer.Append("\">\r\n");
		writer.WriteElement("Option",base.Description.GetText(),true);
		writer.AddElement("Revision","2");
		writer.WriteElement("EMCAAccount",this.emcaAccount.GetText(),true);
		writer.WriteElement("EMCAPassword",this.emcaPassword.GetText(),true);
		writer.WriteElement("ImageParameters",base.ImageParameters.GetText(),true);
		writer.WriteElement("FromFirstName",FromName.GetFirstName(),true);
		writer.WriteElement("FromLastName",FromName.GetLastName(),true);
		writer.WriteElement("FromFirm",FromName.GetCompany(),true);
		writer.WriteElement("FromAddress1",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("FromAddress2",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("FromCity",base.FromAddress.GetCity(),true);
		writer.WriteElement("FromState",base.FromAddress.GetState(),true);
		writer.WriteElement("FromZip5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("FromZip4",base.FromAddress.GetZip4(),true);
		writer.WriteElement("FromPhone",FromName.GetPhone(),true);
		// On the HasFlagBms path, contact preferences are WAIVED, FromContactMessaging is empty,
		// and POZipCode is written here instead of further down.
		if(((PostageApiClient)this).HasFlagBms())
		{
			writer.AddElement("FromContactPreference","WAIVED");
			writer.WriteElement("FromContactMessaging","",true);
			writer.WriteElement("POZipCode",base.ShipTime.GetText(),true);
		}
		writer.WriteElement("ToFirstName",Recipient.GetFirstName(),true);
		writer.WriteElement("ToLastName",Recipient.GetLastName(),true);
		writer.WriteElement("ToFirm",Recipient.GetCompany(),true);
		writer.WriteElement("ToAddress1",base.ToAddress.GetAddress2(),true);
		writer.WriteElement("ToAddress2",base.ToAddress.GetAddress1(),true);
		writer.WriteElement("ToCity",base.ToAddress.GetCity(),true);
		writer.WriteElement("ToState",base.ToAddress.GetState(),true);
		writer.WriteElement("ToZip5",base.ToAddress.GetZipCode(),true);
		writer.WriteElement("ToZip4",base.ToAddress.GetZip4(),true);
		// The HasFlagBms path sends ToContactPreference and FacilityID where the other path sends
		// ToPhone.
		if(!((PostageApiClient)this).HasFlagBms())
		{
			writer.WriteElement("ToPhone",Recipient.GetPhone(),true);
		}
		else
		{
			writer.AddElement("ToContactPreference","WAIVED");
			writer.WriteElement("ToContactMessaging","",true);
			writer.AddElement("FacilityID",this.facilityId.GetText());
		}
		writer.WriteNumber("WeightInOunces",GetTotalOunces(package.DefaultFormat()),true);
		if(!((PostageApiClient)this).HasFlagBms())
		{
			writer.AddElement("SundayHolidayDelivery",((PostageApiClient)this).HasFlagMo()?"TRUE":"FALSE");
			writer.AddElement("StandardizeAddress",standardizeAddress?"TRUE":"FALSE");
			// ItemCount 4 is the same test that ProcessUspsPackage uses to choose delivery
			// confirmation over signature confirmation.
			writer.AddElement("WaiverOfSignature",package.ItemCount()==4?"TRUE":"FALSE");
			writer.AddElement("NoWeekend",((PostageApiClient)this).HasFlagMu()?"TRUE":"FALSE");
		}
		// SeparateReceiptPage and ImageType read the base class HasFlagMr and HasFlagBne members,
		// not the ones on PostageApiClient.
		writer.AddElement("SeparateReceiptPage",base.HasFlagMr()?"True":"False");
		if(!((PostageApiClient)this).HasFlagBms())
		{
			writer.WriteElement("POZipCode",base.ShipTime.GetText(),true);
		}
		writer.AddElement("ImageType",GetImageTypeName(base.HasFlagBne()));
		writer.WriteElement("LabelDate",this.ShipDate.GetText(),true);
		writer.WriteElement("CustomerRefNo",Note.GetText(),true);
		for(int i=0;i<Warnings.GetCount();i++)
		{
			StatusRecord notification=(StatusRecord)Warnings.GetItem(i);
			if(notification.GetLevel()==2)
			{
				writer.AddElement("SenderName",notification.GetReason());
				writer.AddElement("SenderEMail",notification.GetDetail());
			}
			else
			{
				if(notification.GetLevel()==1)
				{
					writer.AddElement("RecipientName",notification.GetReason());
					writer.AddElement("RecipientEMail",notification.GetDetail());
				}
			}
		}
		writer.AddElement("Container",GetPackageTypeName(package.FilingType()));
		// The last argument of each dimension write is true only when ErrorCount is 1. Girth
		// additionally requires FilingType 27.
		writer.WriteElement("Size",GetSizeName(package.ErrorCount()),true);
		writer.WriteNumber("Width",package.Priority(),package.ErrorCount()==1);
		writer.WriteNumber("Length",package.LineCount(),package.ErrorCount()==1);
		writer.WriteNumber("Height",package.VersionNumber(),package.ErrorCount()==1);
		// A positive SequenceNumber is sent as the girth. Otherwise girth is derived from width
		// and height: Priority 10 and VersionNumber 6 give 2*10+2*6 = 32.
		if(package.SequenceNumber()>0)
		{
			writer.WriteNumber("Girth",package.SequenceNumber(),package.ErrorCount()==1&&package.FilingType()==27);
		}
		else
		{
			int girth=2*package.Priority()+2*package.VersionNumber();
			writer.WriteNumber("Girth",girth,package.ErrorCount()==1&&package.FilingType()==27);
		}
		writer.CloseTag(requestName.GetText());
		SendXmlRequest(writer.GetText(),apiName);
		// As in the confirmation methods, the base path for reading results is '/' plus the
		// response root's name.
		RequestXml.SelectPath("/");
		requestName.SetText("/");
		requestName.Append(RequestXml.GetElementName());
		String label="";
		if(!((PostageApiClient)this).HasFlagBms())
		{
			ThrowOnErrorAt(GetXmlText(requestName.GetText(),"/EMReceipt"));
			package.SetReportHash(GetXmlText(requestName.GetText(),"/EMConfirmationNumber"));
			label=GetXmlText(requestName.GetText(),"/EMLabel");
		}
		else
		{
			ThrowOnErrorAt(GetXmlText(requestName.GetText(),"/EMHFPReceipt"));
			package.SetReportHash(GetXmlText(requestName.GetText(),"/EMHFPConfirmationNumber"));
			label=GetXmlText(requestName.GetText(),"/EMHFPLabel");
		}
		package.SetInstructions(label);
		SaveFile(package.Instructions(),package.LabelFile);
	}

	/// <summary>
	/// Builds and sends a merchandise-return request for the first package in Errors, then stores
	/// its number, zone, insurance cost and label. ProcessUspsPackage calls this when the FlagBmy
	/// bit is set, without passing its index.
	/// </summary>
	public void RequestMerchandiseReturn()
	{
		XmlRequestWriter writer=new XmlRequestWriter();
		ExportRecord package=(ExportRecord)Errors.GetItem(0);
		TextBuffer requestName=new TextBuffer();
		String apiName="";
		if(((PostageApiClient)this).GetCertify())
		{
			requestName.SetText("EMRSV4.0CertifyRequest");
			apiName="MerchReturnCertifyV4";
		}
		else
		{
			requestName.SetText("EMRSV4.0Request");
			apiName="MerchandiseReturnV4";
		}
		package.SetInstructions("");
		ThrowOnErrorAt("");
		package.SetReportHash("");
		writer.Append("<");
		writer.Append(requestName.GetText());
		writer.Append(" USERID=\"");
		writer.Append(Settings.GetUserId());
		writer.Append("\" PASSWORD=\"");
		writer.Append(Settings.GetPassword());
		writer.Append("\">\r\n");
		// Option is always sent as LEFTWINDOW on this request, instead of being read from
		// Description.
		writer.WriteElement("Option","LEFTWINDOW",true);
		writer.WriteElement("CustomerName",FromName.GetName(),true);
		writer.WriteElement("CustomerAddress1",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("CustomerAddress2",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("CustomerCity",base.FromAddress.GetCity(),true);
		writer.WriteElement("CustomerState",base.FromAddress.GetState(),true);
		writer.WriteElement("CustomerZip5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("CustomerZip4",base.FromAddress.GetZip4(),true);
		// RetailerName falls back to the recipient company when the recipient name is empty.
		if(this.TextLength(Recipient.GetName())>0)
		{
			writer.WriteElement("RetailerName",Recipient.GetName(),true);
		}
		else
		{
			writer.WriteElement("RetailerName",Recipient.GetCompany(),true);
		}
		writer.WriteElement("RetailerAddress",base.ToAddress.GetAddress1(),true);
		writer.WriteElement("PermitNumber",this.permitNumber.GetText(),true);
		// The permit office comes from fromAddress2 and the PDU address from toAddress2, not from
		// the base addresses.
		writer.WriteElement("PermitIssuingPOCity",this.fromAddress2.GetCity(),true);
		writer.WriteElement("PermitIssuingPOState",this.fromAddress2.GetState(),true);
		writer.WriteElement("PermitIssuingPOZip5",this.fromAddress2.GetZip5(),true);
		writer.WriteElement("PDUPOBox",this.toAddress2.GetAddress1(),true);
		writer.WriteElement("PDUCity",this.toAddress2.GetCity(),true);
		writer.WriteElement("PDUState",this.toAddress2.GetState(),true);
		writer.WriteElement("PDUZip5",this.toAddress2.GetZipCode(),true);
		writer.WriteElement("PDUZip4",this.toAddress2.GetZip4(),true);
		writer.WriteElement("ServiceType",GetServiceTypeName(GetServiceText()),true);
		writer.AddElement("DeliveryConfirmation",((PostageApiClient)this).HasFlagMy()?"True":"False");
		// InsuranceValue is taken from the package's Destination text.
		writer.WriteElement("InsuranceValue",package.Destination(),true);
		// Pounds and ounces are both derived from the same DefaultFormat value, by GetWeightPounds
		// and GetTotalOunces.
		writer.WriteNumber("WeightInPounds",GetWeightPounds(package.DefaultFormat()),true);
		writer.WriteNumber("WeightInOunces",GetTotalOunces(package.DefaultFormat()),true);
		writer.WriteElement("RMA",this.rma.GetText(),true);
		// RMAPICFlag is always False here; rmaBarcode is sent separately as RMABarcode below.
		writer.WriteElement("RMAPICFlag","False",true);
		writer.WriteElement("ImageType",GetImageTypeName(ImageType),true);
		for(int i=0;i<Warnings.GetCount();i++)
		{
			StatusRecord notification=(StatusRecord)Warnings.GetItem(i);
			if(notification.GetLevel()==2)
			{
				writer.AddElement("SenderName",notification.GetReason());
				writer.AddElement("SenderEMail",notification.GetDetail());
			}
			else
			{
				if(notification.GetLevel()==1)
				{
					writer.AddElement("RecipientName",notification.GetReason());
					writer.AddElement("RecipientEMail",notification.GetDetail());
				}
			}
		}
		writer.AddElement("RMABarcode",this.rmaBarcode?"True":"False");
		writer.AddElement("AllowNonCleansedDestAddr",this.allowBadAddress?"True":"False");
		writer.CloseTag(requestName.GetText());
		SendXmlRequest(writer.GetText(),apiName);
		RequestXml.SelectPath("/");
		requestName.SetText("/");
		requestName.Append(RequestXml.GetElementName());
		package.SetReportHash(GetXmlText(requestName.GetText(),"/DeliveryConfirmationNumber"));
		// Zone and InsuranceCost are read with an empty base path, not under the root path used
		// for the number and label.
		this.zone.SetText(GetXmlText("","/Zone"));
		this.insuranceCost.SetText(GetXmlText("","/InsuranceCost"));
		String label=GetXmlText(requestName.GetText(),"/MerchandiseReturnLabel");
		package.SetInstructions(label);
		SaveFile(package.Instructions(),package.LabelFile);
	}

	/// <summary>
	/// Handles every package in Errors with the same routing as RequestLabels. A server beginning
	/// with "http" posts a form, any other non-empty server writes a file, and an empty server
	/// throws 152; all of this applies only when PostageProvider is 1. Other providers go through
	/// ProcessUspsPackage. An empty list does nothing.
	/// </summary>
	public void ProcessAllPackages()
	{
		int i=0;
		while(i<Errors.GetCount())
		{
			if(PostageProvider==1)
			{
				// CompareStart compares the first four characters. For example, a server setting
				// beginning with http takes the form path, "labels.xml" takes the file path, and
				// "" throws.
				if(CompareStart(Settings.GetServer(),"http",4)==0)
				{
					RequestEndiciaLabel(i);
				}
				else
				{
					if(TextLength(Settings.GetServer())>0)
					{
						WriteDazzleFile(i);
					}
					else
					{
						throw new EngineException(152,"Invalid server.");
					}
				}
			}
			else
			{
				ProcessUspsPackage(i);
			}
			i++;
		}
	}

	/// <summary>
	/// Handles only the first package, and throws 528 when Errors is empty. The routing is the same
	/// as one pass of ProcessAllPackages.
	/// </summary>
	public void RequestLabels()
	{
		if(Errors.GetCount()<1)
		{
			throw new EngineException(528,"Package missing.");
		}
		if(PostageProvider==1)
		{
			if(CompareStart(Settings.GetServer(),"http",4)==0)
			{
				RequestEndiciaLabel(0);
			}
			else
			{
				if(TextLength(Settings.GetServer())>0)
				{
					WriteDazzleFile(0);
				}
				else
				{
					throw new EngineException(152,"Invalid server.");
				}
			}
		}
		else
		{
			ProcessUspsPackage(0);
		}
	}

	/// <summary>
	/// Chooses the request for one package. A nonzero FlagBmy bit in Flags gives a merchandise
	/// return, serviceType 70 gives an express label, ItemCount 4 gives delivery confirmation, and
	/// anything else gives signature confirmation. Whichever runs, Postage is then read from the
	/// response.
	/// </summary>
	private void ProcessUspsPackage(int index)
	{
		ExportRecord package=(ExportRecord)Errors.GetItem(index);
		if((Flags&PostageApiClient.FlagBmy)!=0L)
		{
			RequestMerchandiseReturn();
		}
		else
		{
			if(serviceType==70)
			{
				RequestExpressMailLabel(index);
			}
			else
			{
				if(package.ItemCount()==4)
				{
					RequestDeliveryConfirmation(index);
				}
				else
				{
					RequestSignatureConfirmation(index);
				}
			}
		}
		package.SetReference(GetXmlText("","/Postage"));
	}

	/// <summary>
	/// Builds the form-posted label request for the package at index, sends it, and copies the
	/// label image, tracking number, final postage, transaction id, postmark date and balance back
	/// out of the response. Escaping follows EscapeXml, and the Test attribute is YES when the
	/// PostageApiClient GetCertify check is true.
	/// </summary>
	private void RequestEndiciaLabel(int index)
	{
		XmlRequestWriter writer=new XmlRequestWriter();
		writer.SetEscape(EscapeXml);
		ExportRecord package=(ExportRecord)Errors.GetItem(index);
		writer.SetText("<LabelRequest Test=\"");
		writer.Append(((PostageApiClient)this).GetCertify()?"YES":"NO");
		writer.Append("\" LabelType=\"");
		switch(this.labelType)
		{
		case 0:
			writer.Append("Default");
			break;
		case 1:
			writer.Append("CertifiedMail");
			break;
		case 2:
			writer.Append("DestinationConfirm");
			break;
		}
		writer.Append("\" LabelSize=\"");
		writer.Append(GetLabelSizeName(this.LabelSize));
		writer.Append("\" ImageFormat=\"");
		writer.Append(GetImageTypeName(this.ImageType));
		// The ImageResolution attribute is written only for a positive resolution, so the default
		// of 0 leaves it out.
		if(this.ImageResolution>0)
		{
			writer.Append("\" ImageResolution=\"");
			writer.Append(GetResolutionName(this.ImageResolution));
		}
		writer.Append("\" ImageRotation=\"");
		writer.Append(GetRotationName(this.ImageRotation));
		writer.Append("\">\r\n");
		writer.AddTextElement("RequesterID",this.RequesterId);
		writer.AddElement("AccountID",Settings.GetAccountId());
		writer.AddElement("PassPhrase",Settings.GetPassword());
		writer.AddElement("MailClass",GetServiceTypeName(this.serviceType));
		AddDateAdvance(writer);
		writer.AddNumber("WeightOz",GetTotalOunces(package.DefaultFormat()));
		WriteMailpieceShape(writer,package);
		// The dimensions block is written when any of length, width or height is nonzero. With all
		// three at 0 it is omitted.
		if(package.LineCount()!=0||package.Priority()!=0||package.VersionNumber()!=0)
		{
			writer.Append("<MailpieceDimensions>\r\n");
			writer.AddNumber("Length",package.LineCount());
			writer.AddNumber("Width",package.Priority());
			writer.AddNumber("Height",package.VersionNumber());
			writer.Append("</MailpieceDimensions>\r\n");
		}
		writer.AddElement("AutomationRate",this.automationRate?"TRUE":"FALSE");
		writer.AddElement("Machinable",this.ExtraFlag?"TRUE":"FALSE");
		// For services 81 and 79 the sort and entry elements go through WriteElement with true as
		// the last argument; other services use AddElement.
		if(serviceType==81||serviceType==79)
		{
			writer.WriteElement("SortType",GetPresortName(SortType),true);
			writer.WriteElement("EntryFacility",GetDestinationCodeName(EntryFacility),true);
		}
		else
		{
			writer.AddElement("SortType",GetPresortName(SortType));
			writer.AddElement("EntryFacility",GetDestinationCodeName(EntryFacility));
		}
		if(serviceType==70)
		{
			writer.AddElement("SignatureWaiver",package.ItemCount()==4?"TRUE":"FALSE");
			writer.AddElement("NoWeekendDelivery",((PostageApiClient)this).HasFlagMu()?"TRUE":"FALSE");
			writer.AddElement("SundayHolidayDelivery",((PostageApiClient)this).HasFlagMo()?"TRUE":"FALSE");
		}
		// A non-empty insured value with RetryCount 0 sets RetryCount to 2, which then selects the
		// InsuredMail name below. The field keeps 2 for later packages and requests.
		if(TextLength(package.Destination())>0&&RetryCount==0)RetryCount=2;
		writer.AddElement("IncludePostage",this.IncludePostage?"TRUE":"FALSE");
		// ReplyPostage needs labelType 0 or 2, a service other than 70, a false HasFlagBnd check,
		// and replyPostage set.
		if(labelType==0||labelType==2)
		{
			if((serviceType!=70&&!((PostageApiClient)this).HasFlagBnd())&&this.replyPostage)
			{
				writer.AddElement("ReplyPostage","TRUE");
			}
		}
		writer.AddElement("Stealth",this.UseStealth?"TRUE":"FALSE");
		writer.Append("<Services");
		if(this.labelType==1)
		{
			writer.Append(" CertifiedMail=\"ON\"");
		}
		writer.Append(" InsuredMail=\"");
		writer.Append(GetProviderName(this.RetryCount));
		writer.Append("\"");
		// SignatureConfirmation is written only for a nonzero ItemCount. The value 4 turns it OFF
		// and any other nonzero value turns it ON.
		if(package.ItemCount()!=0)
		{
			writer.Append(" SignatureConfirmation=\"");
			writer.Append(package.ItemCount()==4?"OFF":"ON");
			writer.Append("\"");
		}
		writer.Append("/>\r\n");
		writer.AddElement("InsuredValue",package.Destination());
		writer.AddElement("TrackingNumber",package.ContactEmail());
		writer.AddElement("BarcodeFormat","");
		writer.AddElement("CostCenter","");
		writer.AddElement("Value","");
		writer.AddElement("Description",package.ExportDate());
		writer.AddElement("ReferenceID",package.PortOfExit());
		writer.WriteElement("PartnerCustomerID",Note.GetText(),true);
		writer.WriteElement("PartnerTransactionID",this.Comment.GetText(),true);
		writer.AddElement("BpodClientDunsNumber","");
		writer.AddElement("RubberStamp1",base.RubberStamp1.GetText());
		writer.AddElement("RubberStamp2",base.RubberStamp2.GetText());
		writer.AddElement("RubberStamp3",base.RubberStamp3.GetText());
		if(this.printScanBasedLabel)
		{
			writer.WriteElement("POZipCode","",true);
			writer.AddElement("PrintScanBasedPaymentLabel","true");
		}
		else
		{
			writer.WriteElement("POZipCode",this.poZipCode.GetText(),true);
		}
		writer.AddElement("FromName",FromName.GetName());
		writer.AddElement("FromCompany",FromName.GetCompany());
		writer.AddElement("ReturnAddress1",base.FromAddress.GetAddress1());
		writer.AddElement("ReturnAddress2",base.FromAddress.GetAddress2());
		writer.AddElement("FromCity",base.FromAddress.GetCity());
		writer.AddElement("FromState",base.FromAddress.GetState());
		writer.AddElement("FromPostalCode",base.FromAddress.GetZipCode());
		writer.AddElement("FromZIP4",base.FromAddress.GetZip4());
		writer.AddElement("FromCountry",GetCountryName(base.FromAddress.GetCountryCode()));
		writer.AddElement("FromPhone",FromName.GetPhone());
		writer.AddElement("FromEMail",FromName.GetEmail());
		writer.AddElement("ToName",Recipient.GetName());
		writer.AddElement("ToCompany",Recipient.GetCompany());
		writer.AddElement("ToAddress1",base.ToAddress.GetAddress1());
		writer.AddElement("ToAddress2",base.ToAddress.GetAddress2());
		writer.AddElement("ToCity",base.ToAddress.GetCity());
		writer.AddElement("ToState",base.ToAddress.GetState());
		writer.AddElement("ToPostalCode",base.ToAddress.GetZipCode());
		writer.AddElement("ToZIP4",base.ToAddress.GetZip4());
		writer.AddElement("ToDeliveryPoint","");
		writer.AddElement("ToCountry",GetCountryName(base.ToAddress.GetCountryCode()));
		writer.AddElement("ToPhone",Recipient.GetPhone());
		writer.AddElement("ToEMail",Recipient.GetEmail());
		writer.Append("</LabelRequest>");
		// Posts the XML in the labelRequestXML form field. The last two arguments give the status
		// and error-message paths of the response.
		this.SendFormRequest("labelRequestXML",writer.GetText(),"GetPostageLabelXML",false,"/Status","/ErrorMessage");
		// The label arrives as the Base64LabelImage value. It is stored as the package
		// instructions and saved to LabelFile.
		RequestXml.SelectPath("/LabelRequestResponse/Base64LabelImage");
		package.SetInstructions(RequestXml.GetValue());
		SaveFile(package.Instructions(),package.LabelFile);
		// TrackingNumber is preferred and PIC is the fallback. With neither present, the report
		// hash keeps whatever value it had.
		if(RequestXml.HasPath("/LabelRequestResponse/TrackingNumber"))
		{
			package.SetReportHash(GetXmlText("/LabelRequestResponse","/TrackingNumber"));
		}
		else
		{
			if(RequestXml.HasPath("/LabelRequestResponse/PIC"))
			{
				package.SetReportHash(GetXmlText("/LabelRequestResponse","/PIC"));
			}
		}
		package.SetReference(GetXmlText("/LabelRequestResponse","/FinalPostage"));
		// TransactionID replaces Comment, which was sent as PartnerTransactionID, and PostmarkDate
		// replaces ShipDate.
		this.Comment.SetText(GetXmlText("/LabelRequestResponse","/TransactionID"));
		this.ShipDate.SetText(GetXmlText("/LabelRequestResponse","/PostmarkDate"));
		base.PostageBalance.SetText(GetXmlText("/LabelRequestResponse","/PostageBalance"));
	}

	/// <summary>
	/// Writes the label request as an XML file for the package at index instead of sending it. The
	/// server setting is used as the file name, and the OutputFile attribute names a matching
	/// .out.xml file. Nothing is read back.
	/// </summary>
	private void WriteDazzleFile(int index)
	{
		XmlRequestWriter writer=new XmlRequestWriter();
		writer.SetEscape(EscapeXml);
		ExportRecord package=(ExportRecord)Errors.GetItem(index);
		writer.SetText("<DAZzle ");
		writer.Append("Prompt=\"NO\" AbortOnError=\"NO\" Test=\"");
		writer.Append(((PostageApiClient)this).GetCertify()?"YES":"NO");
		writer.Append("\" Start=\"PRINTING\" OutputFile=\"");
		String fileName=Settings.GetServer();
		// Packages after the first get their own file. For "labels.xml" at index 1, the text
		// before ".xml" plus ".package2.xml" gives "labels.package2.xml". A name without ".xml" is
		// kept whole before the suffix.
		if(index>0)
		{
			int dot=fileName.LastIndexOf(".xml");
			fileName=(dot<0?fileName:fileName.Substring(0,dot))+".package"+(index+1)+".xml";
		}
		TextBuffer outputFile=new TextBuffer();
		outputFile.SetText(fileName);
		// The output name is the request file name up to ".xml", followed by ".out.xml". For
		// example, "labels.xml" becomes "labels.out.xml" and "labels.package2.xml" becomes
		// "labels.package2.out.xml".
		outputFile.Slice(0,outputFile.IndexOf(".xml"));
		outputFile.Append(".out.xml");
		writer.Append(outputFile.GetText());
		writer.Append("\" SkipUnverified=\"NO\" AutoClose=\"YES\" AutoPrintCustomsForms=\"YES\">\r\n<Package ID=\"1\">\r\n");
		// Service 74 and codes with no case here (79, 80, 81) write no MailClass element.
		switch(this.serviceType)
		{
		case 0:
			writer.AddElement("MailClass","NONE");
			break;
		case 71:
			writer.AddElement("MailClass","FIRST");
			break;
		case 72:
			writer.AddElement("MailClass","PRIORITY");
			break;
		case 73:
			writer.AddElement("MailClass","PARCELPOST");
			break;
		case 75:
			writer.AddElement("MailClass","MEDIAMAIL");
			break;
		case 76:
			writer.AddElement("MailClass","LIBRARYMAIL");
			break;
		case 70:
			writer.AddElement("MailClass","EXPRESS");
			break;
		case 74:
			break;
		}
		AddDateAdvance(writer);
		// Filing types without a case here write no PackageType element.
		switch(package.FilingType())
		{
		case 1:
			writer.AddElement("PackageType","POSTCARD");
			break;
		case 2:
			writer.AddElement("PackageType","ENVELOPE");
			break;
		case 3:
			writer.AddElement("PackageType","FLAT");
			break;
		case 18:
			writer.AddElement("PackageType","FLATRATEBOX");
			break;
		case 4:
			writer.AddElement("PackageType","FLATRATEENVELOPE");
			break;
		case 21:
			writer.AddElement("PackageType","FLATRATELARGEBOX");
			break;
		case 26:
			writer.AddElement("PackageType","RECTPARCEL");
			break;
		case 27:
			writer.AddElement("PackageType","NONRECTPARCEL");
			break;
		}
		// WeightOz is written from DefaultFormat directly, not through GetTotalOunces as the other
		// label requests do.
		writer.AddElement("WeightOz",package.DefaultFormat());
		writer.AddNumber("Width",package.Priority());
		writer.AddNumber("Length",package.LineCount());
		writer.AddNumber("Depth",package.VersionNumber());
		// NonMachinable is the inverse of ExtraFlag. ResetState sets ExtraFlag true, so the
		// default is FALSE.
		writer.AddElement("NonMachinable",this.ExtraFlag?"FALSE":"TRUE");
		// OversizeRate is TRUE only when the package's ErrorCount is 2.
		writer.AddElement("OversizeRate",package.ErrorCount()==2?"TRUE":"FALSE");
		writer.AddElement("Stealth",this.UseStealth?"TRUE":"FALSE");
		writer.AddElement("SignatureWaiver",package.ItemCount()==4?"TRUE":"FALSE");
		if(serviceType==70)
		{
			writer.AddElement("ExpressMailPremiumService",((PostageApiClient)this).HasFlagMq()?"TRUE":"FALSE");
			writer.AddElement("NoHolidayDelivery",((PostageApiClient)this).HasFlagMo()?"TRUE":"FALSE");
			writer.AddElement("NoWeekendDelivery",((PostageApiClient)this).HasFlagMu()?"TRUE":"FALSE");
		}
		// Each flag check below turns one Services attribute ON or OFF. InsuredMail uses
		// GetProviderName(RetryCount), and SignatureConfirmation is OFF exactly when ItemCount is
		// 4.
		writer.Append("<Services RegisteredMail=\"");
		writer.Append(((PostageApiClient)this).HasFlagMr()?"ON":"OFF");
		writer.Append("\" InsuredMail=\"");
		writer.Append(GetProviderName(RetryCount));
		writer.Append("\" CertifiedMail=\"");
		writer.Append((labelType==1)?"ON":"OFF");
		writer.Append("\" RestrictedDelivery=\"");
		writer.Append(((PostageApiClient)this).HasFlagCnc()?"ON":"OFF");
		writer.Append("\" CertificateOfMailing=\"");
		writer.Append(((PostageApiClient)this).HasFlagBne()?"ON":"OFF");
		writer.Append("\" ReturnReceipt=\"");
		writer.Append(((PostageApiClient)this).HasFlagBnd()?"ON":"OFF");
		writer.Append("\" SignatureConfirmation=\"");
		writer.Append(package.ItemCount()==4?"OFF":"ON");
		writer.Append("\" COD=\"");
		writer.Append(((PostageApiClient)this).HasFlagAud()?"ON":"OFF");
		writer.Append("\" />\r\n");
		writer.AddElement("CostCenter","");
		writer.AddElement("Value","");
		writer.AddElement("Description",package.ExportDate());
		writer.AddElement("ReferenceID",package.PortOfExit());
		writer.AddElement("ToName",Recipient.GetName());
		writer.AddElement("ToTitle","");
		writer.AddElement("ToCompany",Recipient.GetCompany());
		writer.AddElement("ToAddress1",base.ToAddress.GetAddress1());
		writer.AddElement("ToAddress2",base.ToAddress.GetAddress2());
		writer.AddElement("ToCity",base.ToAddress.GetCity());
		writer.AddElement("ToState",base.ToAddress.GetState());
		writer.AddElement("ToPostalCode",base.ToAddress.GetZipCode());
		writer.AddElement("ToZIP4",base.ToAddress.GetZip4());
		writer.AddElement("ToCountry",GetCountryName(base.ToAddress.GetCountryCode()));
		writer.AddElement("ToDeliveryPoint","");
		writer.AddElement("ToCarrierRoute","");
		writer.AddElement("ToReturnCode","");
		writer.AddElement("ToEMail",Recipient.GetEmail());
		writer.AddElement("ToPhone",Recipient.GetPhone());
		writer.AddElement("RubberStamp1","");
		writer.AddElement("RubberStamp2","");
		writer.AddElement("RubberStamp3","");
		writer.AddElement("ReturnAddress1","");
		writer.AddElement("ReturnAddress2","");
		writer.AddElement("ReturnAddress3","");
		writer.AddElement("ReturnAddress4","");
		writer.AddElement("ReturnAddress5","");
		writer.AddElement("ReturnAddress6","");
		writer.Append("</Package>\r\n</DAZzle>");
		// Writes the finished request under the computed file name. This path sends nothing and
		// sets no result on the package.
		SaveFile(fileName,writer);
	}

	
	/// <summary>
	/// Asks for a tracking number for the first package. ItemCount 4 picks the delivery variant and
	/// anything else the signature variant. The value returned is the package's ContactEmail after
	/// the request.
	/// </summary>
	public String RequestConfirmationNumber()
	{
		String trackingNumber="";
		ExportRecord package=(ExportRecord)Errors.GetItem(0);
		if(package.ItemCount()==4)
		{
			RequestDeliveryConfirmationPic();
		}
		else
		{
			RequestSignatureConfirmationPic();
		}
		trackingNumber=package.ContactEmail();
		return trackingNumber;
	}

	/// <summary>
	/// Cancels a pickup. Provider 1 hands off to SendCarrierPickupCancel; other providers send a
	/// USERID/PASSWORD request. ParsePickupResponse then overwrites the sender name, address, phone
	/// and pickup fields from the reply, and Status is returned.
	/// </summary>
	public String CancelCarrierPickup(String confirmationNumber)
	{
		String status="";
		if(PostageProvider==1)
		{
			return SendCarrierPickupCancel(confirmationNumber);
		}
		String apiName="CarrierPickupCancel";
		XmlRequestWriter writer=new XmlRequestWriter();
		TextBuffer requestName=new TextBuffer();
		requestName.Append(apiName);
		requestName.Append("Request");
		writer.Append("<");
		writer.Append(requestName.GetText());
		writer.Append(" USERID=\"");
		writer.Append(Settings.GetUserId());
		writer.Append("\" PASSWORD=\"");
		writer.Append(Settings.GetPassword());
		writer.Append("\">");
		writer.WriteElement("FirmName",FromName.GetCompany(),true);
		writer.WriteElement("SuiteOrApt",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("Address2",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("Urbanization","",true);
		writer.WriteElement("City",base.FromAddress.GetCity(),true);
		writer.WriteElement("State",base.FromAddress.GetState(),true);
		writer.WriteElement("ZIP5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("ZIP4",base.FromAddress.GetZip4(),true);
		writer.WriteElement("ConfirmationNumber",confirmationNumber,true);
		writer.CloseTag(requestName.GetText());
		SendXmlRequest(writer.GetText(),apiName);
		ParsePickupResponse();
		RequestXml.SelectPath("/");
		requestName.SetText("/");
		requestName.Append(RequestXml.GetElementName());
		// Status is read with an empty base path.
		status=GetXmlText("","/Status");
		return status;
	}

	/// <summary>
	/// Form-posted cancel: the XML goes in the XMLInput field, and Test is Y or N from TestMode.
	/// The last two arguments are the error number and description paths. Only Response/Status is
	/// returned.
	/// </summary>
	public String SendCarrierPickupCancel(String confirmationNumber)
	{
		String status="";
		XmlRequestWriter writer=new XmlRequestWriter();
		writer.SetEscape(EscapeXml);
		writer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
		writer.Append("<CarrierPickupCancel>\r\n");
		writer.WriteElement("AccountID",Settings.GetAccountId(),true);
		writer.WriteElement("PassPhrase",Settings.GetPassword(),true);
		writer.AddElement("Test",TestMode?"Y":"N");
		writer.WriteElement("CompanyName",FromName.GetCompany(),true);
		writer.WriteElement("SuiteOrApt",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("Address",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("City",base.FromAddress.GetCity(),true);
		writer.WriteElement("State",base.FromAddress.GetState(),true);
		writer.WriteElement("ZIP5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("ZIP4",base.FromAddress.GetZip4(),true);
		writer.WriteElement("ConfirmationNumber",confirmationNumber,true);
		writer.Append("</CarrierPickupCancel>\r\n");
		SendFormRequest("XMLInput",writer.GetText(),"CarrierPickupCancel",true,"/Response/Error/Number","/Response/Error/Description");
		RequestXml.SelectPath("/");
		status=GetXmlText("","/Response/Status");
		return status;
	}

	/// <summary>
	/// Changes a pickup. Provider 1 hands off to SendCarrierPickupChange; other providers send the
	/// full sender details, counts, weight, location and instructions. ParsePickupResponse then
	/// refreshes those fields from the reply, and Status is returned.
	/// </summary>
	public String ChangeCarrierPickup(String confirmationNumber)
	{
		String status="";
		if(PostageProvider==1)
		{
			return SendCarrierPickupChange(confirmationNumber);
		}
		String apiName="CarrierPickupChange";
		XmlRequestWriter writer=new XmlRequestWriter();
		TextBuffer requestName=new TextBuffer();
		requestName.Append(apiName);
		requestName.Append("Request");
		writer.Append("<");
		writer.Append(requestName.GetText());
		writer.Append(" USERID=\"");
		writer.Append(Settings.GetUserId());
		writer.Append("\" PASSWORD=\"");
		writer.Append(Settings.GetPassword());
		writer.Append("\">");
		writer.WriteElement("FirstName",FromName.GetFirstName(),true);
		writer.WriteElement("LastName",FromName.GetLastName(),true);
		writer.WriteElement("FirmName",FromName.GetCompany(),true);
		writer.WriteElement("SuiteOrApt",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("Address2",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("Urbanization","",true);
		writer.WriteElement("City",base.FromAddress.GetCity(),true);
		writer.WriteElement("State",base.FromAddress.GetState(),true);
		writer.WriteElement("ZIP5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("ZIP4",base.FromAddress.GetZip4(),true);
		writer.WriteElement("Phone",FromName.GetPhone(),true);
		writer.WriteElement("Extension",this.phoneExtension.GetText(),true);
		// All four Package blocks are written even when a count is 0. For example, expressCount 2
		// gives a block with ServiceType ExpressMail and Count 2.
		writer.Append("<Package><ServiceType>ExpressMail</ServiceType><Count>");
		writer.AppendInt(this.expressCount);
		writer.Append("</Count></Package>");
		writer.Append("<Package><ServiceType>International</ServiceType><Count>");
		writer.AppendInt(this.internationalCount);
		writer.Append("</Count></Package>");
		writer.Append("<Package><ServiceType>OtherPackages</ServiceType><Count>");
		writer.AppendInt(this.otherPackageCount);
		writer.Append("</Count></Package>");
		writer.Append("<Package><ServiceType>PriorityMail</ServiceType><Count>");
		writer.AppendInt(this.priorityCount);
		writer.Append("</Count></Package>");
		writer.WriteNumber("EstimatedWeight",this.estimatedWeight,true);
		writer.WriteElement("PackageLocation",GetPackageLocationName(this.packageLocation),true);
		writer.WriteElement("SpecialInstructions",this.specialInstructions.GetText(),true);
		writer.WriteElement("ConfirmationNumber",confirmationNumber,true);
		writer.CloseTag(requestName.GetText());
		SendXmlRequest(writer.GetText(),apiName);
		ParsePickupResponse();
		RequestXml.SelectPath("/");
		requestName.SetText("/");
		requestName.Append(RequestXml.GetElementName());
		status=GetXmlText("","/Status");
		return status;
	}

	/// <summary>
	/// Form-posted change request. Unlike the other path it sends no package counts or weight. It
	/// stores the returned CarrierRoute and Date into carrierRoute and ShipDate.
	/// </summary>
	public String SendCarrierPickupChange(String confirmationNumber)
	{
		String status="";
		XmlRequestWriter writer=new XmlRequestWriter();
		writer.SetEscape(EscapeXml);
		writer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
		writer.Append("<CarrierPickupChange>\r\n");
		// AccountID here comes from GetUserId.
		writer.WriteElement("AccountID",Settings.GetUserId(),true);
		writer.WriteElement("PassPhrase",Settings.GetPassword(),true);
		writer.AddElement("Test",TestMode?"Y":"N");
		writer.WriteElement("FirstName",FromName.GetFirstName(),true);
		writer.WriteElement("LastName",FromName.GetLastName(),true);
		writer.WriteElement("CompanyName",FromName.GetCompany(),true);
		writer.WriteElement("SuiteOrApt",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("Address",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("City",base.FromAddress.GetCity(),true);
		writer.WriteElement("State",base.FromAddress.GetState(),true);
		writer.WriteElement("ZIP5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("ZIP4",base.FromAddress.GetZip4(),true);
		writer.WriteElement("Phone",FromName.GetPhone(),true);
		writer.WriteElement("Extension",this.phoneExtension.GetText(),true);
		writer.WriteElement("PackageLocation",GetPackageLocationName(this.packageLocation),true);
		writer.AddElement("SpecialInstructions",this.specialInstructions.GetText());
		writer.WriteElement("ConfirmationNumber",confirmationNumber,true);
		writer.Append("</CarrierPickupChange>\r\n");
		SendFormRequest("XMLInput",writer.GetText(),"CarrierPickupChange",true,"/Response/Error/Number","/Response/Error/Description");
		RequestXml.SelectPath("/");
		this.carrierRoute.SetText(GetXmlText("","/Response/CarrierRoute"));
		this.ShipDate.SetText(GetXmlText("","/Response/Date"));
		status=GetXmlText("","/Response/Status");
		return status;
	}

	/// <summary>
	/// Asks whether pickup is available for the sender address. It returns nothing; the reply
	/// reaches callers only through the fields ParsePickupResponse sets.
	/// </summary>
	public void RequestPickupAvailability()
	{
		String apiName="CarrierPickupAvailability";
		XmlRequestWriter writer=new XmlRequestWriter();
		TextBuffer requestName=new TextBuffer();
		requestName.Append(apiName);
		requestName.Append("Request");
		writer.Append("<");
		writer.Append(requestName.GetText());
		writer.Append(" USERID=\"");
		writer.Append(Settings.GetUserId());
		writer.Append("\" PASSWORD=\"");
		writer.Append(Settings.GetPassword());
		writer.Append("\">");
		writer.WriteElement("FirmName",FromName.GetCompany(),true);
		writer.WriteElement("SuiteOrApt",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("Address2",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("Urbanization","",true);
		writer.WriteElement("City",base.FromAddress.GetCity(),true);
		writer.WriteElement("State",base.FromAddress.GetState(),true);
		writer.WriteElement("ZIP5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("ZIP4",base.FromAddress.GetZip4(),true);
		writer.CloseTag(requestName.GetText());
		SendXmlRequest(writer.GetText(),apiName);
		ParsePickupResponse();
	}

	/// <summary>
	/// Looks up an existing pickup by confirmation number. As with availability, the results land
	/// only in the fields filled by ParsePickupResponse.
	/// </summary>
	public void RequestPickupInquiry(String confirmationNumber)
	{
		String apiName="CarrierPickupInquiry";
		XmlRequestWriter writer=new XmlRequestWriter();
		TextBuffer requestName=new TextBuffer();
		requestName.Append(apiName);
		requestName.Append("Request");
		writer.Append("<");
		writer.Append(requestName.GetText());
		writer.Append(" USERID=\"");
		writer.Append(Settings.GetUserId());
		writer.Append("\" PASSWORD=\"");
		writer.Append(Settings.GetPassword());
		writer.Append("\">");
		writer.WriteElement("FirmName",FromName.GetCompany(),true);
		writer.WriteElement("SuiteOrApt",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("Address2",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("Urbanization","",true);
		writer.WriteElement("City",base.FromAddress.GetCity(),true);
		writer.WriteElement("State",base.FromAddress.GetState(),true);
		writer.WriteElement("ZIP5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("ZIP4",base.FromAddress.GetZip4(),true);
		writer.WriteElement("ConfirmationNumber",confirmationNumber,true);
		writer.CloseTag(requestName.GetText());
		SendXmlRequest(writer.GetText(),apiName);
		ParsePickupResponse();
	}

	/// <summary>
	/// Schedules a pickup and returns its confirmation number. Provider 1 uses the form-posted
	/// request instead. After the reply is parsed into the fields, the number is read from under
	/// the response root.
	/// </summary>
	public String SchedulePickup()
	{
		String confirmationNumber="";
		if(PostageProvider==1)
		{
			return SendCarrierPickupRequest();
		}
		String apiName="CarrierPickupSchedule";
		XmlRequestWriter writer=new XmlRequestWriter();
		TextBuffer requestName=new TextBuffer();
		requestName.Append(apiName);
		requestName.Append("Request");
		writer.Append("<");
		writer.Append(requestName.GetText());
		writer.Append(" USERID=\"");
		writer.Append(Settings.GetUserId());
		writer.Append("\" PASSWORD=\"");
		writer.Append(Settings.GetPassword());
		writer.Append("\">");
		writer.WriteElement("FirstName",FromName.GetFirstName(),true);
		writer.WriteElement("LastName",FromName.GetLastName(),true);
		writer.WriteElement("FirmName",FromName.GetCompany(),true);
		writer.WriteElement("SuiteOrApt",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("Address2",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("Urbanization","",true);
		writer.WriteElement("City",base.FromAddress.GetCity(),true);
		writer.WriteElement("State",base.FromAddress.GetState(),true);
		writer.WriteElement("ZIP5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("ZIP4",base.FromAddress.GetZip4(),true);
		writer.WriteElement("Phone",FromName.GetPhone(),true);
		writer.WriteElement("Extension",this.phoneExtension.GetText(),true);
		writer.Append("<Package><ServiceType>ExpressMail</ServiceType><Count>");
		writer.AppendInt(this.expressCount);
		writer.Append("</Count></Package>");
		writer.Append("<Package><ServiceType>International</ServiceType><Count>");
		writer.AppendInt(this.internationalCount);
		writer.Append("</Count></Package>");
		writer.Append("<Package><ServiceType>OtherPackages</ServiceType><Count>");
		writer.AppendInt(this.otherPackageCount);
		writer.Append("</Count></Package>");
		writer.Append("<Package><ServiceType>PriorityMail</ServiceType><Count>");
		writer.AppendInt(this.priorityCount);
		writer.Append("</Count></Package>");
		writer.WriteNumber("EstimatedWeight",this.estimatedWeight,true);
		writer.WriteElement("PackageLocation",GetPackageLocationName(this.packageLocation),true);
		writer.WriteElement("SpecialInstructions",this.specialInstructions.GetText(),true);
		writer.CloseTag(requestName.GetText());
		SendXmlRequest(writer.GetText(),apiName);
		ParsePickupResponse();
		RequestXml.SelectPath("/");
		requestName.SetText("/");
		requestName.Append(RequestXml.GetElementName());
		confirmationNumber=GetXmlText(requestName.GetText(),"/ConfirmationNumber");
		return confirmationNumber;
	}

	/// <summary>
	/// Form-posted schedule request. It returns Response/ConfirmationNumber and stores the returned
	/// route and date. Like the form-posted change, it sends no package counts or weight.
	/// </summary>
	public String SendCarrierPickupRequest()
	{
		String confirmationNumber="";
		XmlRequestWriter writer=new XmlRequestWriter();
		writer.SetEscape(EscapeXml);
		writer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
		writer.Append("<CarrierPickupRequest>\r\n");
		writer.WriteElement("AccountID",Settings.GetUserId(),true);
		writer.WriteElement("PassPhrase",Settings.GetPassword(),true);
		writer.AddElement("Test",TestMode?"Y":"N");
		writer.WriteElement("FirstName",FromName.GetFirstName(),true);
		writer.WriteElement("LastName",FromName.GetLastName(),true);
		writer.WriteElement("CompanyName",FromName.GetCompany(),true);
		writer.WriteElement("SuiteOrApt",base.FromAddress.GetAddress2(),true);
		writer.WriteElement("Address",base.FromAddress.GetAddress1(),true);
		writer.WriteElement("City",base.FromAddress.GetCity(),true);
		writer.WriteElement("State",base.FromAddress.GetState(),true);
		writer.WriteElement("ZIP5",base.FromAddress.GetZipCode(),true);
		writer.WriteElement("ZIP4",base.FromAddress.GetZip4(),true);
		writer.WriteElement("Phone",FromName.GetPhone(),true);
		writer.WriteElement("Extension",this.phoneExtension.GetText(),true);
		writer.WriteElement("PackageLocation",GetPackageLocationName(this.packageLocation),true);
		writer.AddElement("SpecialInstructions",this.specialInstructions.GetText());
		writer.Append("</CarrierPickupRequest>\r\n");
		SendFormRequest("XMLInput",writer.GetText(),"CarrierPickupRequest",true,"/Response/Error/Number","/Response/Error/Description");
		RequestXml.SelectPath("/");
		this.carrierRoute.SetText(GetXmlText("","/Response/CarrierRoute"));
		this.ShipDate.SetText(GetXmlText("","/Response/Date"));
		confirmationNumber=GetXmlText("","/Response/ConfirmationNumber");
		return confirmationNumber;
	}

	/// <summary>
	/// Resets the base state first, then this class's defaults. allowBadAddress and ExtraFlag start
	/// true, serviceType starts at 72, and PostageProvider and Flags start at 0. So by default
	/// labels go through ProcessUspsPackage and no merchandise return is made.
	/// </summary>
	public override void ResetState()
	{
		base.ResetState();
		standardizeAddress = (this.rmaBarcode = (this.addressServiceRequested = false));
		this.allowBadAddress = (this.ExtraFlag = true);
		this.automationRate = false;
		this.carrierRoute.Clear();
		this.priorityCount = (this.otherPackageCount = (this.internationalCount = (this.expressCount = 0)));
		this.facilityId.Clear();
		this.labelType = 0;
		this.insuranceCost.Clear();
		base.Description.Clear();
		this.LabelSize = 0;
		this.ImageResolution = 0;
		this.ImageRotation = 0;
		this.packageLocation = 0;
		this.fromAddress2.Reset();
		this.permitNumber.Clear();
		this.zone.Clear();
		this.toAddress2.Reset();
		this.PostageProvider = 0;
		this.poZipCode.Clear();
		this.rma.Clear();
		this.estimatedWeight = 0;
		this.Flags = 0L;
		this.phoneExtension.Clear();
		this.serviceType = 72;
		this.specialInstructions.Clear();
		this.replyPostage = false;
		this.printScanBasedLabel = false;
	}

	public override void OnCompleted()
	{
		base.OnCompleted();
	}

	/// <summary>
	/// Copies a pickup response back into the sender and pickup fields. The base path is '/' plus
	/// the response root's name. These values replace whatever the caller set before the request,
	/// and a missing element supplies whatever GetXmlText returns for it.
	/// </summary>
	private void ParsePickupResponse()
	{
		TextBuffer path=new TextBuffer();
		TextBuffer value=new TextBuffer();
		HttpSession parser=new HttpSession(null,new Object());
		RequestXml.SelectPath("/");
		path.Append("/");
		path.Append(RequestXml.GetElementName());
		FromName.SetFirstName(GetXmlText(path.GetText(),"/FirstName"));
		FromName.SetLastName(GetXmlText(path.GetText(),"/LastName"));
		FromName.SetCompany(GetXmlText(path.GetText(),"/FirmName"));
		base.FromAddress.SetAddress2(GetXmlText(path.GetText(),"/SuiteOrApt"));
		base.FromAddress.SetAddress1(GetXmlText(path.GetText(),"/Address2"));
		base.FromAddress.SetCity(GetXmlText(path.GetText(),"/City"));
		base.FromAddress.SetState(GetXmlText(path.GetText(),"/State"));
		// ZIP5 and ZIP4 are joined with a hyphen when ZIP4 is present. For example, "12345" with
		// "6789" gives "12345-6789", and with an empty ZIP4 the result is just "12345".
		value.SetText(GetXmlText(path.GetText(),"/ZIP5"));
		String zip4=GetXmlText(path.GetText(),"/ZIP4");
		if(this.TextLength(zip4)>0)
		{
			value.Append("-");
			value.Append(zip4);
		}
		base.FromAddress.SetZipCode(value.GetText());
		FromName.SetPhone(GetXmlText(path.GetText(),"/Phone"));
		this.phoneExtension.SetText(GetXmlText(path.GetText(),"/Extension"));
		this.specialInstructions.SetText(GetXmlText(path.GetText(),"/SpecialInstructions"));
		this.carrierRoute.SetText(GetXmlText(path.GetText(),"/CarrierRoute"));
		this.ShipDate.SetText(GetXmlText(path.GetText(),"/Date"));
		value.SetText(GetXmlText(path.GetText(),"/EstimatedWeight"));
		this.estimatedWeight=value.ToInt();
		// ParsePackageLocation only returns 0 to 9, so this call never hits the 432 range error.
		// Unknown text becomes 0.
		SetPackageLocation(ParsePackageLocation(GetXmlText(path.GetText(),"/PackageLocation")));
		// The counts are zeroed first, so a service type missing from the reply ends as 0 instead
		// of keeping the old count.
		SetExpressCount(0);
		SetPriorityCount(0);
		SetOtherPackageCount(0);
		SetInternationalCount(0);
		TextBuffer packages=new TextBuffer();
		packages.Append("<Packages>");
		TextBuffer response=new TextBuffer();
		// The raw response is cut from the first "<Package>" to the end of the last "</Package>";
		// 10 is the length of that closing tag, so the tag is kept. The cut is then wrapped in
		// Packages so the sibling elements share one root for the separate parser.
		response.CopyFrom(this.ResponseBuffer);
		int start=response.IndexOf("<Package>");
		int end=response.LastIndexOf("</Package>");
		// With no Package element in the response, the counts stay at the zeros set above.
		if(start!=-1&&end!=-1)
		{
			response.Slice(start,end+10);
			packages.Append(response.GetText());
			packages.Append("</Packages>");
			parser.Reset();
			parser.SetBuildDom(true);
			parser.Parse(packages.GetText());
			parser.SelectPath("/Packages");
			TextBuffer packagePath=new TextBuffer();
			TextBuffer serviceName=new TextBuffer();
			int count=parser.GetChildCount();
			// Children are addressed 1-based: the first pass reads /Packages/[1]/ServiceType and
			// /Packages/[1]/Count. Unrecognised service names are skipped, and int.Parse throws on
			// a count that is not an integer.
			for(int i=0;i<count;i++)
			{
				packagePath.SetText("/Packages/[");
				packagePath.AppendInt(i+1);
				packagePath.Append("]/ServiceType");
				parser.SelectPath(packagePath.GetText());
				serviceName.SetText(parser.GetValue());
				packagePath.SetText("/Packages/[");
				packagePath.AppendInt(i+1);
				packagePath.Append("]/Count");
				parser.SelectPath(packagePath.GetText());
				if(serviceName.Matches("ExpressMail"))
				{
					SetExpressCount(int.Parse(parser.GetValue()));
				}
				else
				{
					if(serviceName.Matches("PriorityMail"))
					{
						SetPriorityCount(int.Parse(parser.GetValue()));
					}
					else
					{
						if(serviceName.Matches("International"))
						{
							SetInternationalCount(int.Parse(parser.GetValue()));
						}
						else
						{
							if(serviceName.Matches("OtherPackages"))
							{
								SetOtherPackageCount(int.Parse(parser.GetValue()));
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Turns a service code into the text the current provider expects. For example, 71 gives
	/// "First" for provider 1 and "First Class" otherwise. 73 gives "StandardPost" for provider 1,
	/// then "Standard Post" when UseStandardPost is set, and otherwise "Parcel Post". 70, 79, 80
	/// and 81 have names only for provider 1, and 74 or any unlisted code gives "".
	/// </summary>
	private String GetServiceTypeName(int service)
	{
		switch(service)
		{
		case 70:
			if(PostageProvider==1)
			{
				return "Express";
			}
			return "";
		case 72:
			return "Priority";
		case 71:
			if(PostageProvider==1)
			{
				return "First";
			}
			return "First Class";
		case 73:
			if(PostageProvider==1)
			{
				return "StandardPost";
			}
			if(UseStandardPost)
			{
				return "Standard Post";
			}
			return "Parcel Post";
		case 75:
			if(PostageProvider==1)
			{
				return "MediaMail";
			}
			return "Media Mail";
		case 76:
			if(PostageProvider==1)
			{
				return "LibraryMail";
			}
			return "Library Mail";
		case 79:
			if(PostageProvider==1)
			{
				return "ParcelSelect";
			}
			return "";
		case 80:
			if(PostageProvider==1)
			{
				return "CriticalMail";
			}
			return "";
		case 81:
			if(PostageProvider==1)
			{
				return "StandardMail";
			}
			return "";
		}
		return "";
	}

	/// <summary>
	/// Turns a location code into provider-specific text. Provider 1 gets two-letter codes and
	/// others get the long phrase; for example, 4 gives "kd" or "Knock on Door/Ring Bell". 0 and
	/// any value outside 1 to 9 give "".
	/// </summary>
	private String GetPackageLocationName(int location)
	{
		switch(location)
		{
		case 0:
			return "";
		case 1:
			if(PostageProvider==1)
			{
				return "fd";
			}
			return "Front Door";
		case 2:
			if(PostageProvider==1)
			{
				return "bd";
			}
			return "Back Door";
		case 3:
			if(PostageProvider==1)
			{
				return "sd";
			}
			return "Side Door";
		case 4:
			if(PostageProvider==1)
			{
				return "kd";
			}
			return "Knock on Door/Ring Bell";
		case 5:
			if(PostageProvider==1)
			{
				return "mr";
			}
			return "Mail Room";
		case 6:
			if(PostageProvider==1)
			{
				return "of";
			}
			return "Office";
		case 7:
			if(PostageProvider==1)
			{
				return "rc";
			}
			return "Reception";
		case 8:
			if(PostageProvider==1)
			{
				return "im";
			}
			return "In/At Mailbox";
		case 9:
			if(PostageProvider==1)
			{
				return "ot";
			}
			return "Other";
		}
		return "";
	}

	/// <summary>
	/// Maps a long location phrase back to its code, in the same order as GetPackageLocationName.
	/// Only the long phrases are recognised, so a two-letter code or empty text gives 0.
	/// </summary>
	private int ParsePackageLocation(String location)
	{
		if(CompareText(location,"Front Door")==0)
		{
			return 1;
		}
		if(CompareText(location,"Back Door")==0)
		{
			return 2;
		}
		if(CompareText(location,"Side Door")==0)
		{
			return 3;
		}
		if(CompareText(location,"Knock on Door/Ring Bell")==0)
		{
			return 4;
		}
		if(CompareText(location,"Mail Room")==0)
		{
			return 5;
		}
		if(CompareText(location,"Office")==0)
		{
			return 6;
		}
		if(CompareText(location,"Reception")==0)
		{
			return 7;
		}
		if(CompareText(location,"In/At Mailbox")==0)
		{
			return 8;
		}
		if(CompareText(location,"Other")==0)
		{
			return 9;
		}
		return 0;
	}
	
	/// <summary>
	/// Handles a get or set of one named field. A set stores the value and falls through to return
	/// "", while a get returns the stored value as text. Postnet answers only gets, so a set of it
	/// also returns "". EndiciaLabelType is stored without a range check, and any name not matched
	/// here goes to the base class.
	/// </summary>
	protected internal override String ProcessRequest(FieldReader field)
	{
		if(field.Matches("EMCAAccount"))
		{
			if(!field.IsGet())
			{
				this.SetImageParameters(field.GetText());
			}
			else
			{
				return HasFlagBnd();
			}
		}
		else
		{
			if(field.Matches("EMCAPassword"))
			{
				if(!field.IsGet())
				{
					this.SetEmcaPassword(field.GetText());
				}
				else
				{
					return HasFlagBne();
				}
			}
			else
			{
				if(field.Matches("Postnet"))
				{
					if(field.IsGet())
					{
						return HasFlagMy();
					}
				}
				else
				{
					if(field.Matches("AllowBadAddress"))
					{
						if(!field.IsGet())
						{
							allowBadAddress = field.GetBool();
						}
						else
						{
							return allowBadAddress?"True":"False";
						}
					}
					else
					{
						if(field.Matches("CarrierRoute"))
						{
							if(!field.IsGet())
							{
								this.carrierRoute.SetText(field.GetValue());
							}
							else
							{
								return this.carrierRoute.GetText();
							}
						}
						else
						{
							if(field.Matches("SpecialInstructions"))
							{
								if(!field.IsGet())
								{
									this.specialInstructions.SetText(field.GetValue());
								}
								else
								{
									return this.specialInstructions.GetText();
								}
							}
							else
							{
								if(field.Matches("SenderPhoneExt"))
								{
									if(!field.IsGet())
									{
										this.phoneExtension.SetText(field.GetValue());
									}
									else
									{
										return this.phoneExtension.GetText();
									}
								}
								else
								{
									if(field.Matches("EndiciaLabelType"))
									{
										if(!field.IsGet())
										{
											// The label type is kept as given. A value outside 0
											// to 2 later writes an empty LabelType attribute in
											// the form-posted label.
											this.labelType = field.GetInt();
										}
										else
										{
											return "" + this.labelType;
										}
									}
									else
									{
										if(field.Matches("FacilityId"))
										{
											if(!field.IsGet())
											{
												this.facilityId.SetText(field.GetValue());
											}
											else
											{
												return this.facilityId.GetText();
											}
										}
										else
											if(field.Matches("EndiciaReplyPostage"))
											{
												if(!field.IsGet())
												{
													this.replyPostage = field.GetBool();
												}
												else
												{
													return this.replyPostage?"True":"False";
												}
											}
											else
												if(field.Matches("EndiciaPrintScanBasedLabel"))
												{
													if(!field.IsGet())
													{
														this.printScanBasedLabel = field.GetBool();
													}
													else
													{
														return this.printScanBasedLabel?"True":"False";
													}
												}
												else
												{
													return base.ProcessRequest(field);
												}
									}
								}
							}
						}
					}
				}
			}
		}
		// Reached after every successful set, and after a set of the get-only Postnet field.
		return "";
	}
}
}
