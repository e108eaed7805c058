using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.Api
{
    /// <summary>
    /// Tests that use SessionManager.Instance share one API stand-in: the session's web client keeps
    /// the base URL it was made with, so every such test class joins this collection.
    /// </summary>
    [CollectionDefinition(Name)]
    public class SignedInSession : ICollectionFixture<ApiServerFixture>
    {
        public const string Name = "Signed-in session";

        /// <summary>The session manager, signed in as the fixture's user.</summary>
        public static SessionManager SignIn()
        {
            if (GameObject.Find("Managers") == null)
            {
                new GameObject("Managers");
            }

            var session = SessionManager.Instance;
            if (session.CurrentUserInfo == null)
            {
                session.SetCurrentUserEmail(ApiServerFixture.Email);
                session.TryLogin(ApiServerFixture.Password);
                Assert.True(ApiServerFixture.RunFramesUntil(() => session.CurrentUserInfo != null));
            }

            return session;
        }
    }
}
