// Engine error type and the public exception base of the components, written from their callers: every engine error
// carries a numeric code and a message; each component rethrows it as its own InPay<Component>Exception.
using System;
using System.Runtime.Serialization;

namespace PaymentGateway {
	internal class EngineException : Exception {
		private readonly int code;

		public EngineException(int code, string message) : base(message) {
			this.code = code;
		}

		public EngineException(Exception inner) : base(inner.Message, inner) {
			EngineException engine = inner as EngineException;
			this.code = engine != null ? engine.code : -1;
		}

		public EngineException(Exception inner, int code, string message) : base(message, inner) {
			this.code = code;
		}

		// the code and the message, under the names the callers use
		public int A() { return code; }
		public int GetCode() { return code; }
		public int getCode() { return code; }
		public int Code() { return code; }
		public string X() { return Message; }
		public string GetDescription() { return Message; }
		public string getMessage() { return Message; }

		/// <summary>The message of any error, as error texts quote it.</summary>
		public static string p(Exception error) {
			return error.Message;
		}

		/// <summary>The numeric code of any error: the engine code, the socket error code, else 0.</summary>
		public static int j(Exception error) {
			EngineException engine = error as EngineException;
			if (engine != null) return engine.code;
			System.Net.Sockets.SocketException socket = error as System.Net.Sockets.SocketException;
			return socket != null ? socket.ErrorCode : 0;
		}

		/// <summary>"code: message" text of an error.</summary>
		public static string Describe(Exception error) {
			EngineException engine = error as EngineException;
			return engine == null ? error.Message : engine.code + ": " + engine.Message;
		}
	}
}

namespace nsoftware.InPay {
	/// <summary>Base of the exceptions thrown by the InPay components; Code is the engine's error code.</summary>
	[Serializable]
	public class InPayException : Exception {
		private int code;

		public InPayException() : base() {
		}

		public InPayException(string message) : base(message) {
		}

		public InPayException(string message, Exception inner) : base(message, inner) {
		}

		protected InPayException(SerializationInfo info, StreamingContext context) : base(info, context) {
			code = info.GetInt32("Code");
		}

		internal InPayException(PaymentGateway.EngineException e) : base(e.Message, e) {
			code = e.GetCode();
		}

		public int Code {
			get { return code; }
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("Code", code);
		}
	}
}
