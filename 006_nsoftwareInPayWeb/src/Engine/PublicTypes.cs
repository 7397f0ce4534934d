// Public enums and engine interfaces that the components name, written from their callers.
using System;

namespace nsoftware.InPay {
	/// <summary>Tax status of a Level 2 purchase (Level2.TaxExempt; the engine accepts 0..2, gateways send 1 as exempt, 2 as not exempt).</summary>
	public enum Level2TaxExempts {
		teNotProvided = 0,
		teExempt = 1,
		teNotExempt = 2
	}

	/// <summary>Card brand found by Cardvalidator; the numbers are the ids of the engine's CardBrandTable.</summary>
	public enum CardvalidatorCardTypes {
		vctUnknown = 0,
		vctVisa = 1,
		vctMasterCard = 2,
		vctAmex = 3,
		vctDiscover = 4,
		vctDiners = 5,
		vctJCB = 6,
		vctVisaElectron = 7,
		vctMaestro = 8,
		vctCUP = 9,
		vctLaser = 10
	}

	/// <summary>Magnetic stripe track found in Cardvalidator.TrackData.</summary>
	public enum CardvalidatorTrackTypes {
		ttUnknown = 0,
		ttTrack1 = 1,
		ttTrack2 = 2
	}
}

namespace PaymentGateway {
	/// <summary>An owner that receives the engine's errors.</summary>
	internal interface IErrorListener {
		void FireError(int errorCode, string description);
	}

	internal interface IGatewayComponent : IErrorListener {
	}

	internal interface ILevel2Component : IErrorListener {
	}

	internal interface ILevel3Component : IErrorListener {
	}

	/// <summary>Text of an encoded buffer (certificates, data packets) in the component's charset.</summary>
	internal static class CertificateEncoding {
		public static string Decode(byte[] data, string charset) {
			if (data == null) return "";
			System.Text.Encoding encoding;
			try { encoding = System.Text.Encoding.GetEncoding(string.IsNullOrEmpty(charset) ? "utf-8" : charset); }
			catch (ArgumentException) { encoding = System.Text.Encoding.UTF8; }
			return encoding.GetString(data);
		}

		public static string G(byte[] data, string charset) {
			return Decode(data, charset);
		}
	}
}

namespace nsoftware.InPay {
	/// <summary>How strictly Achconverter checks the control records: 0 validates the totals, 1 does not.</summary>
	public enum AchconverterVerifyModes {
		vmValidateTotals = 0,
		vmNone = 1
	}

	/// <summary>The event arguments of Achconverter's Error event.</summary>
	public class AchconverterErrorEventArgs : EventArgs {
		internal string Charset = null;
		internal int _ErrorCode = 0;
		internal string _Description = null;

		public int ErrorCode { get { return _ErrorCode; } }
		public string Description { get { return _Description; } }
	}

	/// <summary>The exception the Achconverter component throws.</summary>
	[Serializable]
	public class InPayAchconverterException : InPayException {
		public InPayAchconverterException() : base() { }
		public InPayAchconverterException(string msg) : base(msg) { }
		public InPayAchconverterException(string msg, Exception e) : base(msg, e) { }
		protected InPayAchconverterException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		internal InPayAchconverterException(PaymentGateway.EngineException e) : base(e) { }
	}
}
