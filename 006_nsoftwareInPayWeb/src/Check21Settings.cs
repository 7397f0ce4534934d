/*
 * Defines an exception type whose message, inner-exception and serialization constructors all
 * forward to InPayException. An internal constructor wraps an EngineException. GetObjectData adds
 * nothing beyond the base but demands serialization-formatter permission.
 */
using System;
using PaymentGateway;
using System.Security.Permissions;
using System.Runtime.Serialization;

#pragma warning disable 0219, 1591

namespace nsoftware.InPay {
	[Serializable]
	public class InPayEcheckException : InPayException {
		public InPayEcheckException() {
		}

		public InPayEcheckException(string msg) : base(msg) {
		}

		public InPayEcheckException(string msg, System.Exception e) : base(msg, e) {
		}


		protected InPayEcheckException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}

		internal InPayEcheckException(EngineException e) : base(e) {
		}
	}
}
