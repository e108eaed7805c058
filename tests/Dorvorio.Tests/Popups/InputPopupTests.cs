/*
 * Builds the input popup's object tree by hand inside an inactive GameObject and sets its
 * serialized fields by reflection, as loading its prefab would. It then checks that Init sets the
 * label and the confirm button's text. A second test registers a popup panel as a theme target,
 * destroys it, and reapplies the theme. Child, Text and Set are the helpers that build and wire
 * the tree.
 */
using System.Threading.Tasks;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Startup;
using Dorvorio.Tests.Api;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dorvorio.Tests.Popups
{
    /// <summary>
    /// The popup that asks for a name (ownership editor, and wherever a name is asked), set up the
    /// way the ownership editor does while the popup is still hidden.
    /// </summary>
    public class InputPopupTests
    {
        [Fact]
        public void AHiddenPopupTakesItsTextsAndConfirmLabel()
        {
            var root = new GameObject("InputPopup", typeof(RectTransform));
            // Deactivated before any component is added, so Unity does not run their Awake until
            // activation and the popup stays hidden while it is wired.
            root.SetActive(false);
            var popup = root.AddComponent<InputPopup>();
            var labeled = Child(root, "Name").AddComponent<LabeledElement>();
            Set(labeled, "_label", Text(labeled.gameObject, "Label"));
            Set(labeled, "_inputFieldTmp", Child(labeled.gameObject, "Input").AddComponent<TMP_InputField>());
            var confirm = Child(root, "Confirm").AddComponent<Button>();
            // The button label is found later with GetComponentInChildren, so it needs no field.
            Text(confirm.gameObject, "Text (TMP)");
            var cancel = Child(root, "Cancel").AddComponent<Button>();
            Text(cancel.gameObject, "Text (TMP)");
            Set(popup, "_title", Text(root, "Title"));
            Set(popup, "_labeledElement", labeled);
            Set(popup, "_errorText", Text(root, "Error"));
            Set(popup, "_cancelButton", cancel);
            Set(popup, "_confirmButton", confirm);

            // Init runs while the whole tree is still inactive, as it does when the ownership
            // editor opens the popup.
            popup.Init("Create New Ownership", "Ownership Name:", "", _ => { }, () => { }, "Confirm", name => Task.FromResult<string>(null));

            // Passing true includes inactive children, which is needed because nothing here is
            // active.
            Assert.Equal("Confirm", confirm.GetComponentInChildren<TMP_Text>(true).text);
            Assert.Equal("Ownership Name:", labeled.Label);
        }

        [Fact]
        public void ADestroyedPopupIsLeftOutWhenTheThemeChanges()
        {
            ProgramUi.Builder();
            var popup = new GameObject("Popup", typeof(RectTransform)).AddComponent<PopupPanel>();
            // Registers the panel's RectTransform as a theme target, so the theme change below
            // would reach it.
            popup.TargetMultiple(popup.RectTr);
            // DestroyImmediate removes the object at once rather than at the end of a frame, so
            // the theme change sees an already destroyed target.
            Object.DestroyImmediate(popup.gameObject);

            // Reapplies the current theme across every registered target. The test passes if the
            // destroyed panel does not make this throw.
            ApplicationSettings.ActivateTheme(ApplicationSettings.Theme);
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static TMP_Text Text(GameObject parent, string name) => Child(parent, name).AddComponent<TextMeshProUGUI>();

        /// <summary>Sets a serialized field, as loading the popup's prefab does.</summary>
        private static void Set(object component, string field, object value) =>
            component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(component, value);
    }
}
