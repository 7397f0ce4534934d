/*
 * Resets the configurator by emptying its buffer, index, cache, data, request key and value lists,
 * keys, pending items, nodes, edges, events and labels, then returns a code.
 */
namespace PaymentGateway {
    internal partial class GatewayConfigurator : PaymentGatewayBase {

        protected internal int GetGatewayCode() {
            int a = 0;
            this.Header.X();
            Buffer.Clear();
            this.Index.Clear();
            this.Cache.Clear();
            this.Data.Clear();
            requestKeys.Clear();
            requestValues.Clear();
            this.Keys.Clear();
            this.Pending.Clear();
            this.Nodes.Clear();
            this.Edges.Clear();
            this.Events.Clear();
            this.Labels.Clear();
            // The variable a is never reassigned, so the method always returns 0.
            return a;
        }

    }
    
}
