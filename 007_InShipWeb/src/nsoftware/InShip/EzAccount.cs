/*
 * Keeps a set of account settings in a FormData object, either created by the public constructor
 * or passed in by the library through the internal one. Each property reads or writes one FormData
 * field whose name does not match the property; for example, Password lives in the postal-code
 * field. Engine errors from any getter or setter surface as InShipException. Clone, Dispose and
 * the descriptive-property calls forward to the same FormData.
 */
using System;
using System.ComponentModel;

using MimeCore;

namespace nsoftware.InShip {
  [TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))] 
  public class EzAccount: System.ICloneable, System.IDisposable, IDescriptiveProps {

    /// <summary>
    /// The only state. EzAccountList stores this object rather than the wrapper, so edits through
    /// any wrapper around it show in all of them.
    /// </summary>
    private FormData obj = null;

    /// <summary>
    ///   <para>Creates a new ezAccount object.</para>
    /// </summary>
    public EzAccount() {
      obj = new FormData();
    }
    internal EzAccount(FormData obj) {
      this.obj = obj;
    }
    internal FormData Unwrap() { return obj; }
    /// <summary>
    ///   <para>The access key</para>
    /// </summary>
    [DefaultValue("")]
    public string AccessKey {
      // AccessKey is kept in the ContactName field.
      get { try { return obj.GetContactName(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetContactName(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The account number</para>
    /// </summary>
    [DefaultValue("")]
    public string AccountNumber {
      // AccountNumber is kept in the Street field.
      get { try { return obj.GetStreet(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetStreet(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The developer key.</para>
    /// </summary>
    [DefaultValue("")]
    public string DeveloperKey {
      // DeveloperKey is kept in the City field.
      get { try { return obj.GetCity(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetCity(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The meter number</para>
    /// </summary>
    [DefaultValue("")]
    public string MeterNumber {
      // MeterNumber is kept in the State field.
      get { try { return obj.GetState(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetState(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The password.</para>
    /// </summary>
    [DefaultValue("")]
    public string Password {
      get { try { return obj.GetPostalCode(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetPostalCode(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>FedEx server</para>
    /// </summary>
    [DefaultValue("")]
    public string Server {
      // Server is kept in the Country field.
      get { try { return obj.GetCountry(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetCountry(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    /// <summary>
    ///   <para>The user ID.</para>
    /// </summary>
    [DefaultValue("")]
    public string UserId {
      // UserId is kept in the PhoneNumber field.
      get { try { return obj.GetPhoneNumber(); } catch(EngineException e) { throw new InShipException(e); } }
      set { try { obj.SetPhoneNumber(value); } catch(EngineException e) { throw new InShipException(e); } }
    }

    public void Dispose() {
      // After Dispose the field is null. A second Dispose does nothing, the descriptive calls
      // return an empty array or false, and property access or Clone throws
      // NullReferenceException.
      if (obj is System.IDisposable && obj != null) {
        ((System.IDisposable)obj).Dispose();
      }
      obj = null;
    }

    public object Clone() {
      // The copy wraps whatever FormData.Clone returns, cast back to FormData, rather than this
      // instance.
      return new EzAccount((FormData)obj.Clone());
    }

    [EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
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
