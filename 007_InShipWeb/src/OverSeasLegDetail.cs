/*
 * Exposes one NoteRecord as a set of dimension and price fields for a property grid. Each property
 * forwards to a single getter and setter pair on the record and rethrows EngineException as
 * InShipException. The public constructor makes a fresh record, while the internal one shares an
 * existing record, which OverSeasLegDetailList depends on through Unwrap.
 */
using MimeCore;
using System;
using System.ComponentModel;

namespace nsoftware.InShip {
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class OverSeasLegDetail: System.ICloneable, System.IDisposable, IDescriptiveProps {
    private NoteRecord obj = null;

    public OverSeasLegDetail() {
      obj = new NoteRecord();
    }

    /// <summary>
    /// Keeps the caller's record rather than a copy, so property sets here are seen by every holder
    /// of that record.
    /// </summary>
    internal OverSeasLegDetail(NoteRecord obj) {
      this.obj = obj;
    }

    internal NoteRecord Unwrap() {
      return obj;
    }

    /// <summary>
    /// Stored through SetPriority; no range check is done here, so any int passes through to the
    /// record.
    /// </summary>
    [DefaultValue(0)]
    public int Height {
      get {
        try {
          return obj.GetPriority();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetPriority(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    [DefaultValue(0)]
    public int Length {
      get {
        try {
          return obj.GetCount();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetCount(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    /// <summary>
    /// Prices and volume are kept as strings in the record's title, body and footer slots; no
    /// number parsing happens here, so the text is stored exactly as given.
    /// </summary>
    [DefaultValue("")]
    public string PricePerCubicFoot {
      get {
        try {
          return obj.GetTitle();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetTitle(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    [DefaultValue("")]
    public string PricePerCWT {
      get {
        try {
          return obj.GetBody();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetBody(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    [DefaultValue("")]
    public string TotalCubicFeet {
      get {
        try {
          return obj.GetFooter();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetFooter(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    [DefaultValue(0)]
    public int Width {
      get {
        try {
          return obj.GetOffset();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetOffset(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    /// <summary>
    /// Disposes the record only if it is disposable, then nulls it; later property access throws
    /// NullReferenceException rather than InShipException.
    /// </summary>
    public void Dispose() {
      if (obj != null && obj is System.IDisposable) {
        ((System.IDisposable) obj).Dispose();
      }
      obj = null;
    }

    /// <summary>
    /// Copies through Duplicate rather than Clone, giving the new wrapper its own record.
    /// </summary>
    public object Clone() {
      return new OverSeasLegDetail((NoteRecord) obj.Duplicate());
    }

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // Forwards to the record when it supports the interface; otherwise returns an empty array.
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
