namespace PaymentGateway {
    internal partial class GatewayConfigurator : PaymentGatewayBase {

        protected internal int GetGatewayCode() {
            int a = 0;
            this.Header.X();
            Buffer.@do();
            this.Index.@do();
            this.Cache.@do();
            this.Data.@do();
            requestKeys.@do();
            requestValues.@do();
            this.Keys.@do();
            this.Pending.@do();
            this.Nodes.@do();
            this.Edges.@do();
            this.Events.@do();
            this.Labels.@do();
            return a;
        }

    }
    
}
