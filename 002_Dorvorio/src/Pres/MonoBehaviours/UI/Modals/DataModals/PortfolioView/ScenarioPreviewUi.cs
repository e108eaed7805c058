/*
 * Shows one scenario as a card with its name, description, asset summary, audit text and
 * permissions, and an options menu. BaseInit must run first: it fetches the popups container,
 * wires the load button to OnClick, registers the options trigger and applies the theme. Init then
 * binds a scenario, moving the OnEdited subscription from the previous one so edits redraw the
 * card through RefreshUi. Admins get share, rename and delete actions in the options menu;
 * everyone else only gets a note.
 */
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public class ScenarioPreviewUi : MonoBehaviour
    {
        private RectTransform _rectTr;
        /// <summary>
        /// Looks up the RectTransform on first use and caches it.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        
        [SerializeField] private Button _loadScenarioButton;
        
        [SerializeField] private Button _shareOptionsButton;
        [SerializeField] private EventTrigger _shareOptionsTrigger;
        [SerializeField] private Image _shareIndicator;

        [SerializeField] private Button _optionsButton;
        [SerializeField] private EventTrigger _optionsTrigger;

        [Space]
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private TMP_Text _summaryText;
        [SerializeField] private TMP_Text _auditText;

        [Space]
        [SerializeField] private PermissionVisualizer _permissionVisualizer;

        [Header("Sprites")]
        [SerializeField] private Sprite _editSprite;
        [SerializeField] private Sprite _shareSprite;
        [SerializeField] private Sprite _deleteSprite;
        
        private PopupsContainer _popups;
        private Scenario _scenario;

        /// <summary>
        /// Invoked when the load button is clicked; the card itself does not load anything.
        /// </summary>
        public System.Action OnClick;

        public ScenarioPreviewUi BaseInit()
        {
            _popups = UiManager.Instance.Canvases.MainCanvas.PopupsContainer;

            _loadScenarioButton.onClick.AddListener(() => OnClick?.Invoke());

            _popups.GetPopup<OptionsPopup>().AddTrigger(_optionsTrigger, OptionsClicked);

            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        public void Init(Scenario scenario)
        {
            // Unsubscribing from the previous scenario stops its later edits from redrawing this
            // card; passing null detaches it and RefreshUi then leaves the old text in place.
            if (_scenario != null)
            {
                _scenario.OnEdited -= RefreshUi;
            }
            if (scenario != null)
            {
                scenario.OnEdited += RefreshUi;
            }

            _scenario = scenario;
            RefreshUi();
        }

        private void RefreshUi()
        {
            if (_scenario == null) return;

            _nameText.text = _scenario.Name;
            _descriptionText.text = _scenario.Description;

            // Audit
            _auditText.text = _scenario.AuditInfo.ToString();
            _permissionVisualizer.Init(_scenario);

            #region Description text
            // A missing Settings or Assets counts as zero assets. Up to three assets are listed by
            // name, such as "A, B"; five assets give "5 assets".
            var assetCount = _scenario.Settings?.Assets?.Length ?? 0;
            var assetText = "";
            if (assetCount == 0)
            {
                assetText = $"0 assets";
            }
            else if (assetCount <= 3)
            {
                assetText += string.Join(", ", _scenario.Settings.Assets.Select(a => a.NameRef));
            }
            else
            {
                assetText += $"{assetCount} assets";
            }
            
            // When the scenario has no description, the asset summary takes the description box
            // and the summary box is cleared.
            if (_descriptionText.text.IsNullOrEmpty())
            {   // Move summary to description box
                _descriptionText.text = assetText;
                _summaryText.text = string.Empty;
            }
            else
            {   // Leave summary alone
                _summaryText.text = assetText;
            }
            #endregion

            // A scenario being deleted hides its card on the next refresh.
            if (_scenario.IsDeleting)
            {
                gameObject.SetActive(false);
            }

            // The description is rebuilt before the card so the card's layout uses the text's new
            // size.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_descriptionText.rectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }

        public void SetTheme(IUiStyle style)
        {
            // The theme replaces the serialized delete sprite; the edit and share sprites keep
            // their serialized values.
            _deleteSprite = style.UiIcons.Delete;

            _loadScenarioButton.StyleButton(style, SelectableStyle.Dark);
            new[] { _nameText, _descriptionText, _summaryText, _auditText }.StyleText(TextType.Regular);

            _auditText.SetAlpha(0.8f);
            _auditText.fontStyle = FontStyles.Italic;

            _optionsButton.StyleSelectable(style, DropdownStyle.Regular);
            _shareIndicator.color = style.IconColor;
            
            _shareOptionsButton.StyleSelectable(style, DropdownStyle.Regular);
        }
        
        private void SetSharePopup(PopupPanel popup)
        {
            if (_scenario == null) return;

            var sharePopup = popup as SharePopup;

            sharePopup.Clear();
            // The share level passed is 0 when no permissions are loaded.
            sharePopup.InitPermissions(
                _scenario.PermissionLoader,
                _scenario.Name,
                _scenario.ContentId,
                _scenario.PermissionLoader.Permissions?.ShareLevel ?? 0);
        }
        
        /// <summary>
        /// Builds the menu afresh on each open, so admin rights and the scenario name are read at
        /// click time. Admin is false while permissions are not loaded.
        /// </summary>
        private void OptionsClicked()
        {
            IMenuRow[] menuRows = null;
            if (_scenario.PermissionLoader.Permissions?.IsAdmin ?? false)
            {
                menuRows = new IMenuRow[]
                {
                    new MenuRowText($"{_scenario.Name}", MenuRowTextType.Header),
                    new MenuRowSpacing(SpacingType.SeparatorLine),
                    new SubMenu("Share", _shareSprite,  _popups.GetPopup<SharePopup>, SetSharePopup),
                    new SubMenu("Rename", _editSprite,  _popups.GetPopup<RenameContentPopup>, popup =>
                    {
                        var renamePopup = popup as RenameContentPopup;
                        renamePopup.InitScenario(_scenario, _ =>
                        {
                            // Re-running Init with the same scenario redraws the renamed card; it
                            // unsubscribes before subscribing, so the handler is not added twice.
                            Init(_scenario);
                        });
                    }),
                    new LabeledAction("Delete scenario", _deleteSprite, () =>
                    {
                        // Captures the scenario at click time so the confirmed delete acts on it
                        // even if the card has since been bound to another scenario.
                        var deleteScenario = _scenario;
                        UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(RectTr, () =>
                        {
                            DataManagerFactory.GetPortfolioManager().DeleteScenario(deleteScenario, success =>
                            {
                                Debug.Log($"Scenario delete success: {success}");
                                // Success is only logged; the card is hidden through the
                                // scenario's IsDeleting flag on a later refresh, not here.
                                if (!success)
                                {
                                    UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage($"Failed deleting scenario:\n{deleteScenario.Name}");
                                }
                            });
                        }, "Delete", "Cancel", "", 125);
                    })
                };
            }
            else
            {
                menuRows = new IMenuRow[]
                {
                    new MenuRowText($"Only admin can edit", MenuRowTextType.Note)
                };
            }

            _popups.GetPopup<OptionsPopup>().Init(menuRows, Alignment.Right, 130);
        }
    }
}
