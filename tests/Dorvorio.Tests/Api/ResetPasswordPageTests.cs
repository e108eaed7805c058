using System.Reflection;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dorvorio.Tests.Api
{
    /// <summary>
    /// The forgot-password page's tenant look-up through the session manager, against the API stand-in.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class ResetPasswordPageTests
    {
        private const string NoUser = "Can't find user associated with this email";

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
            Set(page, "_closePanelBtn", Ui<Button>("Close"));
            Set(page, "_singleTenantText", tenant);
            Set(page, "_multiTenantInput", Element(Ui<TMP_Dropdown>("Tenants"), "_dropdownTmp"));
            Set(page, "_emailInput", Element(email, "_inputFieldTmp"));
            Set(page, "_sendBtn", send);
            Set(page, "_notes", notes);

            var exceptions = 0;
            Application.LogCallback count = (_, _, type) => exceptions += type == LogType.Exception ? 1 : 0;
            Application.logMessageReceived += count;
            page.Init(null);
            page.SetEmailInput("nobody@acme.test");
            Assert.True(ApiServerFixture.RunFramesUntil(() => notes.text == NoUser));
            Assert.False(send.interactable);

            email.text = ApiServerFixture.Email;
            Assert.True(ApiServerFixture.RunFramesUntil(() => send.interactable));
            Assert.Equal(ApiServerFixture.TenancyName, tenant.text);

            email.text = "ann.acme.test";
            Assert.Equal(NoUser, notes.text);
            Assert.False(send.interactable);
            Assert.False(tenant.gameObject.activeSelf);
            Application.logMessageReceived -= count;
            Assert.Equal(0, exceptions);
        }

        private static T Ui<T>(string name) where T : Component => new GameObject(name, typeof(RectTransform)).AddComponent<T>();

        private static LabeledElement Element(Component control, string field)
        {
            var element = control.gameObject.AddComponent<LabeledElement>();
            Set(element, field, control);
            return element;
        }

        private static void Set(object target, string field, object value)
        {
            var type = target is SendPasswordRequestUi ? typeof(SendPasswordRequestUi) : target.GetType();
            type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
