/*
 * Wraps a credential handle together with the settings used to obtain it, so a caller can use
 * Matches to check whether an existing handle fits a new request. Dispose or the finalizer frees
 * the handle through SecurityBase.FreeCredentialsHandle at most once.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace MimeCore {
internal sealed class CredentialHandle : IDisposable {
	private SecHandle handle = null;
	private int protocol = 0;
	private bool isServer = false;
	private bool ignoreRevocation = false;
	private bool manualValidation = false;
	private int cipherStrength = 0;
	private string certificateStore = null;
	private string certificateSubject = null;
	private nint certificateContext = System.IntPtr.Zero;
	private bool disposed = false;

	public CredentialHandle(SecHandle value) {
		handle = value;
	}

	~CredentialHandle() {
		Dispose(false);
	}

	public SecHandle GetHandle() {
		return handle;
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Errors from freeing are swallowed, and the handle is nulled in finally. After disposal
	/// Equals always returns false, and disposed is set even when no handle was held.
	/// </summary>
	private void Dispose(bool disposing) {
		if (this.disposed == false && this.handle != null) {
			try {
				SecurityBase.FreeCredentialsHandle(this.handle);
			} catch {
				// ignore any errors freeing the handle
			} finally{
				this.handle = null;
			}
		}
		this.disposed = true;
	}

	/// <summary>
	/// Equality compares the handle's dwLower and dwUpper values. A wrapper with a null handle
	/// equals nothing, not even itself.
	/// </summary>
	public override bool Equals(Object obj) {
		if (obj == null || !(obj is CredentialHandle)) return false;
		CredentialHandle other = (obj as CredentialHandle);
		if (handle == null || other.GetHandle() == null) return false;
		return (handle.dwLower == other.GetHandle().dwLower) && (handle.dwUpper == other.GetHandle().dwUpper);
	}

	public override int GetHashCode() {
		return base.GetHashCode();
	}

	/// <summary>
	/// Records the values that Matches later compares; until it is called they stay at zero, false
	/// and null.
	/// </summary>
	public void Initialize(int protocolValue, bool server, bool ignoreRevocationValue, bool manualValidationValue, int strength, string store, string subjectName, nint context) {
		protocol = protocolValue;
		isServer = server;
		ignoreRevocation = ignoreRevocationValue;
		manualValidation = manualValidationValue;
		cipherStrength = strength;
		certificateStore = store;
		certificateSubject = subjectName;
		certificateContext = context;
	}

	/// <summary>
	/// Strings match only when both are null or are equal by string Equals, and the context is
	/// compared by pointer value.
	/// </summary>
	public bool Matches(int protocolValue, bool server, bool ignoreRevocationValue, bool manualValidationValue, int strength, string store, string subjectName, System.IntPtr context) {
		return protocol == protocolValue && isServer == server && this.ignoreRevocation == ignoreRevocationValue && this.manualValidation == manualValidationValue && cipherStrength == strength && ((certificateStore == null && store == null) || (certificateStore != null && certificateStore.Equals(store))) && ((certificateSubject == null && subjectName == null) || (certificateSubject != null && certificateSubject.Equals(subjectName))) && certificateContext == context;
	}
}
}
