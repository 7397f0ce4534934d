/*
 * Keys for OAuth client settings, tokens, codes and mail URLs, numbered 0 to 8 in order.
 */
namespace FenneNix
{
    public enum InfoFromXMLEnum
    {
        client_id = 0,
        client_secret = 1,
        redirect_uri = 2,
        refresh_token = 3,
        authorization_code = 4,
        getAccessTokenUrl = 5,
        getMessageListUrl = 6,
        getMessageUrl = 7,
        getAttachmentUrl = 8
    }
}
