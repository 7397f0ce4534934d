/*
 * Data service for cart kit selection rows, table "CartItemKit", key "CartitemKitId".
 */
namespace FenneNix
{
    internal class CartItemKitService : DataServiceNonFields<CartItemKit>
    {
        public CartItemKitService(SessionInfo session)
            : base(session, "CartItemKit", "CartitemKitId", false)
        {
        }
    }
}
