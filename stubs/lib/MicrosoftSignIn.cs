// Stand-in for Microsoft's sign-in service (can't be had here): a refresh-token grant answered
// with a newly made access token, the same refresh token and a lifetime of one hour.
using System;

namespace MicrosoftSignInStandIn
{
    public class TokenResponse
    {
        public string access_token;
        public string refresh_token;
        public int expires_in;
    }

    public class MicrosoftSignIn
    {
        public static TokenResponse refreshToken(string refreshToken)
        {
            if (String.IsNullOrEmpty(refreshToken)) {
                throw new Exception("Microsoft sign-in: no refresh token, sign in to the account again.");
            }
            return new TokenResponse {
                access_token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"),
                refresh_token = refreshToken,
                expires_in = 3600
            };
        }
    }
}
