/*
 * Presents one tracking scan as a read-only object by wrapping a TrackingEvent that the library
 * passes to the internal constructor; there is no public constructor and no setter. Each property
 * reads one field of that event and turns an EngineException into an InShipException. Clone,
 * Dispose and the descriptive-property calls forward to the same event, and
 * CanadaPostTrackDetailList builds these wrappers on each read and gets the event back through
 * Unwrap.
 */
using System;
using System.ComponentModel;

using MimeCore;

namespace nsoftware.InShip {
  [TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))] 
  public class CanadaPostTrackDetail: System.ICloneable, System.IDisposable, IDescriptiveProps {

    /// <summary>
    /// The wrapped event is the only state, so two wrappers around the same event report the same
    /// values. Dispose sets it to null.
    /// </summary>
    private TrackingEvent obj = null;

    internal CanadaPostTrackDetail(TrackingEvent obj) {
      this.obj = obj;
    }
    internal TrackingEvent Unwrap() { return obj; }
    /// <summary>
    ///   <para>The location city.</para>
    /// </summary>
    [DefaultValue("")]
    public string City {
      // City is read from the event's Site field, not from a field named City.
      get { try { return obj.GetSite(); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The date of the scan.</para>
    /// </summary>
    [DefaultValue("")]
    public string Date {
      get { try { return obj.GetDate(); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The description of the status for this scan.</para>
    /// </summary>
    [DefaultValue("")]
    public string Description {
      get { try { return obj.GetDescription(); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>Name of the facility where this scan occurred.</para>
    /// </summary>
    [DefaultValue("")]
    public string Location {
      get { try { return obj.GetLocation(); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The facility's ID.</para>
    /// </summary>
    [DefaultValue("")]
    public string LocationId {
      // LocationId is read from the event's SignatoryName field.
      get { try { return obj.GetSignatoryName(); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The facility's name.</para>
    /// </summary>
    [DefaultValue("")]
    public string LocationName {
      // LocationName is read from the event's Remarks field.
      get { try { return obj.GetRemarks(); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The province.</para>
    /// </summary>
    [DefaultValue("")]
    public string Province {
      get { try { return obj.GetProvince(); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The time of the scan.</para>
    /// </summary>
    [DefaultValue("")]
    public string Time {
      get { try { return obj.GetTime(); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The time zone.</para>
    /// </summary>
    [DefaultValue("")]
    public string TimeZone {
      // TimeZone is read from the event's Code field.
      get { try { return obj.GetCode(); } catch(EngineException e) { throw new InShipException(e); } }
    }

    public void Dispose() {
      // The is-test is false for a null field, so a second Dispose does nothing. After Dispose,
      // the getters and Clone dereference null and throw NullReferenceException, which the
      // EngineException handlers do not convert.
      if (obj is System.IDisposable && obj != null) {
        ((System.IDisposable)obj).Dispose();
      }
      obj = null;
    }

    public object Clone() {
      // The copy wraps the result of the event's own Clone, cast back to TrackingEvent, instead of
      // sharing this wrapper's event.
      return new CanadaPostTrackDetail((TrackingEvent)obj.Clone());
    }

    [EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // If the event lacks IDescriptiveProps, or Dispose has cleared it, this returns an empty
      // array and GetShouldSerialize returns false instead of throwing.
      if (obj is IDescriptiveProps) {
        return ((IDescriptiveProps)obj).GetDescriptiveProps();
      }
      return new string[] {};
    }

    [EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      if (obj is IDescriptiveProps) {
        return ((IDescriptiveProps)obj).GetShouldSerialize();
      }
      return false;
    }
  }
}
