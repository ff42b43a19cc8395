// Stand-in for Azure Mobile Apps' MobileServiceUser: the signed-in user and the token that the
// client sends as X-ZUMO-AUTH.
namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }

        public string MobileServiceAuthenticationToken { get; set; }
    }
}
