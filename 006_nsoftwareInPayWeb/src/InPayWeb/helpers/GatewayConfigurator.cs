namespace PaymentGateway {
    internal class GatewayConfigurator : PaymentGatewayBase {
        protected internal TextBuilder Header;
        protected internal CsvBuilder Buffer;
        protected internal CsvBuilder Index;
        protected internal CsvBuilder Cache;
        protected internal CsvBuilder Data;
        protected internal CsvBuilder Keys;
        protected internal CsvBuilder Pending;
        protected internal CsvBuilder Nodes;
        protected internal CsvBuilder Edges;
        protected internal CsvBuilder Events;
        protected internal CsvBuilder Labels;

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
