using System;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;

namespace StScheduler
{
    /// <summary>
    /// The Google sign-in flow's settings, with the sign-in service's addresses: Google's own, or,
    /// when FENMENEX_GOOGLE_SIGNIN_URL is set (e.g. http://127.0.0.1:54320/), that service's
    /// {base}auth consent page and {base}token endpoint (the stand-in in stubs/GoogleSignIn).
    /// </summary>
    public class GoogleSignInInitializer : GoogleAuthorizationCodeFlow.Initializer
    {
        public GoogleSignInInitializer()
            : base(Url("auth", GoogleAuthConsts.OidcAuthorizationUrl), Url("token", GoogleAuthConsts.OidcTokenUrl), GoogleAuthConsts.RevokeTokenUrl)
        {
        }

        private static string Url(string sPath, string sGoogleUrl)
        {
            string sBase = Environment.GetEnvironmentVariable("FENMENEX_GOOGLE_SIGNIN_URL");
            return string.IsNullOrEmpty(sBase) ? sGoogleUrl : sBase.TrimEnd('/') + "/" + sPath;
        }
    }
}
