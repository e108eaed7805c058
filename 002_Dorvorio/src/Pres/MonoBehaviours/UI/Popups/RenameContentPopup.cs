/*
 * A single rename popup serves several kinds of content. Each Init method shows a label and the
 * current name through InitText, then stores in OnRename what to do with the typed name when the
 * rename button is pressed. InitText first resets the popup through Clear, which drops callbacks
 * and extra input listeners from the previous use and leaves only the default validation. Some
 * variants add their own validation listener and check for name collisions asynchronously through
 * the portfolio manager before renaming; these close the popup only once the rename reports
 * success. OnDisable clears the same state whenever the popup is disabled.
 */
using System;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.ProductionProfiles;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    public class RenameContentPopup : PopupPanel
    {
        [SerializeField] private LabeledElement _labeledElement;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _renameButton;
        /// <summary>
        /// Warning icon whose tooltip text is replaced with each validation message; InitBase and
        /// Clear hide it.
        /// </summary>
        [SerializeField] private Image _warningTooltip;

        /// <summary>
        /// Name shown when the popup opened; ValidateCanSave compares the typed text with it.
        /// </summary>
        private string _originalName;

        /// <summary>
        /// Set by each Init method and invoked by the rename button with the input field's current
        /// text; Clear sets it back to null, so a press after a Clear with no Init does nothing.
        /// </summary>
        private Action<string> OnRename;

        private bool _baseInitialized;

        private void InitBase()
        {
            if (_baseInitialized)
            {
                return;
            }

            _baseInitialized = true;
            PreferredAlignment = Alignment.Right;
            _warningTooltip.gameObject.SetActive(false);
            _cancelButton.onClick.AddListener(HideImmediate);
            // The lambda reads OnRename at click time, so this listener, added once, follows
            // whichever Init ran last.
            _renameButton.onClick.AddListener(() => OnRename?.Invoke(_labeledElement.InputFieldTmp.text));
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _labeledElement.SetTheme(style);
            _cancelButton.StyleSelectable(style, DropdownStyle.Secondary);
            _renameButton.StyleSelectable(style, DropdownStyle.Regular);
        }

        private void InitText(string nameLabel, string currentName)
        {
            InitBase();
            // Clear must run before the new name is stored and validated, so listeners left by the
            // previous content kind cannot act on this one.
            Clear();
            _originalName = currentName;
            _labeledElement.Label = nameLabel;
            _labeledElement.InputFieldTmp.text = currentName;
            _labeledElement.InputFieldTmp.Select();
            // Example: opened with "Roads", the button starts disabled; typing "Roads 2" enables
            // it, while clearing the field or retyping "Roads" disables it again.
            ValidateCanSave(currentName);
        }

        public void InitDataSource(IEditableDataSource dataSource)
        {
            InitText("Rename data source:", dataSource.Name);
            // The data manager performs the rename; this callback does not hide the popup.
            OnRename = newName => AppManagers.Singleton<AppManagers.DataManager>.Instance.RenameDataSource(dataSource, newName);
        }

        public void InitLayer(IEditableSublayer layer)
        {
            InitText("Rename layer:", layer.Name);
            OnRename = newName => AppManagers.Singleton<AppManagers.DataManager>.Instance.RenameSubLayer(layer, newName);
        }

        public void InitColorSubOptionRenamePopup(ColorSectionSubOption subOption)
        {
            InitText("Rename option:", subOption.ColorMap.Mapping.Name);
            OnRename = newName =>
            {
                // This check ignores case, but ValidateCanSave does not: renaming "Red" to "RED"
                // enables the button, yet pressing it returns here with no change and the popup
                // stays open.
                if (string.Equals(subOption.ColorMap.Mapping.Name, newName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // The mapping is renamed in place and the visible label updated before the edited
                // mapping goes to the color data services.
                subOption.ColorMap.Mapping.Name = newName;
                subOption.UpdateSubOptionLabel(newName);
                AppManagers.Singleton<ColorDataModalServices>.Instance.EditColorMapping(subOption.ColorMap.Mapping);
                HideImmediate();
            };
        }

        public void InitProfileSet(ProfileSet profileSet, Action<string> onRenamed)
        {
            InitText("Rename profile set:", profileSet.Name);
            _labeledElement.InputFieldTmp.interactable = true;
            // Added after ValidateCanSave, which Clear registered, so this listener's value is
            // applied last. Any non-empty name, even the original one, enables the button; an
            // empty name disables it and shows the warning.
            _labeledElement.InputFieldTmp.onValueChanged.AddListener(newName =>
            {
                bool cantSave = string.IsNullOrEmpty(newName);
                const string tooltipText = "Profile set name cannot be empty";
                _warningTooltip.rectTransform.SetTooltip(TooltipState.PointToRectTransform(tooltipText, _warningTooltip.rectTransform, Alignment.Top));
                _warningTooltip.gameObject.SetActive(cantSave);
                _renameButton.interactable = !cantSave;
            });
            OnRename = newName =>
            {
                // The existence check answers through a callback; while the name is taken, the
                // warning shows that message and the popup stays open for another attempt.
                DataManagerFactory.GetPortfolioManager()
                    .CheckIfProfileSetExists(newName, exists =>
                    {
                        if (exists)
                        {
                            const string tooltipText = "Profile set with the same name already exists";
                            _warningTooltip.rectTransform.SetTooltip(TooltipState.PointToRectTransform(tooltipText, _warningTooltip.rectTransform, Alignment.Top));
                            _warningTooltip.gameObject.SetActive(true);
                        }
                        else
                        {
                            // A warning from an earlier collision is hidden before the upload
                            // starts.
                            _warningTooltip.gameObject.SetActive(false);
                            DataManagerFactory.GetPortfolioManager()
                                .RenameProfileSetAndUpload(profileSet, newName,
                                    (set, success, message) =>
                                    {
                                        // On failure nothing changes and the popup stays open; on
                                        // success the caller receives the name reported by the
                                        // returned set.
                                        if (success)
                                        {
                                            HideImmediate();
                                            onRenamed?.Invoke(set.Name);
                                        }
                                    });
                        }
                    });
            };
        }

        /// <summary>
        /// Follows the same flow as InitProfileSet, using ownership sets and their own messages.
        /// </summary>
        public void InitOwnershipSet(OwnershipSet ownershipSet, Action<string> onRenamed)
        {
            InitText("Rename ownership set:", ownershipSet.Name);
            _labeledElement.InputFieldTmp.interactable = true;
            _labeledElement.InputFieldTmp.onValueChanged.AddListener(newName =>
            {
                bool cantSave = string.IsNullOrEmpty(newName);
                const string tooltipText = "Ownership set name cannot be empty";
                _warningTooltip.rectTransform.SetTooltip(TooltipState.PointToRectTransform(tooltipText, _warningTooltip.rectTransform, Alignment.Top));
                _warningTooltip.gameObject.SetActive(cantSave);
                _renameButton.interactable = !cantSave;
            });

            OnRename = newName =>
            {
                DataManagerFactory.GetPortfolioManager()
                    .CheckIfOwnershipSetExists(newName, exists =>
                    {
                        if (exists)
                        {
                            const string tooltipText = "Ownership set with the same name already exists";
                            _warningTooltip.rectTransform.SetTooltip(TooltipState.PointToRectTransform(tooltipText, _warningTooltip.rectTransform, Alignment.Top));
                            _warningTooltip.gameObject.SetActive(true);
                        }
                        else
                        {
                            _warningTooltip.gameObject.SetActive(false);
                            DataManagerFactory.GetPortfolioManager()
                                .RenameOwnershipSetAndUpload(ownershipSet, newName,
                                    (set, success, message) =>
                                    {
                                        if (success)
                                        {
                                            HideImmediate();
                                            onRenamed?.Invoke(set.Name);
                                        }
                                    });
                        }
                    });
            };
        }

        public void InitProfile(ProductionProfile prodProfile, ProfileSet profileSet, Action<string> onRenamed)
        {
            InitText("Rename profile:", prodProfile.Name);
            _labeledElement.InputFieldTmp.interactable = true;
            _labeledElement.InputFieldTmp.onValueChanged.AddListener(newName =>
            {
                bool cantSave = string.IsNullOrEmpty(newName);
                const string tooltipText = "Profile name cannot be empty.";
                _warningTooltip.rectTransform.SetTooltip(TooltipState.PointToRectTransform(tooltipText, _warningTooltip.rectTransform, Alignment.Top));
                _warningTooltip.gameObject.SetActive(cantSave);
                _renameButton.interactable = !cantSave;
            });  

            OnRename = newName =>
            {
                DataManagerFactory.GetPortfolioManager()
                    .ProfileNameExistInProfileSet(newName, profileSet, exists =>
                    {
                        if (exists)
                        {
                            const string tooltipText = "Profile with the same name already exists in ";
                            _warningTooltip.rectTransform.SetTooltip(TooltipState.PointToRectTransform(tooltipText + profileSet.Name, _warningTooltip.rectTransform, Alignment.Top));
                            _warningTooltip.gameObject.SetActive(true);
                        }
                        else
                        {
                            DataManagerFactory.GetPortfolioManager()
                                .RenameProductionProfileAndUpload(prodProfile, newName,
                                    (profile, success, message) =>
                                    {
                                        // The name passed on comes from the callback's profile,
                                        // and only after a successful upload.
                                        if (success)
                                        {
                                            HideImmediate();
                                            onRenamed?.Invoke(profile.Name);
                                        }
                                    });
                        }
                    });
            };
        }

        public void InitScenario(Scenario scenario, Action<string> onRenamed)
        {
            // No extra listener is added here, so ValidateCanSave alone decides whether the button
            // is enabled.
            InitText("Rename scenario:", scenario.Name);

            OnRename = (newName) =>
            {
                DataManagerFactory.GetPortfolioManager()
                    .RenameScenario(scenario, newName, success =>
                    {
                        if (success)
                        {
                            onRenamed?.Invoke(newName);
                        }
                    });

                // The popup hides as soon as the rename starts, without waiting for its result;
                // onRenamed receives the requested name, and only if the rename succeeds.
                HideImmediate();
            };
        }

        public void InitColorStandard(string name, Action<string> onRenamed)
        {
            InitText("Rename color standard: ", name);
            _labeledElement.InputFieldTmp.interactable = true;
            _labeledElement.InputFieldTmp.onValueChanged.AddListener(newName =>
            {
                bool cantSave = string.IsNullOrEmpty(newName);
                const string tooltipText = "Name cannot be empty";
                _warningTooltip.rectTransform.SetTooltip(TooltipState.PointToRectTransform(tooltipText, _warningTooltip.rectTransform, Alignment.Top));
                _warningTooltip.gameObject.SetActive(cantSave);
                _renameButton.interactable = !cantSave;
            });

            // Nothing is renamed here: pressing the button closes the popup and hands the typed
            // name to the caller to apply.
            OnRename = newName =>
            {
                HideImmediate();
                onRenamed?.Invoke(newName);
            };
        }

        private void ValidateCanSave(string text)
        {
            // Enabled only when the text is not empty and differs from the name at open by an
            // ordinal, case-sensitive comparison.
            _renameButton.interactable = text != _originalName && !text.IsNullOrEmpty();
        }

        private void Clear()
        {
            _warningTooltip.gameObject.SetActive(false);
            // Removing all listeners also drops the extra validation listeners some Init methods
            // add, so they cannot pile up when the popup is reused.
            _labeledElement.InputFieldTmp.onValueChanged.RemoveAllListeners();
            _labeledElement.InputFieldTmp.onValueChanged.AddListener(ValidateCanSave);
            OnRename = null;
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            Clear();
        }
    }
}
