// The eCheck engine's form-variable adder, declared below PaymentGatewayBase (whose own t(a, b) is a comparison),
// as its callers in PaymentGatewayClient use it: t(name, value) adds a form variable to the next post.
namespace PaymentGateway {
	internal partial class GatewayProfile {
		public new int t(string name, string value) { return AddFormVar(name, value); }
	}
}
