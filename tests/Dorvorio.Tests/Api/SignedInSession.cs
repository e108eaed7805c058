using Dorvorio.Core.Managers.AppManagers;
using UnityEngine;
using Object = UnityEngine.Object;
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

        private static SessionManager _session;

        /// <summary>Drops the session there is, so the next SessionManager.Instance is made anew for this server.</summary>
        public static void Renew(ApiServerFixture server)
        {
            if (GameObject.Find("Managers") == null)
            {
                new GameObject("Managers");
            }

            server.PointProgramAtServer();
            var existing = Object.FindObjectOfType<SessionManager>();
            if (existing)
            {
                Object.DestroyImmediate(existing.gameObject);
            }
        }

        /// <summary>
        /// The session manager, signed in as the fixture's user against this collection's server. A session that
        /// another test class left (made for another server) is dropped first, so the next one is made anew.
        /// </summary>
        public static SessionManager SignIn(ApiServerFixture server)
        {

            var existing = Object.FindObjectOfType<SessionManager>();
            if (!existing || existing != _session || existing.CurrentUserInfo == null)
            {
                Renew(server);
            }

            server.PointProgramAtServer();
            var session = _session = SessionManager.Instance;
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
