/*
 * Declares a sealed GatewayException subclass that adds no members of its own.
 */
namespace PaymentGateway {
	internal sealed class LabeledItem : GatewayException {

		/// <summary>
		/// Passes code and message unchanged to the base constructor.
		/// </summary>
		public LabeledItem(int code, string message) : base(code, message) {
		}
	}
}
