namespace PaymentGateway
{
    /// <summary>
    /// Sealed secure authentication client.
    /// </summary>
    internal sealed class CardDataEntry : ThreeDSecureClient
    {
    
        /// <summary>
        /// Creates the client with its owner and tag objects.
        /// </summary>
        public CardDataEntry(object userdata, object tag) : base(userdata, tag)
        {
        }
    }
}
