/*
 * Lists certificate stores, reads a store's certificates and reports a certificate's chain status,
 * with each public operation creating a new StringWriter and returning its text. Every line
 * written also goes to an optional IRequestBuilder, so a caller gets the same data both as
 * tab-separated text and through builder calls. Store readers and the native enumeration callback
 * call back into the Write methods while an operation runs. ApplyConfiguration reads or writes
 * named settings, and ResetState, called by the constructor and Reset, restores the store and key
 * defaults.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
using Microsoft.Win32;

namespace MimeCore {
internal sealed class CertificateStoreEnumerator : LicenseChecker {
	/// <summary>
	/// Created once in the constructor, so both store-listing methods pass the same delegate
	/// instance to CertEnumSystemStore.
	/// </summary>
	private WinSSL.StoreEnumCallbackDelegate storeEnumCallback;
	private CertificateData certificate = new CertificateData();
	private ObjectList certificateFields = new ObjectList();
	private int keyLength = 1024;
	private int importCertAction = 3;
	private int keyType = 0;
	/// <summary>
	/// ResetState sets this to 0x10001 (65537); the field initializer's 0 is overwritten
	/// immediately.
	/// </summary>
	private int publicExponent = 0;
	private int storeType = 0;
	private int validityDays = 365;
	private string certComment = "";
	private string subject = "";
	private string keyContainer = "";
	private string signatureAlgorithm = "SHA1";
	private string storePassword = "";
	private string issuer = "";
	private string lastError = "";
	private string cryptoProvider = "Microsoft Base Cryptographic Provider v1.0";
	private bool replaceKey = false;
	/// <summary>
	/// The store name is kept as bytes; ResetState restores "MY".
	/// </summary>
	private byte[] storeName = TextHelper.GetBytes("MY");
	/// <summary>
	/// Holds the '|'-separated CertificateOutputFormat setting after splitting; the getter joins it
	/// back with '|'.
	/// </summary>
	private string[] certificateOutputFormat = new String[]{""};
	/// <summary>
	/// Null until an operation starts, so the Write methods must only run inside
	/// ListCurrentUserStores, ListLocalMachineStores, ReadStoreContents or ListChainStatus.
	/// </summary>
	private StringWriter output = null;
	private IRequestBuilder requestBuilder = null;
	private string subjectAltNames = "";

	/// <summary>
	/// A builder that does not implement IRequestBuilder is ignored, and output then goes only to
	/// the StringWriter.
	/// </summary>
	internal CertificateStoreEnumerator(Object builder, Object owner) : base(owner) {
		if (builder is IRequestBuilder) {
			requestBuilder = (IRequestBuilder)builder;
		}
		this.storeEnumCallback = new WinSSL.StoreEnumCallbackDelegate(this.OnStoreEnumerated);
		this.ResetState();
	}

	internal void SetCertificate(CertificateData value) {
		certificate = value;
		if (value != null) {
			certificateFields = value.FM();
		}
	}

	internal void SetStoreType(int value) {
		this.storeType = value;
	}

	internal int GetStoreType() {
		return this.storeType;
	}

	/// <summary>
	/// Copies the whole array through SetStoreNameRange; a null array throws on Length.
	/// </summary>
	internal void SetStoreName(Byte[] value) {
		this.SetStoreNameRange(value, 0, value.Length);
	}

	internal void SetStoreNameRange(Byte[] value, int offset, int length) {
		storeName = TextHelper.CopyRange(value, offset, length);
	}

	internal Byte[] GetStoreName() {
		return storeName;
	}

	internal void SetPassword(string value) {
		storePassword = value;
	}

	internal string GetPassword() {
		return storePassword;
	}

	internal int GetValidityDays() {
		return validityDays;
	}

	internal void SetValidityDays(int value) {
		this.validityDays = value;
	}

	internal int GetKeyLength() {
		return keyLength;
	}

	internal void SetKeyLength(int value) {
		keyLength = value;
	}

	internal int GetKeyType() {
		return keyType;
	}

	internal void SetKeyType(int value) {
		// Only 1 or 2 is accepted; any other value throws error 202 and keeps the previous key
		// type.
		if (!(value == 2 || value == 1)) {
			throw new EngineException(202, "KeyType must be either 1 or 2.");
		}
		keyType = value;
	}

	internal string GetCryptoProvider() {
		return cryptoProvider;
	}

	internal void SetCryptoProvider(string value) {
		cryptoProvider = value;
	}

	internal void SetKeyContainer(string value) {
		if (value == null) {
			value = "";
		}
		// Null becomes an empty string before encoding.
		keyContainer = TextHelper.Encode(8, value);
	}

	internal void SetSignatureAlgorithm(string value) {
		signatureAlgorithm = value != null ? value : "";
	}

	internal string GetSignatureAlgorithm() {
		return signatureAlgorithm;
	}

	/// <summary>
	/// Each branch matches a setting name. When setting.y() is true it returns the current value as
	/// text; otherwise it parses and stores the new value and returns "". Names not listed here go
	/// to the base class.
	/// </summary>
	protected internal override string ApplyConfiguration(FieldReader setting) {
		if (setting.A("CertValidityTime")) {
			if (setting.y()) {
				return "" + GetValidityDays();
			}
			SetValidityDays(setting.K());
		} else if (setting.A("CertKeyLength")) {
			if (setting.y()) {
				return "" + GetKeyLength();
			}
			SetKeyLength(setting.K());
		} else if (setting.A("CSP")) {
			if (setting.y()) {
				return GetCryptoProvider();
			}
			SetCryptoProvider(setting.d());
		} else if (setting.A("CertKeyType")) {
			if (setting.y()) {
				return "" + GetKeyType();
			}
			SetKeyType(setting.K());
		} else if (setting.A("CertFriendlyName")) {
			// Read-only: writing it, or reading it with no certificate, returns "".
			if (setting.y() && certificate != null) {
				return certificate.FL();
			}
		} else if (setting.A("CertificateOutputFormat")) {
			if (setting.y()) {
				return TextHelper.MG(certificateOutputFormat, "|");
			}
			certificateOutputFormat = TextHelper.r(setting.d(), "|", true);
		} else if (setting.A("CertComment")) {
			if (setting.y()) {
				return certComment;
			}
			certComment = setting.d();
		} else if (setting.A("ImportCertAction")) {
			if (setting.y()) {
				return "" + importCertAction;
			}
			importCertAction = setting.K();
		} else if (setting.A("CertSignatureAlgorithm")) {
			if (setting.y()) {
				return GetSignatureAlgorithm();
			}
			SetSignatureAlgorithm(setting.d());
		} else if (setting.A("ReplaceKey")) {
			if (setting.y()) {
				return "" + replaceKey;
			}
			replaceKey = setting.I();
		} else if (setting.A("KeyFormat")) {
			// The value lives in a static field on CertificateUtils, so setting it affects every
			// instance.
			if (setting.y()) {
				return "" + CertificateUtils.akq;
			}
			CertificateUtils.akq = setting.K();
		} else if (setting.A("RequestSubjectAltNames")) {
			if (setting.y()) {
				return subjectAltNames;
			}
			subjectAltNames = setting.b();
		} else if (setting.A("CertThumbprintSHA256") && setting.y()) {
			return certificate == null ? "" : certificate.Fw();
		} else {
			return base.ApplyConfiguration(setting);
		}
		return "";
	}

	internal void Reset() {
		ResetState();
	}

	/// <summary>
	/// Only store, key-type, certificate and name fields are reset; key length, validity, provider,
	/// signature algorithm and output format keep their values.
	/// </summary>
	private void ResetState() {
		lastError = "";
		publicExponent = 0x10001;
		keyType = 1;
		SetCertificate((CertificateData)null);
		this.storeType = 0;
		storeName = TextHelper.GetBytes("MY");
		storePassword = "";
		issuer = "";
		subject = "";
		// The key container name comes from the current tick count, so each reset normally yields
		// a new name.
		SetKeyContainer("" + System.DateTime.Now.Ticks);
	}

	/// <summary>
	/// Returns one store name per line, written by OnStoreEnumerated through the native enumeration
	/// or by the registry scan otherwise.
	/// </summary>
	internal string ListCurrentUserStores() {
		output = new StringWriter();
		if (LicenseChecker.mp) {
			if (!WinSSL.CertEnumSystemStore(0x10000, System.IntPtr.Zero, System.IntPtr.Zero, storeEnumCallback)) {
				K();
				string message = string.Format("Error enumerating certificate stores: {0}", NSSystem.FormatLastError());
				throw new EngineException(279, message);
			}
		} else {
			EnumerateRegistryStores(Registry.CurrentUser);
		}
		return output.ToString();
	}

	/// <summary>
	/// Same as ListCurrentUserStores except for the location flag and the registry root.
	/// </summary>
	internal string ListLocalMachineStores() {
		output = new StringWriter();
		if (LicenseChecker.mp) {
			if (!WinSSL.CertEnumSystemStore(0x20000, System.IntPtr.Zero, System.IntPtr.Zero, storeEnumCallback)) {
				K();
				string message = string.Format("Error enumerating certificate stores: {0}", NSSystem.FormatLastError());
				throw new EngineException(279, message);
			}
		} else {
			EnumerateRegistryStores(Registry.LocalMachine);
		}
		return output.ToString();
	}

	/// <summary>
	/// If the key is absent nothing is written and the listing is empty; otherwise each subkey name
	/// passes through TextHelper.Mr before writing.
	/// </summary>
	private void EnumerateRegistryStores(RegistryKey root) {
		RegistryKey storesKey = root.OpenSubKey("Software\\Microsoft\\SystemCertificates");
		if (storesKey == null) {
			return;
		}
		string[] names = storesKey.GetSubKeyNames();
		for (int i = 0; i < names.Length; i++) {
			string name = TextHelper.Mr(names[i]);
			WriteStoreName(name);
		}
	}

	internal string ReadStoreContents() {
		output = new StringWriter();
		StoreReader reader = CreateStoreReader();
		try {
			// The reader writes its results back through this object's Write methods; LK runs even
			// if reading throws.
			reader.Ly(this);
		} finally {
			reader.LK();
		}
		return output.ToString();
	}

	/// <summary>
	/// The order of the tests matters: types 11 and 12 always use ContainerStoreReader, even when
	/// LicenseChecker.mp is set, and every other type then uses SystemStoreReader. Without it, 0
	/// and 1 use the finder, 6 and above use files, 2 and 3 use blobs, and types 4, 5 or negative
	/// throw 271.
	/// </summary>
	private StoreReader CreateStoreReader() {
		StoreReader reader = null;
		if (this.storeType == 11 || this.storeType == 12) {
			reader = new ContainerStoreReader();
		} else if (LicenseChecker.mp) {
			reader = new SystemStoreReader();
		} else if (this.storeType == 0 || this.storeType == 1) {
			reader = new CertificateFinder();
		} else if (this.storeType >= 6) {
			reader = new FileStoreReader();
		} else if (this.storeType == 3 || this.storeType == 2) {
			reader = new BlobStoreReader();
		} else {
			throw new EngineException(271, "Store type not supported.");
		}
		reader.v(this.storeType, storeName, storePassword);
		return reader;
	}

	/// <summary>
	/// Writes one line per chain element, all with the same error and info status.
	/// </summary>
	internal string ListChainStatus() {
		if (certificate == null) {
			string message = "A certificate must be specified prior to this operation.";
			throw new EngineException(272, message);
		}
		output = new StringWriter();
		int errorStatus = 0;
		int infoStatus = 0;
		CertificateData[] chain = certificate.LA();
		if (LicenseChecker.mp) {
			nint chainContext = System.IntPtr.Zero;
			nint certContext = certificate.xF();
			// With no native context both statuses stay 0.
			if (certContext != System.IntPtr.Zero) {
				try {
					chainContext = CertMgrLib.GetChainContext(certContext);
					CERT_TRUST_STATUS trustStatus = CertMgrLib.GetTrustStatus(chainContext);
					errorStatus = trustStatus.dwErrorStatus;
					infoStatus = trustStatus.dwInfoStatus;
				} catch (NSSystemException ex) {
					throw new EngineException(ex, 274, ex.Message);
				} finally {
					// The chain context is freed even when reading the trust status throws.
					if (chainContext != System.IntPtr.Zero) {
						WinSSL.CertFreeCertificateChain(chainContext);
					}
				}
			}
		} else {
			// Starts non-zero and is cleared only when the last chain element, treated as the
			// root, is found in the Root or CA store.
			errorStatus = 0x20;
			CertificateData root = chain[chain.Length - 1];
			CertificateFinder finder = new CertificateFinder();
			string[] storeNames = new String[]{"Root", "CA"};
			for (int i = 0; i < storeNames.Length; i++) {
				string name = storeNames[i];
				finder.v(0, TextHelper.GetBytes(name), string.Empty);
				try {
					// Tries a match on the root's subject first, then on its issuer; an exception
					// from one store is swallowed so the next store is still tried.
					MatchedCertificate subjectMatch = finder.n(root.FO(), LicenseChecker.mj);
					if (subjectMatch != null && !string.IsNullOrEmpty(subjectMatch.FE()) && CertificateNameMatcher.v(root.LZ(), subjectMatch.Ln())) {
						errorStatus = 0;
						break;
					}
					MatchedCertificate issuerMatch = finder.n(root.Fu(), LicenseChecker.mj);
					if (issuerMatch != null && !string.IsNullOrEmpty(issuerMatch.FE()) && CertificateUtils.Z(root.LZ(), issuerMatch.Ln())) {
						errorStatus = 0;
						break;
					}
				} catch {
				}
				finally {
					finder.LK();
				}
			}
		}
		CertificateData[] items = chain;
		for (int i = 0; i < items.Length; i++) {
			CertificateData item = items[i];
			WriteCertificateLine(item.LP(), item.FO(), item.Fu(), item.Fj(), errorStatus, infoStatus);
		}
		return output.ToString();
	}

	/// <summary>
	/// Returning true while mt is null lets the enumeration go on; false stops it.
	/// </summary>
	private bool OnStoreEnumerated(nint storeNamePtr, uint flags, nint storeInfo, nint reserved, nint arg) {
		WriteStoreName(Marshal.PtrToStringUni(storeNamePtr));
		return mt == null;
	}

	internal void WriteCertificateLine(byte[] encoded, string subjectName, string issuerName, string serialNumber, int errorStatus, int infoStatus) {
		if (requestBuilder != null) {
			requestBuilder.Build(encoded, subjectName, issuerName, serialNumber, errorStatus, infoStatus);
		}
		// Both statuses are printed in lowercase hex, so an errorStatus of 32 appears as "20".
		output.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", subjectName, issuerName, serialNumber, errorStatus, infoStatus);
	}

	internal void WriteCertificateFlag(byte[] encoded, string subjectName, string issuerName, string serialNumber, bool flag) {
		if (requestBuilder != null) {
			requestBuilder.BuildSimple(encoded, subjectName, issuerName, serialNumber, flag);
		}
		output.WriteLine("{0}\t{1}\t{2}\t{3}", subjectName, issuerName, serialNumber, flag);
	}

	internal void WriteEntry(string name, int code, string text, int value) {
		if (requestBuilder != null) {
			requestBuilder.Format(name, code, text, value);
		}
		output.WriteLine("{0}\t{1}\t{2}\t{3}", name, code, text, value);
	}

	/// <summary>
	/// Messages go only to the builder, never into the returned text.
	/// </summary>
	public override void LogMessage(int level, string message) {
		if (requestBuilder != null) {
			requestBuilder.Describe(level, message);
		}
	}

	internal void WriteStoreName(string name) {
		if (requestBuilder != null) {
			requestBuilder.Tag(name);
		}
		output.WriteLine(name);
	}
}
}
