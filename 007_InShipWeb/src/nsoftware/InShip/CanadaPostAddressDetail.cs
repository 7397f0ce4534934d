/*
 * Wraps a PostalAddress2 engine object as an address that expands in the property grid. Each
 * string property forwards to the matching getter or setter on that object and turns any
 * EngineException into an InShipException. The public constructor creates its own inner object.
 * The internal constructor wraps an existing one, and Unwrap hands that same instance back to code
 * inside the assembly. Clone builds a new wrapper around the inner object's Clone result, and
 * Dispose releases the inner object and clears the reference.
 */
namespace nsoftware.InShip {
using System;
using System.ComponentModel;
using MimeCore;
[TypeConverter(typeof(ExpandableObjectConverter))]
public class CanadaPostAddressDetail : ICloneable, IDisposable, IDescriptiveProps  {
  private PostalAddress2 obj = null;
  public CanadaPostAddressDetail() {
    obj = new PostalAddress2();
  }
  /// <summary>
  /// Keeps the passed instance instead of creating one, so every setter here changes the object the
  /// caller supplied.
  /// </summary>
  internal CanadaPostAddressDetail(PostalAddress2 obj) {
    this.obj = obj;
  }
  internal PostalAddress2 Unwrap() {
    return obj;
  }

  [DefaultValue("")]
  public string Address1 {
    get {
      try { return obj.GetStreet(); }
      catch(EngineException e) { throw new InShipException(e);}
    }
    set {
      try { obj.SetStreet(value); }
      catch(EngineException e) { throw new InShipException(e);}
    }
  }

  [DefaultValue("")]
  public string Address2 {
    get {
      try { return obj.GetUnit(); }
      catch(EngineException e) { throw new InShipException(e);}
    }
    set {
      try { obj.SetUnit(value); }
      catch(EngineException e) { throw new InShipException(e);}
    }
  }

  [DefaultValue("")]
  public string City {
    get {
      try { return obj.GetCity(); }
      catch(EngineException e) { throw new InShipException(e);}
    }
    set {
      try { obj.SetCity(value); }
      catch(EngineException e) { throw new InShipException(e);}
    }
  }

  /// <summary>
  /// Only this field declares "CA" as its designer default, while the others use an empty string.
  /// The attribute does not set the value; the starting value comes from the inner object.
  /// </summary>
  [DefaultValue("CA")]
  public string CountryCode {
    get {
      try { return obj.GetCountry(); }
      catch(EngineException e) { throw new InShipException(e);}
    }
    set {
      try { obj.SetCountry(value); }
      catch(EngineException e) { throw new InShipException(e);}
    }
  }

  [DefaultValue("")]
  public string PostalCode {
    get {
      try { return obj.GetPostalCode(); }
      catch(EngineException e) { throw new InShipException(e);}
    }
    set {
      try { obj.SetPostalCode(value); }
      catch(EngineException e) { throw new InShipException(e);}
    }
  }

  [DefaultValue("")]
  public string Province {
    get {
      try { return obj.GetProvince(); }
      catch(EngineException e) { throw new InShipException(e);}
    }
    set {
      try { obj.SetProvince(value); }
      catch(EngineException e) { throw new InShipException(e);}
    }
  }

  /// <summary>
  /// The inner object is disposed only if it implements IDisposable, but the reference is cleared
  /// in both cases.
  /// </summary>
  public void Dispose() {
    if ((obj != null) && (obj is System.IDisposable))
      ((System.IDisposable)(object)obj).Dispose();
    obj = null;
  }

  public object Clone() {
    // The cast assumes the inner object's Clone returns a PostalAddress2; the new wrapper takes
    // that result through the internal constructor.
    return new CanadaPostAddressDetail((PostalAddress2)obj.Clone());
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps() {
    if (obj != null && obj is MimeCore.IDescriptiveProps)
      return ((MimeCore.IDescriptiveProps)(object)obj).GetDescriptiveProps();
    else return new string[0];
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public bool GetShouldSerialize() {
    if (obj != null && obj is MimeCore.IDescriptiveProps)
      return ((MimeCore.IDescriptiveProps)(object)obj).GetShouldSerialize();
    else return false;
  }
}
}
