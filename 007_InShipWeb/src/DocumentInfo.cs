/*
 * Exposes one ParcelOptions record as a set of document settings that can be expanded in a
 * property grid. Each property forwards to one accessor on the record and casts enum values to and
 * from int. Engine failures are rethrown as InShipException. The record is created fresh by the
 * public constructor or shared with the caller through the internal one, and DocumentInfoList
 * relies on that sharing through Unwrap.
 */
using MimeCore;
using System;
using System.ComponentModel;

namespace nsoftware.InShip {
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class DocumentInfo: System.ICloneable, System.IDisposable, IDescriptiveProps {
    private ParcelOptions obj = null;

    public DocumentInfo() {
      obj = new ParcelOptions();
    }

    /// <summary>
    /// Shares the given record rather than copying it, so edits through this wrapper change the
    /// record wherever it is stored.
    /// </summary>
    internal DocumentInfo(ParcelOptions obj) {
      this.obj = obj;
    }

    internal ParcelOptions Unwrap() {
      return obj;
    }

    /// <summary>
    /// The enum is stored as its int value through SetServiceType; reading it back casts whatever
    /// int the record holds, without range checks.
    /// </summary>
    [DefaultValue(TFreightDocumentTypes.ftcLabel)]
    public TFreightDocumentTypes DocumentType {
      get {
        try {
          return (TFreightDocumentTypes) obj.GetServiceType();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetServiceType((int) value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    /// <summary>
    /// Same stored bytes as File, returned raw; there is no setter.
    /// </summary>
    public byte[] FileB {
      get {
        try {
          return obj.GetLabel();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    public string File {
      get {
        try {
          // Text form of the same bytes that FileB returns, decoded by TextDecoder with the
          // record's carrier code as the second argument.
          return TextDecoder.Decode(obj.GetLabel(), obj.GetCarrierCode());
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    [DefaultValue("")]
    public string FileName {
      get {
        try {
          return obj.GetMemo();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetMemo(value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    [DefaultValue(TFreightLabelsPerPages.flppOne)]
    public TFreightLabelsPerPages LabelsPerPage {
      get {
        try {
          return (TFreightLabelsPerPages) obj.GetPackageType();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetPackageType((int) value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    /// <summary>
    /// PrintFormat and PrintSize round-trip through SetWidth and SetHeight as ints.
    /// </summary>
    [DefaultValue(TFreightPrintFormats.fpfLaser)]
    public TFreightPrintFormats PrintFormat {
      get {
        try {
          return (TFreightPrintFormats) obj.GetWidth();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetWidth((int) value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    [DefaultValue(TFreightPrintSizes.fpsSize4X6)]
    public TFreightPrintSizes PrintSize {
      get {
        try {
          return (TFreightPrintSizes) obj.GetHeight();
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
      set {
        try {
          obj.SetHeight((int) value);
        } catch (EngineException e) {
          throw new InShipException(e);
        }
      }
    }

    /// <summary>
    /// After this the wrapper holds null, so any later property access throws
    /// NullReferenceException, which is not converted to InShipException.
    /// </summary>
    public void Dispose() {
      if (obj != null && obj is System.IDisposable) {
        ((System.IDisposable) obj).Dispose();
      }
      obj = null;
    }

    /// <summary>
    /// Copies the record, so the clone's settings are independent of this one.
    /// </summary>
    public object Clone() {
      return new DocumentInfo((ParcelOptions) obj.Clone());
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
