/*
 * Searches for post offices and turns the XML reply into a list of ShippingRequest records.
 * GetResponseText builds a query from coordinates, a postal code, or a province and city, sends it
 * with the base ExecuteGet, lets CheckErrors throw on a reported message, and then calls
 * OnRequestComplete to read each office. When fetchDetails is set, each office's detail link is
 * fetched with SendWithRetry, and its hours are stored as one parcel slot per hours-list entry.
 * ProcessOption adds the IgnoreHTTPErrors and Warning options to the base options.
 */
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
    coordinates.SetText( value );
  }
  public void SetMaxResults( int value ) {
    maxResults = value;
  }

  /// <summary>
  /// Host is set only when the owner implements IAddressErrorNotifier and otherwise stays null; an
  /// EngineException from Reset is swallowed, so construction does not fail on it.
  /// </summary>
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
  /// <summary>
  /// The first usable criterion wins, in this order: coordinates, postal code, then province with
  /// city (plus street when Lv of it is positive). Error 593 is thrown when none applies.
  /// </summary>
  public new void GetResponseText() {
    TextBuffer query = new TextBuffer();
    query.Append( "rs/postoffice" );
    query.Append( "?d2po=" );
    query.Append( deliveryToPostOffice ? "true" : "false" );
    query.Append( "&maximum=" );
    query.AppendNumber( maxResults );

    // For example, "45.5, -73.6" has its comma at index 4, so latitude keeps the part before it
    // and longitude the part after it, each trimmed, giving "45.5" and "-73.6".
    if( coordinates.Length() > 0 ) {
      TextBuffer latitude = new TextBuffer();
      TextBuffer longitude = new TextBuffer();
      latitude.SetText( coordinates.q() );
      longitude.SetText( coordinates.q() );

      int comma = coordinates.IndexOf( "," );

      latitude.Crop( 0, comma );
      latitude.Trim();

      longitude.RemoveFirst( comma + 1 );
      longitude.Trim();

      query.Append( "&latitude=" );
      query.Append( latitude.q() );
      query.Append( "&longitude=" );
      query.Append( longitude.q() );
    }
    else if( Lv( address.GetPostalCode() ) > 0 ) {
      query.Append( "&postalCode=" );
      query.AppendUrlEncoded( address.GetPostalCode() );
    }
    else if( Lv( address.GetProvince() ) > 0 && Lv( address.GetCity() ) > 0 ) {
      query.Append( "&province=" );
      query.AppendUrlEncoded( address.GetProvince() );
      query.Append( "&city=" );
      query.AppendUrlEncoded( address.GetCity() );

      if( Lv( address.GetStreet() ) > 0 ) {
        query.Append( "&streetName=" );
        query.AppendUrlEncoded( address.GetStreet() );
      }
    }
    else {
      throw new EngineException( 593, "The geographic coordinates, postal code, or city and province were not provided." );
    }
    // CheckErrors must run before OnRequestComplete, so that a reported message throws before the
    // result list is cleared and refilled.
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

    // The list is rebuilt on each reply. T gives a one-based position, hence the minus one for
    // index.
    postOffices.Clear();
    int count = MM( listPath, "post-office" );

    for( int i = 0; i < count; i++ ) {
      ShippingRequest office = new ShippingRequest();
      int index = T( listPath, "post-office", i + 1 ) - 1 ;

      // The office fields are stored in this order: city, "latitude, longitude", postal code,
      // province, office address, distance, location, name and office ID go to RecipientName,
      // ReturnTo, RecipientPhone, RecipientAddress, RecipientCompany, Destination, Sender,
      // Reference and Note.
      office.SetRecipientName( S( listPath, index, "/address/city" ) );

      text.SetText( S( listPath, index, "/address/latitude" ) );
      text.Append( ", " );
      text.Append( S( listPath, index, "/address/longitude" ) );
      office.SetReturnTo( text.q() );
      office.SetRecipientPhone( S( listPath, index, "/address/postal-code" ) );
      office.SetRecipientAddress( S( listPath, index, "/address/province" ) );
      office.SetRecipientCompany( S( listPath, index, "/address/office-address" ) );
      office.SetDestination( S( listPath, index, "/distance" ) );
      office.SetSender( S( listPath, index, "/location" ) );
      office.SetReference( S( listPath, index, "/name" ) );
      office.SetNote( S( listPath, index, "/office-id" ) );

      // ReturnRequested is true only when I, comparing the trimmed bilingual-designation value
      // with "true", returns 0.
      text.SetText( S( listPath, index, "/bilingual-designation" ) );
      text.Trim();
      if( I( text.q(), "true" ) == 0 ) {
        office.SetReturnRequested( true );
      }
      else {
        office.SetReturnRequested( false );
      
      }
      if( fetchDetails ) {
        // For index 2, the XPath built is "/post-office-list/[3]/link[@rel='detail']".
        text.SetText( listPath );
        text.Append( "[" );
        text.AppendNumber( index + 1 );
        text.Append( "]/link[@rel='detail']" );
        if( avi.LK( text.q() ) ) {
          avi.LT( text.q() );
          href.SetText( avi.Lq( "href" ) );
          mediaType.SetText( avi.Lq( "media-type" ) );
        }
        try {
          // With IgnoreHTTPErrors set, a failed detail fetch adds a line to WarningText and keeps
          // the office without hours; otherwise error 527 is thrown and the loop stops.
          SendWithRetry( href, mediaType, details );
        }
        catch ( EngineException ) {
          text.SetText( "Unable to retrieve the location details from " );
          text.Append( href.q() );
          text.Append( ".\r\n" );

          if( !ignoreHttpErrors ) {
            throw new EngineException( 527, text.q() );
          }
          WarningText.Append( text.q() );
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
          // Times are joined as start-end pairs: "-" goes before the second and fourth values and
          // "," before the third, so A, B, C, D give "A-B,C-D". A count of 1 or 3 gets "-00:00"
          // appended, so a single A gives "A-00:00".
          for( int t = 1; t <= times; t++ ) {
            if( t == 2 || t == 4 ) {
              hours.Append( "-" );
            }
            else if( t == 3 ) {
              hours.Append( "," );
            }
            int timeIndex = q( detail, detailPath, dayIndex + 1, "time", t ) - 1;
            hours.Append( q( detail, detailPath, dayIndex, timeIndex ) );
          }
          if( times == 1 || times == 3 ) {
            hours.Append( "-00:00" );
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
    scratch.Clear();
    coordinates.Clear();

    // maxResults is sent as the maximum query parameter.
    maxResults = 10;
    ignoreHttpErrors = false;
  }
  protected internal override string ProcessOption( FieldReader option ) {
    // When y() holds, the current flag is returned as text; otherwise the flag is set from I().
    // Warning only reads the collected detail-fetch failures, and other names fall through to the
    // base class.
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
