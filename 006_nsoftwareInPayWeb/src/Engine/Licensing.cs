// Licence plumbing of the payment components, written from its callers (the component constructors, every public
// method's guard, the *ExtraValues providers and the About editors). The check stays in force: this file makes no key
// and accepts none; every bypass flag reports that the check is on.
using System;
using System.ComponentModel;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace PaymentGateway {
	/// <summary>Root of the engine classes: licence flags, shared constants and small string helpers.</summary>
	internal class LicenseChecker {
		/// <summary>Empty byte array shared by the engine.</summary>
		internal static readonly byte[] yu = new byte[0];
		/// <summary>Line end of text protocols (CR LF): the FTP data channel splits listings at it.</summary>
		internal static readonly byte[] d = new byte[] { 13, 10 };
		/// <summary>FIPS-compliant mode: off unless the framework enforces it.</summary>
		internal static bool za = IsFipsEnforced();
		internal static int DefaultMode = 0;
		internal static int DefaultOption = 0;

		protected object context;

		public LicenseChecker() {
		}

		public LicenseChecker(object context) {
			this.context = context;
		}

		/// <summary>The context object the engine object was made with.</summary>
		internal object zg { get { return context; } }

		private static bool IsFipsEnforced() {
			try { return System.Security.Cryptography.CryptoConfig.AllowOnlyFipsAlgorithms; } catch (Exception) { return false; }
		}

		// The licence check is never bypassed: each caller's flag answers that the check is on.
		internal static bool IsLicensed() { return false; }
		internal static bool A() { return false; }
		internal static bool IsBypassed() { return false; }
		internal static bool IsLicenseCheckDisabled() { return false; }
		internal static bool IsEnforced() { return true; }

		/// <summary>Length of a string, 0 for null.</summary>
		public int dt(string value) {
			return value == null ? 0 : value.Length;
		}

		/// <summary>Case-insensitive comparison; 0 when equal.</summary>
		public int e(string left, string right) {
			return string.Compare(left ?? "", right ?? "", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Leading integer of a string (sign and digits), 0 when there is none.</summary>
		public int de(string value) {
			return new PropertyReader().ParseInt(value == null ? null : value.Trim());
		}

		/// <summary>The leading number of a text (e.g. the house number of an address), 0 when none.</summary>
		public int ParseNumber(string value) { return de(value); }

		/// <summary>Case-sensitive comparison; 0 when equal.</summary>
		public int t(string left, string right) {
			return string.CompareOrdinal(left ?? "", right ?? "");
		}
	}

	/// <summary>Runtime-key store. No development licence is installed and no key is made, so every check refuses.</summary>
	internal static class LicenseKeyStore {
		private static void Refuse(int productId, Type type, string key) {
			string name = type == null ? "component" : type.Name;
			string message = (key == null || key.Length == 0)
				? "No runtime license key was given for " + name + " (product " + productId + "); the component cannot be used without a valid license."
				: "The runtime license key given for " + name + " (product " + productId + ") is not valid.";
			Type error = type == null ? null : type.Assembly.GetType("nsoftware.InPay.InPay" + type.Name + "Exception");
			if (error != null) {
				System.Reflection.ConstructorInfo ctor = error.GetConstructor(new Type[] { typeof(string) });
				if (ctor != null) throw (Exception)ctor.Invoke(new object[] { message });
			}
			throw new LicenseException(type, null, message);
		}

		private static string NoDevelopmentLicense(int productId, Type type, ref int status) {
			status = -1;
			throw new LicenseException(type, null, "No development license is installed for product " + productId + ".");
		}

		// key checks, under the names each component calls them by
		public static void CheckRuntimeKey(int productId, Type type, string key) { Refuse(productId, type, key); }
		public static void SetRuntimeKey(int productId, Type type, string key) { Refuse(productId, type, key); }
		public static void K(int productId, Type type, string key) { Refuse(productId, type, key); }
		public static void RegisterRuntimeLicense(int productId, Type type, string key) { Refuse(productId, type, key); }
		public static void ValidateRuntimeKey(int productId, Type type, string key) { Refuse(productId, type, key); }
		public static void VerifyRuntimeKey(int productId, Type type, string key) { Refuse(productId, type, key); }

		// key derivation from an installed development licence
		public static string GetRuntimeKey(int productId, Type type, ref int status) { return NoDevelopmentLicense(productId, type, ref status); }
		public static string M(int productId, Type type, ref int status) { return NoDevelopmentLicense(productId, type, ref status); }
		public static string GetRuntimeLicense(int productId, Type type, ref int status) { return NoDevelopmentLicense(productId, type, ref status); }
		public static string GetDevelopmentKey(int productId, Type type, ref int status) { return NoDevelopmentLicense(productId, type, ref status); }
	}

	/// <summary>The licence object handed back by the providers; it holds the saved key bytes, if any.</summary>
	internal sealed class ByteLicense : License {
		private byte[] key;

		public ByteLicense(byte[] key) {
			this.key = key;
		}

		public override string LicenseKey {
			get { return key == null ? null : System.Text.Encoding.Default.GetString(key).TrimEnd('\0'); }
		}

		public override void Dispose() {
			key = null;
		}
	}

	/// <summary>Runtime licence context for ASP.NET hosts: reads keys saved in the host assembly's embedded .licenses resource.</summary>
	internal sealed class LicenseContextImpl : LicenseContext {
		public override LicenseUsageMode UsageMode {
			get { return LicenseUsageMode.Runtime; }
		}

		public override string GetSavedLicenseKey(Type type, System.Reflection.Assembly resourceAssembly) {
			System.Reflection.Assembly host = resourceAssembly ?? System.Reflection.Assembly.GetEntryAssembly();
			if (host == null) return null;
			System.IO.Stream stream = host.GetManifestResourceStream(host.GetName().Name + ".exe.licenses")
				?? host.GetManifestResourceStream(host.GetName().Name + ".dll.licenses");
			if (stream == null) return null;
			using (stream) {
				object[] saved = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream) as object[];
				System.Collections.Hashtable keys = saved != null && saved.Length > 1 ? saved[1] as System.Collections.Hashtable : null;
				return keys == null ? null : keys[type.AssemblyQualifiedName] as string;
			}
		}
	}

	/// <summary>Machine identifier reported by Config("NodeID").</summary>
	internal static class NodeIdProvider {
		public static string GetNodeId() {
			string machine = Environment.MachineName ?? "";
			using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create()) {
				byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(machine.ToUpperInvariant()));
				return BitConverter.ToString(hash, 0, 8).Replace("-", "");
			}
		}

		public static string K() {
			return GetNodeId();
		}
	}
}
