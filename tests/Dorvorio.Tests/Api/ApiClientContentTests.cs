/*
 * Drives DorvorioApiClient against the fixture's server. Each test first signs in, or fails to,
 * and then issues content calls and checks the HTTP responses. Every client call is asynchronous.
 * Send wraps a method that takes a completion callback, pumps frames through
 * ApiServerFixture.RunFramesUntil until the callback fires, and returns the response. ListIds
 * builds on Send to turn a listing by type into plain id strings.
 */
using System;
using System.Linq;
using BestHTTP;
using Dorvorio.IO.API;
using Dorvorio.Shared.Models.API.Content;
using Newtonsoft.Json;
using Xunit;

namespace Dorvorio.Tests.Api
{
    /// <summary>
    /// The API client against the API stand-in.
    /// </summary>
    public class ApiClientContentTests : IClassFixture<ApiServerFixture>
    {
        /// <summary>
        /// One fixture instance serves every test in the class, so tests make fresh Guids rather
        /// than assume an empty store.
        /// </summary>
        private readonly ApiServerFixture _server;

        public ApiClientContentTests(ApiServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void CreatedContentIsListedByTypeUntilDeleted()
        {
            // Login is event-driven: OnLoginSuccess sets the flag and frames are pumped until it
            // flips. The content calls below rely on the token the login leaves in the client.
            var client = new DorvorioApiClient(_server.BaseUrl);
            var signedIn = false;
            client.OnLoginSuccess += () => signedIn = true;
            client.Login(ApiServerFixture.Email, ApiServerFixture.Password, ApiServerFixture.TenancyName, ApiServerFixture.TenantId.ToString());
            Assert.True(ApiServerFixture.RunFramesUntil(() => signedIn));

            var id = Guid.NewGuid();
            var created = Send(cb => client.CreateContent(id, "RoundTripNote", cb));
            Assert.True(created.IsSuccess, created.DataAsText);

            // Checks both sides of the type filter: the new id is listed under its own type and
            // not under another.
            Assert.Contains(id.ToString(), ListIds(client, "RoundTripNote"));
            Assert.DoesNotContain(id.ToString(), ListIds(client, "OtherType"));

            var deleted = Send(cb => client.DeleteContent(id, cb));
            Assert.True(deleted.IsSuccess, deleted.DataAsText);
            Assert.DoesNotContain(id.ToString(), ListIds(client, "RoundTripNote"));
        }

        [Fact]
        public void LoginWithAWrongPasswordReportsTheServerError()
        {
            var client = new DorvorioApiClient(_server.BaseUrl);
            string error = null;
            var signedIn = false;
            client.OnLoginError += message => error = message;
            client.OnLoginSuccess += () => signedIn = true;
            client.Login(ApiServerFixture.Email, "wrong", ApiServerFixture.TenancyName, ApiServerFixture.TenantId.ToString());

            // The wait is on the error callback. signedIn staying false then shows the success
            // event did not also fire.
            Assert.True(ApiServerFixture.RunFramesUntil(() => error != null));
            Assert.False(signedIn);
            Assert.Contains("Invalid user name or password", error);
            // Without a token the API refuses content calls.
            Assert.Equal(401, Send(cb => client.GetAllContentOfType("RoundTripNote", cb)).StatusCode);
        }

        /// <summary>
        /// Asserts the listing succeeded, reads the body as GetMultipleContentModel and projects
        /// each entry's id. Callers therefore compare against id.ToString().
        /// </summary>
        private static string[] ListIds(DorvorioApiClient client, string contentType)
        {
            var listed = Send(cb => client.GetAllContentOfType(contentType, cb));
            Assert.True(listed.IsSuccess, listed.DataAsText);
            return JsonConvert.DeserializeObject<GetMultipleContentModel>(listed.DataAsText).result.Select(c => c.id).ToArray();
        }

        /// <summary>
        /// Makes a callback-based call blocking. The delegate handed to call stores the response
        /// and sets done, and frames are pumped until then. If RunFramesUntil gives up, the
        /// assertion fails the test instead of hanging.
        /// </summary>
        private static HTTPResponse Send(Action<OnRequestFinishedDelegate> call)
        {
            HTTPResponse response = null;
            var done = false;
            call((req, res) =>
            {
                response = res;
                done = true;
            });
            Assert.True(ApiServerFixture.RunFramesUntil(() => done));
            Assert.NotNull(response);
            return response;
        }
    }
}
