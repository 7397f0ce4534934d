/*
 * Sends tracking requests through the base client and turns the reply into TrackingEvent objects
 * plus a few summary fields. PrepareTrackingRequest builds the path from trackingMode and the
 * GetTrackingSummary option, issues the GET, checks errors and then calls OnRequestComplete.
 * OnRequestComplete clears and refills the events list, choosing summary or detail response paths
 * by that flag. FetchDeliveryCertificate fetches a certificate and hands its image to Mv. Reset
 * clears the stored values before base.Reset runs.
 */
using MimeCore;
using nsoftware.InShip;
namespace MimeCore{
	sealed class TrackingRequest:PostalServiceClient{
		
		#region Private fields

		TextBuffer mailingDateTo=new TextBuffer();
		TextBuffer expectedDeliveryDate=new TextBuffer();
		TextBuffer mailingDateFrom=new TextBuffer();
		TextBuffer customerNumber=new TextBuffer();
		TextBuffer signatoryName=new TextBuffer();
		TextBuffer pin=new TextBuffer();
		/// <summary>
		/// Stored by SetUsername and added to the request path only in trackingMode 2.
		/// </summary>
		TextBuffer destinationPostalCode=new TextBuffer();
		
		bool getTrackingSummary;
		int trackingMode;

		#endregion

		#region Protected fields
		/// <summary>
		/// Filled by OnRequestComplete and returned as the same list object by GetEvents, so what a
		/// caller holds changes on the next request.
		/// </summary>
		protected internal ObjectList events=new ObjectList();
		#endregion
		
		#region Internal members
		internal ITrackErrorNotifier trackingClient;
		#endregion
		
		#region Public methods

		/// <summary>
		/// Keeps owner as trackingClient only when it implements ITrackErrorNotifier. An
		/// EngineException from Reset is discarded so construction still completes.
		/// </summary>
		public TrackingRequest(object owner,object context):base(owner,context){
			
			if (owner is ITrackErrorNotifier){
				trackingClient=(ITrackErrorNotifier)owner;
			}
			
			try{
				Reset();
			}catch (EngineException){
			}
		} // new TrackingRequest


		public int GetTrackingMode(){
			return trackingMode;
		} // GetTrackingMode

		public string GetMailingDateTo(){
			return mailingDateTo.q();
		} // GetMailingDateTo
		public string GetExpectedDeliveryDate(){
			return expectedDeliveryDate.q();
		} // GetExpectedDeliveryDate
		public string GetDestinationPostalCode(){
			return destinationPostalCode.q();
		} // GetDestinationPostalCode
		public string GetMailingDateFrom(){
			return mailingDateFrom.q();
		} // GetMailingDateFrom
		public string GetCustomerNumber(){
			return customerNumber.q();
		} // GetCustomerNumber
		public string GetSignatoryName(){
			return signatoryName.q();
		} // GetSignatoryName
		public string GetPin(){
			return pin.q();
		} // GetPin

		public ObjectList GetEvents(){
			return events;
		} // GetEvents

		public void SetTrackingMode(int mode){
			trackingMode=mode;
		} // SetTrackingMode

		public void SetMailingDateTo(string value){
			mailingDateTo.SetText(value);
		} // SetMailingDateTo
		
		/// <summary>
		/// Stores value as destinationPostalCode.
		/// </summary>
		public void SetUsername(string value){
			destinationPostalCode.SetText(value);
		} // SetUsername
		
		/// <summary>
		/// Stores value as mailingDateFrom.
		/// </summary>
		public void SetLanguage(string value){
			mailingDateFrom.SetText(value);
		} // SetLanguage
		
		/// <summary>
		/// Only stores value as customerNumber and sends nothing. That is why
		/// PrepareTrackingRequest and FetchDeliveryCertificate call base.ExecuteGet explicitly;
		/// without the base prefix they would reach this method.
		/// </summary>
		public void ExecuteGet(string value){
			customerNumber.SetText(value);
		} // ExecuteGet
		
		
		/// <summary>
		/// Clears this class's state before base.Reset; destinationPostalCode is not among the
		/// cleared values.
		/// </summary>
		public override void Reset(){
			
			trackingMode=0;
			
			mailingDateTo.Clear();
			expectedDeliveryDate.Clear();
			mailingDateFrom.Clear();
			customerNumber.Clear();
			signatoryName.Clear();
			
			events.Clear();
			pin.Clear();
			
			getTrackingSummary=false;
			
			base.Reset();
		} // Reset

		/// <summary>
		/// Mode 0 with the summary flag uses the pin summary path, mode 1 the dnc summary or detail
		/// path, and mode 2 a ref summary query. Every other case, such as mode 0 without the flag
		/// or mode 5, falls to pin detail. Example: mode 0, flag off, number 123 gives
		/// vis/track/pin/123/detail.
		/// </summary>
		public void PrepareTrackingRequest(string trackingNumber){
			TextBuffer url=new TextBuffer();
			
			if (trackingMode==0 && getTrackingSummary) {
				url.Append("vis/track/pin/");
				url.AppendUrlEncoded(trackingNumber);
				url.Append("/summary");
				
			} else if (trackingMode==1){
				if (getTrackingSummary) {
					url.Append("vis/track/dnc/");
					url.AppendUrlEncoded(trackingNumber);
					url.Append("/summary");
					
				} else {
					url.Append("vis/track/dnc/");
					url.AppendUrlEncoded(trackingNumber);
					url.Append("/detail");
				}
				
			} else if (trackingMode==2){ //Reference Number with customer number
				// The mailing dates, customer number and postal code are appended as stored, and
				// only the reference number is URL-encoded. Each optional parameter is added only
				// when its value passes its test.
				url.Append("vis/track/ref/summary?");
				url.Append("mailingDateFrom=");
				url.Append(mailingDateFrom.q());
				url.Append("&mailingDateTo=");
				url.Append(mailingDateTo.q());
				url.Append("&referenceNumber=");
				url.AppendUrlEncoded(trackingNumber);
				
				if (((LicenseChecker)this).Lv(customerNumber.q())>0) {
					url.Append("&customerNumber=");
					url.Append(customerNumber.q());
				}
				
				if (destinationPostalCode.Length()>0) {
					url.Append("&destinationPostalCode=");
					url.Append(destinationPostalCode.q());
				}
				
			} else{
				url.Append("vis/track/pin/");
				url.AppendUrlEncoded(trackingNumber);
				url.Append("/detail");
			}
			
			SetAccept("application/vnd.cpc.track+xml");
			
			base.ExecuteGet(url.q());
			CheckErrors();
			
			// OnRequestComplete picks its response paths by getTrackingSummary alone, not by
			// trackingMode.
			OnRequestComplete();
		} // PrepareTrackingRequest
		
		/// <summary>
		/// The tracking number is appended as given. When fileName fails the Lv test, the name
		/// comes from the response's filename element; the image text goes through DecodeIfBase64
		/// before Mv receives it.
		/// </summary>
		public void FetchDeliveryCertificate(string trackingNumber,string fileName){
			TextBuffer url=new TextBuffer();
			TextBuffer image=new TextBuffer();
			url.Append("ot/certificate/");
			url.Append(trackingNumber);
			
			SetAccept("application/vnd.cpc.track+xml");
			base.ExecuteGet(url.q());
			CheckErrors();
			
			if (((LicenseChecker)this).Lv(fileName)==0) {
				fileName=base.Fv("/delivery-confirmation-certificate/filename");
			}
			image.SetText(base.Fv("/delivery-confirmation-certificate/image"));

			image.DecodeIfBase64();
			
			Mv(fileName,image);
		} // FetchDeliveryCertificate

		public override void OnRequestComplete(){
			
			// Clearing first keeps events from an earlier request out of this one.
			events.Clear();
			
			TextBuffer dateTime=new TextBuffer();
			TextBuffer year=new TextBuffer();
			TextBuffer month=new TextBuffer();
			TextBuffer day=new TextBuffer();
			TextBuffer hour=new TextBuffer();
			TextBuffer minute=new TextBuffer();
			TextBuffer second=new TextBuffer();
			
			// Summary mode builds exactly one event. It also writes the mailed-on date into
			// Language and overwrites pin, signatory name and expected delivery date.
			if (getTrackingSummary) {
				TrackingEvent trackingEvent=new TrackingEvent();
				
				Language.SetText(base.Fv("/tracking-summary/pin-summary/mailed-on-date"));
				pin.SetText(base.Fv("/tracking-summary/pin-summary/pin"));
				signatoryName.SetText(base.Fv("/tracking-summary/pin-summary/signatory-name"));
				expectedDeliveryDate.SetText(base.Fv("/tracking-summary/pin-summary/expected-delivery-date"));
				
				// The part of event-date-time before the first colon is cut at fixed offsets into
				// year, month and day pieces, which are rejoined with hyphens as the event date.
				dateTime.SetText(base.Fv("/tracking-summary/pin-summary/event-date-time"));
				dateTime.Crop(0,dateTime.IndexOf(":")-1);
				year.SetText(dateTime.q());
				year.Crop(0,3);
				
				month.SetText(dateTime.q());
				month.Crop(4,5);
				
				day.SetText(dateTime.q());
				day.RemoveFirst(6);
				
				dateTime.SetText(year.q());
				dateTime.Append("-");
				dateTime.Append(month.q());
				dateTime.Append("-");
				dateTime.Append(day.q());
				trackingEvent.SetDate(dateTime.q());
				

				// Re-reads the full value and keeps the part after the first colon, cutting it at
				// fixed offsets into hour, minute and second pieces joined with colons as the
				// event time.
				dateTime.SetText(base.Fv("/tracking-summary/pin-summary/event-date-time"));
				dateTime.RemoveFirst(dateTime.IndexOf(":")+1);
				hour.SetText(dateTime.q());
				hour.Crop(0,1);
				
				minute.SetText(dateTime.q());
				minute.Crop(2,3);
				
				second.SetText(dateTime.q());
				second.RemoveFirst(4);
	
				dateTime.SetText(hour.q());
				dateTime.Append(":");
				dateTime.Append(minute.q());
				dateTime.Append(":");
				dateTime.Append(second.q());
				trackingEvent.SetTime(dateTime.q());
				

				trackingEvent.SetDescription(base.Fv("/tracking-summary/pin-summary/event-description"));
				trackingEvent.SetLocation(base.Fv("/tracking-summary/pin-summary/event-location"));

				events.Add(trackingEvent);
				
			} else {
				// Detail mode adds one event per indexed significant-event entry, in index order,
				// reading date, time, description, site and province.
				expectedDeliveryDate.SetText(base.Fv("/tracking-detail/expected-delivery-date"));
				pin.SetText(base.Fv("/tracking-detail/pin"));
				
				int count=MM("/tracking-detail/significant-events/","occurrence");
				for (int index=0;index<count;++index){
					TrackingEvent trackingEvent=new TrackingEvent();
					trackingEvent.SetDate(MC("/tracking-detail/significant-events/[%i]/event-date",index));
					trackingEvent.SetTime(MC("/tracking-detail/significant-events/[%i]/event-time",index));
					trackingEvent.SetDescription(MC("/tracking-detail/significant-events/[%i]/event-description",index));
					trackingEvent.SetSite(MC("/tracking-detail/significant-events/[%i]/event-site",index));
					trackingEvent.SetProvince(MC("/tracking-detail/significant-events/[%i]/event-province",index));
					events.Add(trackingEvent);
					
					// dateTime is reused as scratch here. Each event whose signatory name passes
					// the Lv test overwrites signatoryName, so the highest-index such event wins;
					// if none pass, signatoryName keeps its earlier value.
					dateTime.SetText(MC("/tracking-detail/significant-events/[%i]/signatory-name",index));
					if (((LicenseChecker)this).Lv(dateTime.q())>0) {
						signatoryName.SetText(dateTime.q());
					}
				}
			}
		} // OnRequestComplete

		/// <summary>
		/// GetTrackingSummary is the only option handled here. It is returned as "True" or "False"
		/// when option.y() is true and stored otherwise; other names go to base.ProcessOption.
		/// </summary>
		protected internal override string ProcessOption(FieldReader option){

			if (option.A("GetTrackingSummary")){
				if (option.y()){
					return ""+getTrackingSummary;
				}else{
					getTrackingSummary=option.I();
					return "";
				}
			}else return base.ProcessOption(option);

		}

		#endregion
		
	}
}
