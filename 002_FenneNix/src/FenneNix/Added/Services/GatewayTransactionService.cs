using System;
using System.Globalization;
using nsoftware.InPay;

namespace FenneNix
{
    /// <summary>
    /// The card transactions of payments (table GatewayTransaction): a card payment is charged through the
    /// n software Icharge component for the payment's gateway (its licence check stays in force: without a
    /// valid runtime licence the component refuses and the attempt is stored as not approved), and every
    /// attempt is stored with the gateway's answer.
    /// </summary>
    public class GatewayTransactionService : DataServiceAttributes<GatewayTransaction>
    {
        public GatewayTransactionService(SessionInfo session)
            : base(session, "GatewayTransaction", "ID", RecordTypeEnum.GatewayTransaction, true)
        {
        }

        /// <summary>
        /// Charges the payment's card on its gateway: a capture of an earlier authorization when the card data
        /// came from one, else the gateway's default request (sale or authorization). The amount is the
        /// payment's, in home currency unless the gateway takes the foreign amount. Returns the stored
        /// transaction with ResponseApproved and ResponseText.
        /// </summary>
        public GatewayTransaction ProcessPayment(Payment payment)
        {
            bool ownDb = DB == null;
            if (ownDb) DB = AppSession.GetDBContext();
            try
            {
                var gateway = new PaymentGatewayService(AppSession) { DB = DB }.Load(payment.PaymentGatewayRef.Id);
                var card = payment.CreditCard ?? new CreditCardInfo();
                string cardNo = !string.IsNullOrEmpty(card.DKey) ? CryptoHelper.DecryptAOData(card.DKey) : card.CreditCardNo;
                decimal amount = gateway.UseForeignCurrencyAmount ? payment.Amount : ConversionsHelper.GetSaveFX(payment.Amount, payment.ExchangeRate);

                var tran = new GatewayTransaction
                {
                    PaymentRef = new EntityRef { Id = payment.Id },
                    GatewayType = gateway.GatewayType,
                    RequestType = RequestTypeFor(gateway, card),
                    CardNumberEncr = CryptoHelper.EncryptAOData(cardNo ?? ""),
                    CardNumberMasked = (cardNo ?? "").MaskInput(4),
                    ExpMonth = card.ExpMonth.ToString("00", CultureInfo.InvariantCulture),
                    ExpYear = (card.ExpYear % 100).ToString("00", CultureInfo.InvariantCulture),
                    CardName = card.CreditCardName,
                    CardAddress = card.CreditCardAddress,
                    Zip = card.CreditCardZip,
                    Email = card.Email,
                    Amount = amount,
                    Memo = payment.Memo,
                    DocNo = string.IsNullOrEmpty(payment.RefNumber) ? payment.Id.ToString(CultureInfo.InvariantCulture) : payment.RefNumber,
                    PreviousTransactionId = card.PrevGatewayTransactionId
                };

                Charge(gateway, tran, cardNo, card.CVVData);

                tran = Save(tran);
                if (payment.GatewayTransactions != null)
                    payment.GatewayTransactions.Add(tran);
                return tran;
            }
            finally
            {
                if (ownDb) DBFunc.HandleCloseConnection(DB);
            }
        }

        private static GatewayTranTypeEnum RequestTypeFor(PaymentGateway gateway, CreditCardInfo card)
        {
            if (card.PrevGatewayAOId != 0 && card.PrevGatewayRequestType == GatewayTranTypeEnum.Authorize && !string.IsNullOrEmpty(card.PrevGatewayTransactionId))
                return GatewayTranTypeEnum.Capture;
            return gateway.DefaultTranType == GatewayTranTypeEnum.Authorize ? GatewayTranTypeEnum.Authorize : GatewayTranTypeEnum.Sale;
        }

        private static IchargeGateways IchargeGatewayFor(PaymentGatewayTypeEnum type)
        {
            switch (type)
            {
                case PaymentGatewayTypeEnum.AuthorizeNet: return IchargeGateways.gwAuthorizeNet;
                case PaymentGatewayTypeEnum.PayflowPro: return IchargeGateways.gwPayFlowPro;
                case PaymentGatewayTypeEnum.USAePay: return IchargeGateways.gwUSAePay;
                case PaymentGatewayTypeEnum.QuickbooksMerchantServices: return IchargeGateways.gwQBMS;
                case PaymentGatewayTypeEnum.BluePay: return IchargeGateways.gwBluePay;
                default: throw new UIException("No card gateway is set up for this payment method");
            }
        }

        /// <summary>Sends the request through Icharge and copies the answer; a refusal of the component (its licence,
        /// the gateway, the network) is kept as a not approved answer with its message.</summary>
        private static void Charge(PaymentGateway gateway, GatewayTransaction tran, string cardNo, string cvv)
        {
            try
            {
                using (var charge = new Icharge())
                {
                    charge.Gateway = IchargeGatewayFor(gateway.GatewayType);
                    if (!string.IsNullOrEmpty(gateway.EmulatorURL))
                        charge.GatewayURL = gateway.EmulatorURL;
                    charge.MerchantLogin = gateway.Username;
                    charge.MerchantPassword = string.IsNullOrEmpty(gateway.APIKey) ? gateway.Password : gateway.APIKey;
                    charge.Card = new EPCard(cardNo, Convert.ToInt32(tran.ExpMonth, CultureInfo.InvariantCulture), Convert.ToInt32(tran.ExpYear, CultureInfo.InvariantCulture)) { CVVData = cvv };
                    charge.Customer = new EPCustomer
                    {
                        FirstName = tran.FirstName,
                        LastName = tran.LastName,
                        Address = tran.CardAddress,
                        Zip = tran.Zip,
                        Email = tran.Email
                    };
                    charge.InvoiceNumber = tran.DocNo;
                    charge.TransactionDesc = tran.Memo;
                    string amount = tran.Amount.ToString("0.00", CultureInfo.InvariantCulture);
                    charge.TransactionAmount = amount;

                    if (tran.RequestType == GatewayTranTypeEnum.Capture)
                        charge.Capture(tran.PreviousTransactionId, amount);
                    else if (tran.RequestType == GatewayTranTypeEnum.Authorize)
                        charge.AuthOnly();
                    else
                        charge.Sale();

                    var r = charge.Response;
                    tran.ResponseApproved = r.Approved;
                    tran.ResponseApprovalCode = r.ApprovalCode;
                    tran.ResponseAVSResult = r.AVSResult;
                    tran.ResponseCode = r.Code;
                    tran.ResponseCVVResult = r.CVVResult;
                    tran.ResponseData = r.Data;
                    tran.ResponseErrorCode = r.ErrorCode;
                    tran.ResponseErrorText = r.ErrorText;
                    tran.ResponseInvoiceNo = r.InvoiceNumber;
                    tran.ResponsePorcessorCode = r.ProcessorCode;
                    tran.ResponseTransactionId = r.TransactionId;
                    tran.ResponseText = string.IsNullOrEmpty(r.Text) ? r.ErrorText : r.Text;
                }
            }
            catch (Exception ex)
            {
                tran.ResponseApproved = false;
                tran.ResponseInternalErrorText = ex.Message;
                tran.ResponseText = ex.Message;
            }
        }
    }
}
