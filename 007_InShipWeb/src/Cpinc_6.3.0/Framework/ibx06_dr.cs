namespace MimeCore {
internal sealed class PostOfficeLocator : PostalServiceClient {
  // private members
  private PostalAddress2 address = new PostalAddress2();
  private TextBuffer scratch = new TextBuffer();
  private TextBuffer coordinates = new TextBuffer();
  private int maxResults;
  private bool deliveryToPostOffice;
  private ObjectList postOffices = new ObjectList();
  private bool fetchDetails;
  private bool ignoreHttpErrors;
  internal IAddressErrorNotifier Host;

  // accessors
  public new ObjectList GetConfig() { return postOffices; }
  public new PostalAddress2 GetTickCount() { return address; }
  public void SetAddress( PostalAddress2 value ) {
    address = value;
  }
  public new bool GetUsername() { return fetchDetails; }
  public new string GetPassword() { return coordinates.q(); }
  public new int GetLanguage() { return maxResults; }
  public void SetFetchDetails( bool value ) {
    fetchDetails = value;
  }
  public new void SetUsername( string value ) {
    coordinates.A( value );
  }
  public void SetMaxResults( int value ) {
    maxResults = value;
  }

  public PostOfficeLocator( object owner, object state ) : base( owner, state ) {

    if (owner is IAddressErrorNotifier) {
      this.Host = (IAddressErrorNotifier) owner;
    }
    
    try {
      Reset();
    }
    catch ( EngineException ) {
    }
  }
  public new void GetResponseText() {
    TextBuffer query = new TextBuffer();
    query.n( "rs/postoffice" );
    query.n( "?d2po=" );
    query.n( deliveryToPostOffice ? "true" : "false" );
    query.n( "&maximum=" );
    query.j( maxResults );

    if( coordinates.H() > 0 ) {
      TextBuffer latitude = new TextBuffer();
      TextBuffer longitude = new TextBuffer();
      latitude.A( coordinates.q() );
      longitude.A( coordinates.q() );

      int comma = coordinates.ML( "," );

      latitude.x( 0, comma );
      latitude.d();

      longitude.w( comma + 1 );
      longitude.d();

      query.n( "&latitude=" );
      query.n( latitude.q() );
      query.n( "&longitude=" );
      query.n( longitude.q() );
    }
    else if( Lv( address.GetPostalCode() ) > 0 ) {
      query.n( "&postalCode=" );
      query.MI( address.GetPostalCode() );
    }
    else if( Lv( address.GetProvince() ) > 0 && Lv( address.GetCity() ) > 0 ) {
      query.n( "&province=" );
      query.MI( address.GetProvince() );
      query.n( "&city=" );
      query.MI( address.GetCity() );

      if( Lv( address.GetStreet() ) > 0 ) {
        query.n( "&streetName=" );
        query.MI( address.GetStreet() );
      }
    }
    else {
      throw new EngineException( 593, "The geographic coordinates, postal code, or city and province were not provided." );
    }
    Fn( "application/vnd.cpc.postoffice+xml" );
    ExecuteGet( query.q() );
    CheckErrors();
    OnRequestComplete();
  }
  public override void OnRequestComplete() {
    TextBuffer details = new TextBuffer();
    TextBuffer href = new TextBuffer();
    TextBuffer mediaType = new TextBuffer();
    TextBuffer text = new TextBuffer();

    string listPath = "/post-office-list/";
    string detailPath = "/post-office-detail/";

    postOffices.Clear();
    int count = MM( listPath, "post-office" );

    for( int i = 0; i < count; i++ ) {
      ShippingRequest office = new ShippingRequest();
      int index = T( listPath, "post-office", i + 1 ) - 1 ;

      office.SetRecipientName( S( listPath, index, "/address/city" ) );

      text.A( S( listPath, index, "/address/latitude" ) );
      text.n( ", " );
      text.n( S( listPath, index, "/address/longitude" ) );
      office.SetReturnTo( text.q() );
      office.SetRecipientPhone( S( listPath, index, "/address/postal-code" ) );
      office.SetRecipientAddress( S( listPath, index, "/address/province" ) );
      office.SetRecipientCompany( S( listPath, index, "/address/office-address" ) );
      office.SetDestination( S( listPath, index, "/distance" ) );
      office.SetSender( S( listPath, index, "/location" ) );
      office.SetReference( S( listPath, index, "/name" ) );
      office.SetNote( S( listPath, index, "/office-id" ) );

      text.A( S( listPath, index, "/bilingual-designation" ) );
      text.I();
      if( I( text.q(), "true" ) == 0 ) {
        office.SetReturnRequested( true );
      }
      else {
        office.SetReturnRequested( false );
      
      }
      if( fetchDetails ) {
        text.A( listPath );
        text.n( "[" );
        text.j( index + 1 );
        text.n( "]/link[@rel='detail']" );
        if( avi.LK( text.q() ) ) {
          avi.LT( text.q() );
          href.A( avi.Lq( "href" ) );
          mediaType.A( avi.Lq( "media-type" ) );
        }
        try {
          SendWithRetry( href, mediaType, details );
        }
        catch ( EngineException ) {
          text.A( "Unable to retrieve the location details from " );
          text.n( href.q() );
          text.n( ".\r\n" );

          if( !ignoreHttpErrors ) {
            throw new EngineException( 527, text.q() );
          }
          WarningText.n( text.q() );
          postOffices.Add( office );
          continue;
        }
        HttpSession detail = new HttpSession( null, new object() );
        detail.EZ();
        detail.Ld( true );
        detail.LH( true );
        detail.LI( details.q() );
        office.EnsureParcelCount( n( detail, detailPath, "hours-list" ) );

        for( int day = 1; day <= office.GetParcelCount(); day++ ) {
          TextBuffer hours = new TextBuffer();
          int dayIndex = H( detail, detailPath, "hours-list", day ) - 1;

          office.SelectParcel( day - 1 );
          office.SetParcelQuantity( v( detail, detailPath, dayIndex, "/day" ) );

          int times = y( detail, detailPath, "time", dayIndex + 1 );
          for( int t = 1; t <= times; t++ ) {
            if( t == 2 || t == 4 ) {
              hours.n( "-" );
            }
            else if( t == 3 ) {
              hours.n( "," );
            }
            int timeIndex = q( detail, detailPath, dayIndex + 1, "time", t ) - 1;
            hours.n( q( detail, detailPath, dayIndex, timeIndex ) );
          }
          if( times == 1 || times == 3 ) {
            hours.n( "-00:00" );
          }
          office.SetParcelDescription( hours.q() );
        }
      }
      postOffices.Add( office );
    }
  }
  public override void Reset() {
    // Initialize all component properties.
    base.Reset();

    postOffices.Clear();
    address.Clear();
    scratch.y();
    coordinates.y();

    maxResults = 10;
    ignoreHttpErrors = false;
  }
  protected internal override string ProcessOption( FieldReader option ) {
    if( option.A( "IgnoreHTTPErrors" ) ) {
      if( option.y() ) {
        return "" + ignoreHttpErrors;
      }
      else {
        ignoreHttpErrors = option.I();
        return "";
      }
    }
    else if( option.A( "Warning" ) ) {
      if( option.y() ) {
        return WarningText.q();
      }
      return "";
    }
    return base.ProcessOption( option );
  }
}
}
