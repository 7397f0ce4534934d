/*
 * Exposes one ReferenceCode as reference, carton and weight fields for a property grid. Each
 * property forwards to one getter and setter pair on the record and rethrows EngineException as
 * InShipException. The public constructor creates a record, and the internal one shares a given
 * record that can be taken back through Unwrap.
 */
using MimeCore;
using System;
using System.ComponentModel;

namespace nsoftware.InShip {
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class ReferenceDetail: System.ICloneable, System.IDisposable, IDescriptiveProps {
    private ReferenceCode obj = null;

    public ReferenceDetail() {
      obj = new ReferenceCode();
    }

    internal ReferenceDetail(ReferenceCode obj) {
      this.obj = obj;
    }

    internal ReferenceCode Unwrap() {
      return obj;
    }

    [DefaultValue("")]
    public string Number {
      get {
        try {
          return obj.Label();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetLabel(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    /// <summary>
    /// Read through Sequence and written through SetSequence, with no range check in this class.
    /// </summary>
    [DefaultValue(0)]
    public int NumberOfCartons {
      get {
        try {
          return obj.Sequence();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetSequence(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    /// <summary>
    /// The enum is stored as an int through SetLength and cast back on read, so an unknown int
    /// yields an unnamed enum value.
    /// </summary>
    [DefaultValue(TFreightReferenceTypes.frtBillOfLadingNumber)]
    public TFreightReferenceTypes ReferenceType {
      get {
        try {
          return (TFreightReferenceTypes) obj.Length();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetLength((int) value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    /// <summary>
    /// Kept as text with a default of "0"; no parsing happens here, so the value is stored exactly
    /// as given.
    /// </summary>
    [DefaultValue("0")]
    public string Weight {
      get {
        try {
          return obj.Value();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetValue(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    /// <summary>
    /// Later property access after this throws NullReferenceException, which is not wrapped in
    /// InShipException.
    /// </summary>
    public void Dispose() {
      if (obj != null && obj is System.IDisposable) {
        ((System.IDisposable) obj).Dispose();
      }
      obj = null;
    }

    public object Clone() {
      // Clones the record, so the copy can change without affecting this one.
      return new ReferenceDetail((ReferenceCode) obj.Clone());
    }

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      if (obj is IDescriptiveProps)
        return ((IDescriptiveProps) obj).GetDescriptiveProps();
      else return new string[0];
    }

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      if (obj is IDescriptiveProps)
        return ((IDescriptiveProps) obj).GetShouldSerialize();
      else return false;
    }
  }
}
