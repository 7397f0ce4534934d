using System;
using System.ComponentModel;

using MimeCore;

namespace nsoftware.InShip {
  /// <summary>
  /// Expandable converter lets a property grid show the address fields as nested, editable entries.
  /// </summary>
  [TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))] 
  public class AddressDetail: System.ICloneable, System.IDisposable, IDescriptiveProps {

    /// <summary>
    /// Every property reads and writes through this object. It is null only after Dispose, and
    /// property access then throws NullReferenceException, which the EngineException handlers do
    /// not catch.
    /// </summary>
    private AddressData obj = null;

    /// <summary>
    ///   <para>Creates a new address object.</para>
    /// </summary>
    public AddressDetail() {
      obj = new AddressData();
    }
    /// <summary>
    /// Keeps the given data object without copying it, so edits through this wrapper are seen by
    /// every other holder of the same object.
    /// </summary>
    internal AddressDetail(AddressData obj) {
      this.obj = obj;
    }
    internal AddressData Unwrap() { return obj; }
    /// <summary>
    ///   <para>The first line of the postal mail address.</para>
    /// </summary>
    [DefaultValue("")]
    public string Address1 {
      // Engine errors are rethrown as InShipException wrapping the original; any other exception
      // passes through unchanged.
      get { try { return obj.GetAddress1(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetAddress1(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The second line of the postal mail address.</para>
    /// </summary>
    [DefaultValue("")]
    public string Address2 {
      get { try { return obj.GetAddress2(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetAddress2(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    [DefaultValue(0)]
    public int AddressFlags {
      get { try { return obj.GetAddressFlags(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetAddressFlags(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The postal mail City field.</para>
    /// </summary>
    [DefaultValue("")]
    public string City {
      get { try { return obj.GetCity(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetCity(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The country code. This is used for the postal mail address.</para>
    /// </summary>
    [DefaultValue("US")]
    public string CountryCode {
      get { try { return obj.GetCountryCode(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetCountryCode(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The State field. This is used as part of the postal mail address.</para>
    /// </summary>
    [DefaultValue("")]
    public string State {
      get { try { return obj.GetState(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetState(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The Zip Code field. This is used as part of the postal mail address.</para>
    /// </summary>
    [DefaultValue("")]
    public string ZipCode {
      get { try { return obj.GetZipCode(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetZipCode(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    /// Safe to call twice: once obj is null the type test fails and only the null assignment runs.
    /// </summary>
    public void Dispose() {
      if (obj is System.IDisposable && obj != null) {
        ((System.IDisposable)obj).Dispose();
      }
      obj = null;
    }

    /// <summary>
    /// Throws NullReferenceException if called after Dispose, because obj is null.
    /// </summary>
    public object Clone() {
      return new AddressDetail((AddressData)obj.Clone());
    }

    [EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // A data object without IDescriptiveProps reports an empty list rather than null.
      if (obj is IDescriptiveProps) {
        return ((IDescriptiveProps)obj).GetDescriptiveProps();
      }
      return new string[] {};
    }

    [EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      // A data object without IDescriptiveProps is never marked for serialization.
      if (obj is IDescriptiveProps) {
        return ((IDescriptiveProps)obj).GetShouldSerialize();
      }
      return false;
    }
  }
}
