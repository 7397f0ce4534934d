/*
 * Base class for the postal web-service clients. It holds the account configuration, the request
 * and response text, warnings and retry settings, and it sends GET and POST requests to a base URL
 * kept in Config. A derived class calls ExecuteGet or ExecutePost, then CheckErrors, then reads
 * the reply, as PostOfficeLocator does in OnRequestComplete. SendWithRetry fetches another URL on
 * a separate request object and repeats the request while the status is "202". HandleError turns
 * any send failure into an EngineException and prefers the code and description given in the
 * reply.
 */
namespace MimeCore {
internal class PostalServiceClient : FlagValues {
  // package members
  protected internal TextBuffer WarningText = new TextBuffer();
  protected internal TextBuffer RequestUrl = new TextBuffer();
  protected internal TextBuffer ResponseText = new TextBuffer();
  protected internal long TickCount;
  protected internal TextBuffer Language = new TextBuffer();
  protected internal CanadaPostAccountData Config = new CanadaPostAccountData();
  protected internal SessionState Session = new SessionState();
  /// <summary>
  /// RetryCount and RetryDelay are set to 3 and 500 by Reset, and a negative value set through the
  /// options becomes 0.
  /// </summary>
  protected internal int Attempts;
  protected internal int RetryCount;
  protected internal int RetryDelay;

  public PostalServiceClient( object owner, object state ) : base( owner, state ) { }
  public CanadaPostAccountData GetConfig() { return Config; }
  public long GetTickCount() { return TickCount; }
  public string GetUsername() { return Config.Lw(); }
  public string GetPassword() { return Config.LZ(); }
  public string GetLanguage() { return Language.q(); }
  public string GetResponseText() { return ResponseText.q(); }
  public string GetRequestText() {
    return TextHelper.BytesToString( Lu() );
  }

  // package methods
  public void SetConfig( CanadaPostAccountData config ) {
    Config = config;
  }
  public void SetTickCount( long tickCount ) {
    this.TickCount = tickCount;
  }
  public void SetUsername( string username ) {
    Config.FO( username );
  }
  public void SetLanguage( string language ) {
    Language.SetText( language );
  }

  // overrides
  public virtual void Reset() {
    // Initialize all component properties.
    avk = true;
    Config.FL();
    RequestUrl.Clear();
    ResponseText.Clear();
    avi.EZ();
    avi.Ld( true );
    TickCount = 0;
    Language.Clear();
    Z( 60 );
    RetryCount = 3;
    RetryDelay = 500;
    WarningText.Clear();
    Config.Fr( "https://soa-gw.canadapost.ca/" );
    EA();

  }
  protected internal override string ProcessOption( FieldReader option ) {
    // Each of the first three options returns a value only when y() holds and otherwise returns an
    // empty string. XPath works the other way: when y() does not hold, it passes option.d() to avi
    // and returns Lb() if LK accepts the path.
    if( option.A( "FullRequest" ) || option.A( "RawRequest" ) ) {
      if( option.y() ) {
        return GetRequestText();
      }
      else {
        return "";
      }
    }
    else if( option.A( "FullRequestFriendly" ) ) {
      if( option.y() ) {
        return TextHelper.Decode( 3, GetRequestText() );
      }
      else {
        return "";
      }
    }
    else if( option.A( "FullResponse" ) || option.A( "RawResponse" ) ) {
      if( option.y() ) {
        return GetResponseText();
      }
      else {
        return "";
      }
    }
    else if( option.A( "XPath" ) ) {
      if( option.y() ) {
        return "";
      }
      else if( avi.LK( option.d() ) ) {
        avi.LT( option.d() );
        return avi.Lb();
      }
      return "";
    }
    else if( option.A( "RetryCount" ) ) {
      if( option.y() ) {
        return "" + RetryCount;
      }
      else {
        RetryCount = option.K();
        if( RetryCount < 0 ) RetryCount = 0;
        return "";
      }
    }
    else if( option.A( "RetryDelay" ) ) {
      if( option.y() ) {
        return "" + RetryDelay;
      }
      else {
        RetryDelay = option.K();
        if( RetryDelay < 0 ) RetryDelay = 0;
        return "";
      }
    }
    return base.ProcessOption( option );
  }

  // private methods
  private void ReadStatus( FlagValues request, TextBuffer status ) {
    status.SetText( LA( request.LP() ) );
  }
  protected internal void SendWithRetry( TextBuffer url, TextBuffer mediaType, TextBuffer response ) {
    FlagValues request = new FlagValues( this, new object() );
    request.xG( 0L );
    request.FK( 0 );
    request.Fn( mediaType.q() );
    request.Fd( LK() );
    request.Fb( Ln() );

    // attempt runs from -1 to RetryCount - 1, so at most RetryCount + 1 requests are made, four
    // with the default. A "202" status waits until Clock.H() passes the start value plus
    // RetryDelay, calling Mj() meanwhile, and then tries again; any other status ends the loop.
    for( int attempt = -1; attempt < RetryCount; attempt++ ) {
      TextBuffer status = new TextBuffer();
      try {
        request.Ew( url.q() );
        ReadStatus( request, status );
        if( I( status.q(), "202" ) == 0 ) {
          long deadline = Clock.H() + RetryDelay;
          while( Clock.H() < deadline ) {
            Mj();
          }
          continue;
        }
        break;
      }
      catch( EngineException ex ) {
        // HandleError always throws, so a failed send leaves the loop by exception and is not
        // retried.
        HandleError( ex );
      }
    }
    // If every attempt returned "202", the last response is still used.
    response.SetBytes( request.Fv() );
  }

  // public methods
  public void ExecuteGet( string path ) {
    TextBuffer url = new TextBuffer();
    // A single slash joins the base and the path whether or not the base ends with one: base "x"
    // and path "rs/a" give "x/rs/a".
    url.SetText( Config.FM() );
    if( !url.EndsWith( "/" ) ) url.Append( "/" );
    url.Append( path );
    this.RequestUrl.SetText( url.q() );
    FZ( 1 );
    xG( 0L );
    ResponseText.Clear();
    avi.EZ();
    avi.Ld( true );
    avi.LH( true );
    FS( "Accept-Language: en-CA" );
    FK( 0 );
    Fd( Config.FE() );
    Fb( Config.FG() );
    // The lines after this try run only on success, because HandleError always throws. The reply
    // is added to ResponseText and passed to avi.LI for CheckErrors and the derived class.
    try {
      Ew( url.q() );
    }
    catch ( EngineException ex ) {
      HandleError( ex );
    }
    ResponseText.Append( GetFormattedError() );
    avi.LI( ResponseText.q() );
    EF( false );
  }

  public void ExecutePost( string path, string body ) {
    TextBuffer url = new TextBuffer();
    url.SetText( Config.FM() );
    if( !url.EndsWith( "/" ) ) url.Append( "/" );
    url.Append( path );
    // Unlike ExecuteGet, this stores the body in RequestUrl, and ApplyLanguage passes those bytes
    // to Fr.
    this.RequestUrl.SetText( body );
    ApplyLanguage( this.RequestUrl );
    xG( 0L );
    this.ResponseText.Clear();
    avi.EZ();
    avi.Ld( true );
    avi.LH( true );
    FK( 0 );
    Fd( Config.FE() );
    Fb( Config.FG() );

    try {
      EZ( url.q() );
    }
    catch ( EngineException ex ) {
      HandleError( ex );
    }
    this.ResponseText.Append( GetFormattedError() );

    avi.LI( this.ResponseText.q() );
    EF( false );
  }

  public virtual void OnRequestComplete() {
  }

  public void CheckErrors() {
    // Throws EngineException 527 with the text "code: description" from the message paths; code E1
    // with description Bad input gives "E1: Bad input".
    if( avi.LK( "/messages/message/description" ) ) {
      TextBuffer message = new TextBuffer();
      message.SetText( Fv( "/messages/message/code" ) );
      message.Append( ": " );
      message.Append( Fv( "/messages/message/description" ) );
      throw new EngineException( 527, message.q() );
    }
  }
  public void HandleError( EngineException error ) {
    // The reply body, if any, is added to ResponseText before it is checked. Without a message,
    // the original error is thrown again, wrapped in a new EngineException.
    ResponseText.Append( GetFormattedError() );
    avi.LI( ResponseText.q() );
    if( avi.LK( "/messages/message/description" ) ) {
      TextBuffer message = new TextBuffer();
      message.SetText( Fv( "/messages/message/code" ) );
      message.Append( ": " );
      message.Append( Fv( "/messages/message/description" ) );
      throw new EngineException( 527, message.q() );
    }
    throw new EngineException( error );
  }
  public void ApplyLanguage( TextBuffer text ) {
    Fr( text.GetBytes() );
  }
  public string GetFormattedError() {
    return TextHelper.BytesToString( Fv() );
  }
  /// <summary>
  /// Treats value as hundredths: it is left-padded with zeros to three digits, and a point goes
  /// before the last two. So 5 becomes "005" and then "0.05", and 123 becomes "1.23".
  /// </summary>
  protected internal void FormatDecimal( int value, TextBuffer result ) {
    TextBuffer digits = new TextBuffer();
    TextBuffer padded = new TextBuffer();

    digits.Clear();
    digits.AppendNumber( value );

    padded.Clear();
    padded.AppendRepeated( 3 - digits.Length(), '0' );
    padded.Append( digits.q() );

    digits.SetText( padded.q() );
    padded.Crop( 0, digits.Length() - 2 );
    padded.Append( "." );
    padded.Append( digits.SubstringFrom( digits.Length() - 2 ) );

    result.SetText( padded.q() );
  }
  /// <summary>
  /// An unknown class gives an empty string. Each of the 22 listed values maps to its own code, and
  /// ParseProductCode reverses the same table.
  /// </summary>
  protected internal string GetProductCode( int productClass ) {
    // Retrieves the service code string of a predefined service, based on the class value.
    switch( productClass ) {
      case 0x5A:
        return "DOM.RP";
      case 0x5B:
        return "DOM.EP";
      case 0x5C:
        return "DOM.XP";
      case 0x5E:
        return "DOM.PC";
      case 0x5D:
        return "DOM.LIB";
      case 0x63:
        return "USA.EP";
      case 0x5F:
        return "USA.PW.ENV";
      case 0x60:
        return "USA.PW.PAK";
      case 0x61:
        return "USA.PW.PARCEL";
      case 0x64:
        return "USA.SP.AIR";
      case 0x65:
        return "USA.TP";
      case 0x66:
        return "USA.TP.LVM";
      case 0x62:
        return "USA.XP";
      case 0x6A:
        return "INT.XP";
      case 0x6D:
        return "INT.IP.AIR";
      case 0x6E:
        return "INT.IP.SURF";
      case 0x67:
        return "INT.PW.ENV";
      case 0x68:
        return "INT.PW.PAK";
      case 0x69:
        return "INT.PW.PARCEL";
      case 0x6B:
        return "INT.SP.AIR";
      case 0x6C:
        return "INT.SP.SURF";
      case 0x6F:
        return "INT.TP";
    }
    return "";
  }
  protected internal int ParseProductCode( string code ) {
    // Retrieves the class value of a predefined service, based on the service code string.
    if( K( code, "DOM.RP" ) == 0 ) return 0x5A;
    if( K( code, "DOM.EP" ) == 0 ) return 0x5B;
    if( K( code, "DOM.XP" ) == 0 ) return 0x5C;
    if( K( code, "DOM.PC" ) == 0 ) return 0x5E;
    if( K( code, "DOM.LIB" ) == 0 ) return 0x5D;
    if( K( code, "USA.EP" ) == 0 ) return 0x63;
    if( K( code, "USA.PW.ENV" ) == 0 ) return 0x5F;
    if( K( code, "USA.PW.PAK" ) == 0 ) return 0x60;
    if( K( code, "USA.PW.PARCEL" ) == 0 ) return 0x61;
    if( K( code, "USA.SP.AIR" ) == 0 ) return 0x64;
    if( K( code, "USA.TP" ) == 0 ) return 0x65;
    if( K( code, "USA.TP.LVM" ) == 0 ) return 0x66;
    if( K( code, "USA.XP" ) == 0 ) return 0x62;
    if( K( code, "INT.XP" ) == 0 ) return 0x6A;
    if( K( code, "INT.IP.AIR" ) == 0 ) return 0x6D;
    if( K( code, "INT.IP.SURF" ) == 0 ) return 0x6E;
    if( K( code, "INT.PW.ENV" ) == 0 ) return 0x67;
    if( K( code, "INT.PW.PAK" ) == 0 ) return 0x68;
    if( K( code, "INT.PW.PARCEL" ) == 0 ) return 0x69;
    if( K( code, "INT.SP.AIR" ) == 0 ) return 0x6B;
    if( K( code, "INT.SP.SURF" ) == 0 ) return 0x6C;
    if( K( code, "INT.TP" ) == 0 ) return 0x6F;
    return 0;
  }
}
}
