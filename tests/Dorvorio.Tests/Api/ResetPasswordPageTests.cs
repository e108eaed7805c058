/*
 * Tests the forgot-password page, SendPasswordRequestUi1, and its tenant look-up through
 * SessionManager against the test server. The first test builds the page by hand and sets its
 * private fields by reflection. It then feeds it an unknown email, a known one and text without an
 * at sign. The second test builds the loading screen canvas, has the login panel look up a user
 * with two tenants and picks the second. It then opens and closes the reset page and checks which
 * tenant the session ends on. The Collection attribute runs this class in sequence with the others
 * in SignedInSession's collection.
 */
using System.Reflection;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Player;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dorvorio.Tests.Api
{
    /// <summary>
    /// The forgot-password page's tenant look-up through the session manager, against the API stand-in, and what
    /// closing it leaves to the login panel's sign-in.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class ResetPasswordPageTests
    {
        /// <summary>
        /// The page's exact text for an email with no user, shared by the first and third input
        /// checks.
        /// </summary>
        private const string NoUser = "Can't find user associated with this email";

        /// <summary>
        /// Renews the shared signed-in session before every test, since xUnit builds a new instance
        /// per test.
        /// </summary>
        public ResetPasswordPageTests(ApiServerFixture server) => SignedInSession.Renew(server);

        [Fact]
        public void AnUnknownEmailAndATextWithoutAtGiveThePagesMessage()
        {
            // The page's parts, as its prefab gives them.
            var page = new GameObject("ResetPage", typeof(RectTransform), typeof(SelectableTabber)).AddComponent<SendPasswordRequestUi1>();
            var email = Ui<TMP_InputField>("Email");
            var send = Ui<Button>("Send");
            var notes = Ui<TextMeshProUGUI>("Notes");
            var tenant = Ui<TextMeshProUGUI>("Tenant");
            // Sets the page's serialized private fields by reflection. The dropdown and email
            // input are first wrapped in LabeledElement components.
            Set(page, "_closePanelBtn", Ui<Button>("Close"));
            Set(page, "_singleTenantText", tenant);
            Set(page, "_multiTenantInput", Element(Ui<TMP_Dropdown>("Tenants"), "_dropdownTmp"));
            Set(page, "_emailInput", Element(email, "_inputFieldTmp"));
            Set(page, "_sendBtn", send);
            Set(page, "_notes", notes);

            var exceptions = 0;
            // Counts logged exceptions while the page runs. The listener is removed before the
            // count is asserted.
            Application.LogCallback count = (_, _, type) => exceptions += type == LogType.Exception ? 1 : 0;
            Application.logMessageReceived += count;
            // Init must run before any input, because the email change handlers rely on the wiring
            // it sets up.
            page.Init(null);
            page.SetEmailInput("nobody@acme.test");
            // The unknown email needs a server round-trip, so frames are pumped until the notes
            // text changes.
            Assert.True(ApiServerFixture.RunFramesUntil(() => notes.text == NoUser));
            Assert.False(send.interactable);

            email.text = ApiServerFixture.Email;
            // A known email enables Send once its look-up answers. With a single tenant, the
            // tenant name shows in the single-tenant text.
            Assert.True(ApiServerFixture.RunFramesUntil(() => send.interactable));
            Assert.Equal(ApiServerFixture.TenancyName, tenant.text);

            email.text = "ann.acme.test";
            // Checked without pumping frames, so the page rejects text without an at sign straight
            // away. That also hides the tenant text shown before.
            Assert.Equal(NoUser, notes.text);
            Assert.False(send.interactable);
            Assert.False(tenant.gameObject.activeSelf);
            Application.logMessageReceived -= count;
            Assert.Equal(0, exceptions);
        }

        [Fact]
        public void ClosingThePageLeavesTheSessionOnTheTenantTheLoginPanelShows()
        {
            var builder = ProgramUi.Builder();
            var canvas = builder.AddToScene("LoadingScreen", false, null, typeof(RectTransform), typeof(LoadingScreenCanvas)).GetComponent<LoadingScreenCanvas>();
            builder.ActivateScene();
            canvas.ShowLogInScreen();
            var login = canvas.LogInPanel;
            // The email of a user with two tenants is typed and Continue is pressed, and frames
            // run until the session lists several tenants.
            Get<TMP_InputField>(login, "_emailInputField").text = ApiServerFixture.TwoTenantEmail;
            Get<Button>(login, "_continueFromEmailButton").onClick.Invoke();
            Assert.True(ApiServerFixture.RunFramesUntil(() => SessionManager.Instance.HasMultipleTenants));

            // The user picks the second tenant in the panel, opens the reset page (its look-up picks the first) and closes it.
            typeof(LogInPanelUi).GetMethod("TenantSelectionChanged", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(login, new object[] { new[] { SessionManager.Instance.EligibleTenants[1] } });
            Get<Button>(login, "_forgotCredentialsButton").onClick.Invoke();
            // Send becoming interactable shows the page's own look-up finished. That look-up moved
            // the session to the first tenant, as the next assertion checks.
            Assert.True(ApiServerFixture.RunFramesUntil(() => Get<Button>(canvas.SendPwRequestPanel, "_sendBtn").interactable));
            Assert.Equal(ApiServerFixture.TenancyName, SessionManager.Instance.CurrentUserTenantName);
            Get<Button>(canvas.SendPwRequestPanel, "_closePanelBtn").onClick.Invoke();

            // After closing, the session is back on the second tenant chosen in the login panel.
            Assert.Equal("borealis", SessionManager.Instance.CurrentUserTenantName);
            Object.Destroy(canvas.gameObject);
        }

        /// <summary>
        /// Reads a private field through PlayerStart.Get and casts it to T.
        /// </summary>
        private static T Get<T>(object target, string field) => (T)PlayerStart.Get(target, field);

        /// <summary>
        /// Makes a bare UI component on its own GameObject with a RectTransform.
        /// </summary>
        private static T Ui<T>(string name) where T : Component => new GameObject(name, typeof(RectTransform)).AddComponent<T>();

        /// <summary>
        /// Puts a LabeledElement on the control's GameObject and sets the named private field to
        /// the control, so the page can take it as one of its inputs.
        /// </summary>
        private static LabeledElement Element(Component control, string field)
        {
            var element = control.gameObject.AddComponent<LabeledElement>();
            Set(element, field, control);
            return element;
        }

        private static void Set(object target, string field, object value)
        {
            // Private fields of a base class can't be found through a derived type. The page's
            // fields are therefore looked up on SendPasswordRequestUi and all other targets on
            // their own type.
            var type = target is SendPasswordRequestUi ? typeof(SendPasswordRequestUi) : target.GetType();
            type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
