/*
 * Holds four text values for one line item (code, name, amount and rate), each in its own
 * TextBuilder that the getters and setters read and write. Clone builds a new record from the
 * current values and does not share the builders.
 */
using System;
namespace PaymentGateway
{
    internal sealed class LineItemRecord : System.ICloneable
    {
        #region Constructor And Destructor

        public object Clone()
        {
            // The arguments follow the constructor's order, with amount before rate.
            return new LineItemRecord(this.GetCode(), this.GetName(), this.GetAmount(), this.GetRate());
        }

        /// <summary>
        /// Starts all four values as empty strings.
        /// </summary>
        public LineItemRecord() : this("", "", "", "")
        {
        }

        #endregion

        #region Variables

        private TextBuilder code = new TextBuilder();
        private TextBuilder name = new TextBuilder();
        private TextBuilder rate = new TextBuilder();
        private TextBuilder amount = new TextBuilder();

        /// <summary>
        /// The setters run in the order code, name, amount, rate. Any exception is caught and
        /// dropped, so the setters after a failing one never run and the record is still returned.
        /// </summary>
        public LineItemRecord(string code, string name, string amount, string rate)
        {
            try
            {
                this.SetCode(code);
                this.SetName(name);
                this.SetAmount(amount);
                this.SetRate(rate);
            }
            catch (System.Exception)
            {
            }
        }

        #endregion

        #region Methods

        #region Declarations

        public int SetCode(string value)
        {
            return this.code.Set(value);
        }

        public int SetName(string value)
        {
            return this.name.Set(value);
        }

        public int SetAmount(string value)
        {
            return this.amount.Set(value);
        }

        public int SetRate(string value)
        {
            return this.rate.Set(value);
        }

        public string GetCode()
        {
            return this.code.q();
        }

        public string GetName()
        {
            return this.name.q();
        }

        public string GetAmount()
        {
            return this.amount.q();
        }

        public string GetRate()
        {
            return this.rate.q();
        }

        public int Clear()
        {
            this.code.X();
            this.name.X();
            this.rate.X();
            this.amount.X();
            return 0;
        }

        #endregion

        #endregion
    }
}
