/*
 * Checks that a SetTenantId message sent to the WebGlManager's GameObject with one string argument
 * reaches its web client: PlayerStart.Get for that client and "_tenantId" must return the sent
 * "7".
 */
using Dorvorio.IO.API;
using Dorvorio.Player;
using Dorvorio.Pres.Temp.WebGLTest;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.Api
{
    /// <summary>
    /// The page's script reaches WebGlManager through SendMessage, which passes one argument.
    /// </summary>
    public class WebGlManagerTests
    {
        [Fact]
        public void ThePageSetsTheTenantIdThroughSendMessage()
        {
            var page = new GameObject("WebGlManager");
            try
            {
                var manager = page.AddComponent<WebGlManager>();
                manager.WebClient = new DorvorioApiClient("http://localhost");

                page.SendMessage("SetTenantId", "7");

                Assert.Equal("7", PlayerStart.Get(manager.WebClient, "_tenantId"));
            }
            finally
            {
                // DestroyImmediate sits in finally, so the GameObject goes even when an assertion
                // fails.
                Object.DestroyImmediate(page);
            }
        }
    }
}
