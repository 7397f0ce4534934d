/*
 * Resolves an integer for an index by running GetGatewayCode, ConfigureGateway2 and
 * RebuildRequestPairs in that order, then mapping the index through the base class. The text and
 * CSV builder fields are created with each instance and are reachable by subclasses.
 */
using System;
namespace PaymentGateway
{
    internal partial class GatewayConfigurator : PaymentGatewayBase
    {
        protected internal TextBuilder Header = new TextBuilder();
        protected internal CsvBuilder Buffer = new CsvBuilder();
        protected internal CsvBuilder Index = new CsvBuilder();
        protected internal CsvBuilder Cache = new CsvBuilder();
        protected internal CsvBuilder Data = new CsvBuilder();
        protected internal CsvBuilder Keys = new CsvBuilder();
        protected internal CsvBuilder Pending = new CsvBuilder();
        protected internal CsvBuilder Nodes = new CsvBuilder();
        protected internal CsvBuilder Edges = new CsvBuilder();
        protected internal CsvBuilder Events = new CsvBuilder();
        protected internal CsvBuilder Labels = new CsvBuilder();
        public GatewayConfigurator(object owner, object context) : base(owner, context)
        {
            // An EngineException from GetGatewayCode is swallowed here, so construction still
            // succeeds; other exception types still propagate.
            try
            {
                this.GetGatewayCode();
            }
            catch (EngineException)
            {
            }
        }
        protected internal int GetRequestKey(int index)
        {
            // Always passes false for force.
            return this.ResolveInternal(index, false);
        }

        protected internal int ResolveInternal(int index, bool force)
        {
            this.GetGatewayCode();
            this.ConfigureGateway2(index, force);
            this.RebuildRequestPairs();
            // Indexes of 91 or more return 0 without calling SetGatewayCode (90 reaches the base,
            // 91 gives 0); negative indexes still reach the base.
            int result = ((index >= 91)) ? (0) : (base.SetGatewayCode(index));
            return result;
        }
    }
}
