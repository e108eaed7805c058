using Dorvorio.Core.Managers.AppManagers;
using Xunit;

namespace Dorvorio.Tests.Api
{
    /// <summary>
    /// Sign-in through the session manager against the API stand-in.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class SessionManagerLoginTests
    {
        public SessionManagerLoginTests(ApiServerFixture server)
        {
            // A fresh session for this collection's server, not yet signed in.
            SignedInSession.Renew(server);
        }

        [Fact]
        public void TryLoginRejectsAWrongPasswordThenSignsIn()
        {
            var session = SessionManager.Instance;
            string loginError = null;
            var signedIn = false;
            session.WebClient.OnLoginError += message => loginError = message;
            session.OnSignInFinished += () => signedIn = true;
            session.SetCurrentUserEmail(ApiServerFixture.Email);

            // The first call resolves the e-mail's single tenant, then logs in.
            session.TryLogin("not-the-password");
            Assert.True(ApiServerFixture.RunFramesUntil(() => loginError != null));
            // The login panel reads the status code at the end of the text ("Wrong email or password" for 401).
            Assert.EndsWith("401", loginError);
            Assert.False(signedIn);
            Assert.Equal(ApiServerFixture.TenantId, session.CurrentUserTenantId);
            Assert.Equal(ApiServerFixture.TenancyName, session.CurrentUserTenantName);

            session.TryLogin(ApiServerFixture.Password);
            Assert.True(ApiServerFixture.RunFramesUntil(() => signedIn && session.CurrentUserInfo != null));
            Assert.Equal(ApiServerFixture.Email, session.CurrentUserInfo.EmailAddress);
        }
    }
}
