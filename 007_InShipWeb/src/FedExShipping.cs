/*
 * Supports the component at design time and at run time. An editor action opens a product web page
 * built from a computed letter code and serial. A license context finds and reads a
 * binary-serialized license table, and an exception type carries a numeric error code. A modal
 * editor base, with a certificate-picking subclass, calls CreateForm, shows the form through the
 * designer's editor service, and calls GetValue only when the dialog returns OK. The license
 * context loads its table on the first GetSavedLicenseKey call and keeps it, so later lookups
 * never search again.
 */
using System;
using System.Drawing.Design;
using System.Runtime.InteropServices;
namespace MimeCore { 
[ComVisible(false)]
public class ProductLinkEditor : UITypeEditor
{
	/// <summary>
	/// Calls LicenseHelper.E for the index, turns the offset it returns by reference into a letter,
	/// and appends that letter, ConfigDefaults.G() and the serial to a query string. It then
	/// launches the URL through Process.Start. The context, provider and value arguments are never
	/// read, and the returned label is fixed text.
	/// </summary>
	public object OpenProductPage(int productIndex,System.ComponentModel.ITypeDescriptorContext context,System.IServiceProvider provider,object value)
	{
		int codeOffset=0;string serial=null;
		try
		{
			// Any exception is swallowed. codeOffset and serial keep whatever they held when it
			// was thrown (starting from 0 and null), so the page still opens.
			serial=LicenseHelper.E(productIndex,null,ref codeOffset,ref serial,false);
		}
		catch(Exception){}
		// The offset is added to 'A': 0 gives 'A' and 2 gives 'C'.
		char code=(char)(((int)'A')+codeOffset);string url="http://www.vendor.example/about/?prod=BXN5A";
		// A null serial concatenates as an empty string, leaving "&sno=" with no value.
		url=url+"&code="+code+"&bld=5512&nodeid="+ConfigDefaults.G()+"&sno="+serial;System.Diagnostics.Process.Start(url);
		return "Shipping Integrator V5 [Build 5512]";
	}
	/// <summary>
	/// Modal only when a component instance is being edited; otherwise the base UITypeEditor style,
	/// None, applies.
	/// </summary>
	public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
	{
		if((context!=null)&&(context.Instance!=null))
			return UITypeEditorEditStyle.Modal;
		return base.GetEditStyle(context);
	}
}
}
namespace MimeCore { 
internal sealed class EmbeddedLicenseContext:System.ComponentModel.LicenseContext
{
	/// <summary>
	/// Null means the table has not been loaded yet. GetSavedLicenseKey never leaves it null, so
	/// the search runs once per context.
	/// </summary>
	internal System.Collections.Hashtable LicenseKeys;
	/// <summary>
	/// Returns the key stored under the type's assembly-qualified name, or null when the table has
	/// no such entry.
	/// </summary>
	public override string GetSavedLicenseKey(System.Type type,System.Reflection.Assembly resourceAssembly)
	{
		if(this.LicenseKeys==null)
		{
			System.Uri licenseUri=null;
			// With no assembly given, the AppDomain's configured license file is resolved against
			// ApplicationBase, giving a URI to read later.
			if(resourceAssembly==null)
			{
				string licenseFile=System.AppDomain.CurrentDomain.SetupInformation.LicenseFile;
				// Unrestricted file access is asserted only while ApplicationBase is read, and it
				// is reverted in finally even if that read throws.
				System.Security.Permissions.FileIOPermission permission=new System.Security.Permissions.FileIOPermission(System.Security.Permissions.PermissionState.Unrestricted);
				permission.Assert();
				string applicationBase=null;
				try
				{
					applicationBase=System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
				}
				finally
				{
					System.Security.CodeAccessPermission.RevertAssert();
				}
				if((licenseFile!=null)&&(applicationBase!=null))
					licenseUri=new System.Uri(new System.Uri(applicationBase),licenseFile);
			}
			// The embedded-resource search runs only when no license URI was built and no assembly
			// was passed. It uses the entry assembly, or scans all loaded assemblies if there is
			// none.
			if((licenseUri==null)&&(resourceAssembly==null))
			{
				resourceAssembly=System.Reflection.Assembly.GetEntryAssembly();
				if(resourceAssembly==null)
				{
					System.Reflection.Assembly[] assemblies=System.AppDomain.CurrentDomain.GetAssemblies();
					for(int i=0;i<assemblies.Length;i++)
					{
						System.Reflection.Assembly assembly=assemblies[i];
						// Assemblies built in memory are skipped, since they have no file name
						// from which to form a resource name.
						if(assembly is System.Reflection.Emit.AssemblyBuilder)
							continue;
						string codeBase=string.Empty;
						try
						{
							codeBase=assembly.EscapedCodeBase;
						}
						catch(System.Security.SecurityException)
						{
							// An assembly whose code base cannot be read under current permissions
							// is skipped rather than ending the scan.
							continue;
						}
						string fileName=new System.Uri(codeBase,true).LocalPath;
						// The resource is named after the assembly file, e.g. "App.exe" gives
						// "App.exe.licenses". An exact match is tried first, then a
						// case-insensitive one.
						fileName=new System.IO.FileInfo(fileName).Name;System.IO.Stream stream=assembly.GetManifestResourceStream(fileName+".licenses");
						if(stream==null)
							stream=this.FindResourceStream(assembly,fileName+".licenses");
						if(stream!=null)
						{
							// The table is accepted only if its stored name equals the upper-cased
							// file name, e.g. "APP.EXE". The scan stops at the first assembly
							// holding such a resource, even if its table is rejected.
							this.ReadLicenseTable(stream,fileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture),this);
							break;
						}
					}
				}
				else
				{
					string fileName=new System.Uri(resourceAssembly.EscapedCodeBase,true).LocalPath;
					fileName=new System.IO.FileInfo(fileName).Name;string resourceName=fileName+".licenses";
					System.IO.Stream stream=resourceAssembly.GetManifestResourceStream(resourceName);
					if(stream==null)
					{
						// Same case-insensitive invariant-culture match as FindResourceStream. The
						// stream stays null if no resource name matches.
						string matchedName=null;
						System.Globalization.CompareInfo compareInfo=System.Globalization.CultureInfo.InvariantCulture.CompareInfo;
						string[] names=resourceAssembly.GetManifestResourceNames();
						for(int i=0;i<names.Length;i++)
						{
							string name=names[i];
							if(compareInfo.Compare(name,resourceName,System.Globalization.CompareOptions.IgnoreCase)==0)
							{
								matchedName=name;
								break;
							}
						}
						if(matchedName!=null)
							stream=resourceAssembly.GetManifestResourceStream(matchedName);
					}
					if(stream!=null)
						this.ReadLicenseTable(stream,fileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture),this);
				}
			}
			// Reached with a URI only when the resource search was skipped, because that search
			// runs only when no URI exists.
			if((licenseUri!=null)&&(this.LicenseKeys==null))
			{
				System.IO.Stream stream=EmbeddedLicenseContext.OpenLicenseUri(licenseUri);
				if(stream!=null)
				{
					// The expected name is the last path segment without its final extension, e.g.
					// "app.exe.licenses" gives "APP.EXE".
					string[] segments=licenseUri.Segments;string lastSegment=segments[segments.Length-1];string baseName=lastSegment.Substring(0,lastSegment.LastIndexOf("."));
					this.ReadLicenseTable(stream,baseName.ToUpper(System.Globalization.CultureInfo.InvariantCulture),this);
				}
			}
			// An empty table is stored when nothing loaded, so later lookups return null without
			// searching again.
			if(this.LicenseKeys==null)
				this.LicenseKeys=new System.Collections.Hashtable();
		}
		return (string)this.LicenseKeys[type.AssemblyQualifiedName];
	}
	/// <summary>
	/// Looks for a resource name equal to the given one, ignoring case. If none matches, the
	/// original name is passed on unchanged.
	/// </summary>
	private System.IO.Stream FindResourceStream(System.Reflection.Assembly assembly,string resourceName)
	{
		System.Globalization.CompareInfo compareInfo=System.Globalization.CultureInfo.InvariantCulture.CompareInfo;
		string[] names=assembly.GetManifestResourceNames();
		for(int i=0;i<names.Length;i++)
		{
			string name=names[i];
			if(compareInfo.Compare(name,resourceName,System.Globalization.CompareOptions.IgnoreCase)==0)
			{
				resourceName=name;
				break;
			}
		}
		return assembly.GetManifestResourceStream(resourceName);
	}
	/// <summary>
	/// Expects an object[] whose first element is the expected name and whose second is a
	/// Hashtable. Any other shape, or a different name, leaves target.LicenseKeys unchanged.
	/// </summary>
	internal void ReadLicenseTable(System.IO.Stream stream,string expectedName,EmbeddedLicenseContext target)
	{
		System.Runtime.Serialization.IFormatter formatter=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		formatter.Binder=new LicenseTableBinder();
		// PermitOnly narrows the stack to the serialization permission. The Assert then lets
		// Deserialize run for callers that lack it, and both are reverted in reverse order in
		// finally.
		new System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter).PermitOnly();
		new System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter).Assert();
		object graph;
		try
		{
			graph=formatter.Deserialize(stream);
		}
		finally
		{
			System.Security.CodeAccessPermission.RevertAssert();
			System.Security.CodeAccessPermission.RevertPermitOnly();
		}
		if(graph is object[])
		{
			object[] entries=(object[])graph;
			if((entries[0] is string)&&(((string)entries[0])==expectedName))
				target.LicenseKeys=(System.Collections.Hashtable)entries[1];
		}
	}
	/// <summary>
	/// Reads through WebClient under an asserted unrestricted permission set. Any failure is
	/// swallowed and gives a null stream.
	/// </summary>
	private static System.IO.Stream OpenLicenseUri(System.Uri licenseUri)
	{
		System.IO.Stream stream=null;
		System.Security.PermissionSet permissions=new System.Security.PermissionSet(System.Security.Permissions.PermissionState.Unrestricted);
		permissions.Assert();
		try
		{
			try
			{
				stream=new System.Net.WebClient().OpenRead(licenseUri.ToString());
			}
			catch(Exception){}
		}
		finally
		{
			System.Security.CodeAccessPermission.RevertAssert();
		}
		return stream;
	}
	/// <summary>
	/// Resolves only Hashtable, String and object[], ignoring the assembly name. Any other type
	/// throws SerializationException, which propagates out of ReadLicenseTable and
	/// GetSavedLicenseKey.
	/// </summary>
	private sealed class LicenseTableBinder:System.Runtime.Serialization.SerializationBinder
	{
		public override System.Type BindToType(string assemblyName,string typeName)
		{
			if(typeName=="System.Collections.Hashtable")
				return typeof(System.Collections.Hashtable);
			if(typeName=="System.String")
				return typeof(string);
			if(typeName=="System.Object[]")
				return typeof(object[]);
			throw new System.Runtime.Serialization.SerializationException("Unexpected type in license table: "+typeName);
		}
	}
}
}
namespace nsoftware.InShip {using MimeCore;

#region NSException

/// <summary>
/// Thrown by the Shipping Integrator .NET component.
/// </summary>
[Serializable]
public class InShipException : System.SystemException
{
	/// <summary>
	/// Stays -1 unless the exception was built from an EngineException.
	/// </summary>
	private int code = -1;

	/// <summary>
	/// Used to serialize an exception.
	/// </summary>
	protected InShipException(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext sc)
	: base(si, sc)
	{
		// Reads the "code" value written by GetObjectData, so the two names must match.
		code = (int)si.GetValue("code", typeof(System.Int32));
	}

	/// <summary>
	/// Used to serialize an exception.
	/// </summary>
	[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
	public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		base.GetObjectData(info, context);
		info.AddValue("code", code);
	}
	
	/// <summary>
	/// Walks past chained EngineExceptions to the first inner exception of another type, or returns
	/// null if the chain holds only EngineExceptions.
	/// </summary>
	private static System.Exception GetOriginalException(System.Exception e)
	{
		while (e != null && e is EngineException)
			e = e.InnerException;
		return (e);
	}

  /// <summary>
	/// The Exception Constructor
	/// </summary>		
	public InShipException() {}

  /// <summary>
	/// Another flavor of the Exception constructor.
	/// </summary>	
	public InShipException(string msg) : this(msg, null) {}

	/// <summary>
	/// *** Internal - Do Not Use in Applications! ***
	/// </summary>
	internal InShipException(EngineException e): this(e.y(), e) {}

  /// <summary>
	/// Another flavor of the Exception constructor that allows for nesting.
	/// </summary>	
	public InShipException(string msg, System.Exception e) : 
			base(msg, GetOriginalException(e))
	{
    // The code comes from the EngineException passed in, even though the stored inner exception is
    // unwrapped. E.g. an EngineException wrapping an IOException yields InnerException IOException
    // and Code from e.v().
    if (e != null && e is EngineException)
			code = ((EngineException)e).v();
	}

  /// <summary>
  /// The error code set at the time of the exception.
  /// </summary>
  public int Code
  {
    get 
    {
			return code;
		}
  }

}

#endregion

#region InShip

#region ModalUITypeEditor

/// <summary>
/// Provides the base implementation for implementing a UITypeEditor
/// using a modal <see cref="Form"/>. 
/// </summary>
abstract class ModalUITypeEditor : System.Drawing.Design.UITypeEditor
{
    #region Methods

    /// <summary>
    /// Creates a new modal <see cref="Form"/> suitable for editing the value of the current instance.
    /// </summary>
    /// <param name="value">The current value being edited.</param>
    /// <returns>A new window for editing.</returns>
    protected abstract System.Windows.Forms.Form CreateForm(object value);

    /// <summary>
    /// Returns the new value from the specified, now closed, modal dialog.
    /// </summary>
    /// <param name="form">The window being used to edit the specified value.</param>
    protected abstract object GetValue(System.Windows.Forms.Form form);

    #region UITypeEditor Overrides

    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand)]
    public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
    {
        if (context != null && context.Instance != null)
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;

        return base.GetEditStyle(context);
    }

    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand)]
    public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
    {
        // Without an instance, a provider or an editor service, the value is returned unchanged.
        if (context != null && context.Instance != null && provider != null)
        {
            System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
            // The form is created before the service is checked. If the service is missing, the
            // form is never shown.
            System.Windows.Forms.Form form = this.CreateForm(value);

            if (edSvc != null && form != null)
            {
                // Any result other than OK, such as Cancel, keeps the original value.
                if (edSvc.ShowDialog(form) == System.Windows.Forms.DialogResult.OK)
                    value = this.GetValue(form);
            }
        }

        return value;
    }

    #endregion

    #endregion
}

#endregion

#region CertificateUITypeEditor

/// <summary>
/// Provides a UITypeEditor implenentation suitable for editing <see cref="Certificate"/> instances.
/// </summary>
sealed class CertificateUITypeEditor : ModalUITypeEditor
{
    #region ModalUITypeEditor Overrides

    /// <summary>
    /// The value is cast to Certificate, so a value of another type throws InvalidCastException,
    /// while null passes through.
    /// </summary>
    protected override System.Windows.Forms.Form CreateForm(object value)
    {
        return new CertificateSelectorForm((Certificate)value);
    }

    protected override object GetValue(System.Windows.Forms.Form form)
    {
        // Called only after the dialog returned OK, so Cert holds the user's selection.
        return ((CertificateSelectorForm)form).Cert;
    }

    #endregion
}

#endregion

#endregion

}
