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
		TextBuffer destinationPostalCode=new TextBuffer();
		
		bool getTrackingSummary;
		int trackingMode;

		#endregion

		#region Protected fields
		protected internal ObjectList events=new ObjectList();
		#endregion
		
		#region Internal members
		internal ITrackErrorNotifier trackingClient;
		#endregion
		
		#region Public methods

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
			mailingDateTo.A(value);
		} // SetMailingDateTo
		
		public void SetUsername(string value){
			destinationPostalCode.A(value);
		} // SetUsername
		
		public void SetLanguage(string value){
			mailingDateFrom.A(value);
		} // SetLanguage
		
		public void ExecuteGet(string value){
			customerNumber.A(value);
		} // ExecuteGet
		
		
		public override void Reset(){
			
			trackingMode=0;
			
			mailingDateTo.y();
			expectedDeliveryDate.y();
			mailingDateFrom.y();
			customerNumber.y();
			signatoryName.y();
			
			events.Clear();
			pin.y();
			
			getTrackingSummary=false;
			
			base.Reset();
		} // Reset

		public void PrepareTrackingRequest(string trackingNumber){
			TextBuffer url=new TextBuffer();
			
			if (trackingMode==0 && getTrackingSummary) {
				url.n("vis/track/pin/");
				url.MI(trackingNumber);
				url.n("/summary");
				
			} else if (trackingMode==1){
				if (getTrackingSummary) {
					url.n("vis/track/dnc/");
					url.MI(trackingNumber);
					url.n("/summary");
					
				} else {
					url.n("vis/track/dnc/");
					url.MI(trackingNumber);
					url.n("/detail");
				}
				
			} else if (trackingMode==2){ //Reference Number with customer number
				url.n("vis/track/ref/summary?");
				url.n("mailingDateFrom=");
				url.n(mailingDateFrom.q());
				url.n("&mailingDateTo=");
				url.n(mailingDateTo.q());
				url.n("&referenceNumber=");
				url.MI(trackingNumber);
				
				if (((LicenseChecker)this).Lv(customerNumber.q())>0) {
					url.n("&customerNumber=");
					url.n(customerNumber.q());
				}
				
				if (destinationPostalCode.H()>0) {
					url.n("&destinationPostalCode=");
					url.n(destinationPostalCode.q());
				}
				
			} else{
				url.n("vis/track/pin/");
				url.MI(trackingNumber);
				url.n("/detail");
			}
			
			SetAccept("application/vnd.cpc.track+xml");
			
			base.ExecuteGet(url.q());
			CheckErrors();
			
			OnRequestComplete();
		} // PrepareTrackingRequest
		
		public void FetchDeliveryCertificate(string trackingNumber,string fileName){
			TextBuffer url=new TextBuffer();
			TextBuffer image=new TextBuffer();
			url.n("ot/certificate/");
			url.n(trackingNumber);
			
			SetAccept("application/vnd.cpc.track+xml");
			base.ExecuteGet(url.q());
			CheckErrors();
			
			if (((LicenseChecker)this).Lv(fileName)==0) {
				fileName=base.Fv("/delivery-confirmation-certificate/filename");
			}
			image.A(base.Fv("/delivery-confirmation-certificate/image"));

			image.n();
			
			Mv(fileName,image);
		} // FetchDeliveryCertificate

		public override void OnRequestComplete(){
			
			events.Clear();
			
			TextBuffer dateTime=new TextBuffer();
			TextBuffer year=new TextBuffer();
			TextBuffer month=new TextBuffer();
			TextBuffer day=new TextBuffer();
			TextBuffer hour=new TextBuffer();
			TextBuffer minute=new TextBuffer();
			TextBuffer second=new TextBuffer();
			
			if (getTrackingSummary) {
				TrackingEvent trackingEvent=new TrackingEvent();
				
				Language.A(base.Fv("/tracking-summary/pin-summary/mailed-on-date"));
				pin.A(base.Fv("/tracking-summary/pin-summary/pin"));
				signatoryName.A(base.Fv("/tracking-summary/pin-summary/signatory-name"));
				expectedDeliveryDate.A(base.Fv("/tracking-summary/pin-summary/expected-delivery-date"));
				
				dateTime.A(base.Fv("/tracking-summary/pin-summary/event-date-time"));
				dateTime.x(0,dateTime.ML(":")-1);
				year.A(dateTime.q());
				year.x(0,3);
				
				month.A(dateTime.q());
				month.x(4,5);
				
				day.A(dateTime.q());
				day.w(6);
				
				dateTime.A(year.q());
				dateTime.n("-");
				dateTime.n(month.q());
				dateTime.n("-");
				dateTime.n(day.q());
				trackingEvent.SetDate(dateTime.q());
				

				dateTime.A(base.Fv("/tracking-summary/pin-summary/event-date-time"));
				dateTime.w(dateTime.ML(":")+1);
				hour.A(dateTime.q());
				hour.x(0,1);
				
				minute.A(dateTime.q());
				minute.x(2,3);
				
				second.A(dateTime.q());
				second.w(4);
	
				dateTime.A(hour.q());
				dateTime.n(":");
				dateTime.n(minute.q());
				dateTime.n(":");
				dateTime.n(second.q());
				trackingEvent.SetTime(dateTime.q());
				

				trackingEvent.SetDescription(base.Fv("/tracking-summary/pin-summary/event-description"));
				trackingEvent.SetLocation(base.Fv("/tracking-summary/pin-summary/event-location"));

				events.Add(trackingEvent);
				
			} else {
				expectedDeliveryDate.A(base.Fv("/tracking-detail/expected-delivery-date"));
				pin.A(base.Fv("/tracking-detail/pin"));
				
				int count=MM("/tracking-detail/significant-events/","occurrence");
				for (int index=0;index<count;++index){
					TrackingEvent trackingEvent=new TrackingEvent();
					trackingEvent.SetDate(MC("/tracking-detail/significant-events/[%i]/event-date",index));
					trackingEvent.SetTime(MC("/tracking-detail/significant-events/[%i]/event-time",index));
					trackingEvent.SetDescription(MC("/tracking-detail/significant-events/[%i]/event-description",index));
					trackingEvent.SetSite(MC("/tracking-detail/significant-events/[%i]/event-site",index));
					trackingEvent.SetProvince(MC("/tracking-detail/significant-events/[%i]/event-province",index));
					events.Add(trackingEvent);
					
					dateTime.A(MC("/tracking-detail/significant-events/[%i]/signatory-name",index));
					if (((LicenseChecker)this).Lv(dateTime.q())>0) {
						signatoryName.A(dateTime.q());
					}
				}
			}
		} // OnRequestComplete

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
