/*
 * A GatewayRequestBuilder that keeps the latest status text in its logger and passes errors to an
 * owning EndpointConfig when there is one. It also hands each gateway response name and value to
 * u(), dropping any EngineException that u() throws. Construction marks it initialized and calls
 * ResetState.
 */
namespace PaymentGateway {
	internal sealed class ErrorForwardingWriter : GatewayRequestBuilder {
		private EndpointConfig config = null;
		public ErrorForwardingWriter(object owner, object context) : base(owner, context) {
			this.isInitialized = true;
			if (owner is EndpointConfig) {
				this.config = (EndpointConfig)owner;
			}
			try {
				this.ResetState();
			}
			catch (EngineException) {
			}
		}

		public override void OnStatusChanged(string status, bool[] flags) {
			this.logger.Set(status);
		}

		public override void FireError(int code, string description) {
			if (this.config != null)
				this.config.FireError(code, description);
		}

		public override void OnGatewayResponse(string name, string value, string field3, string field4, string field5, bool flag) {
			try {
				this.u(name, value);
			}
			catch (EngineException) {
			}
		}
	}
}
