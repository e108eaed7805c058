/*
 * Unity component behind the information panel's body. It holds the inspector-assigned references
 * and switches them between loading, loaded, missing-reference, error and delete-countdown states.
 * SetStates decides which parts show for a given load state, while SetSideMenuActive stores a flag
 * that SetStates and CancelDelete read back. Deletion runs as a coroutine that waits, calls the
 * caller's delete action and then FadeClosePanel, unless CancelDelete stops it first. The
 * attachments overlay scales in or out with a tween, and a busy flag makes calls during that tween
 * do nothing.
 */
using System;
using System.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables.PanelComponents;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DG.Tweening;
using Sentry.Unity;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public class InfoPanelContent : MonoBehaviour
    {
        public InfoPanelTabsRect InfoPanelTabsRect;
        public RectTransform CustomTabHeaderContainer;
        public GameObject NotLoadedIndicator;
        public Image LoadingIcon;
        public Button NpdButton;

        [Header("Attachments")]
        public MapObjectAttachmentsUi AttachmentsUi;

        public Button AttachmentsButton;
        public Button AttachmentsExitButton;
        public Image AttachmentsIconButton;
        public RectTransform AttachmentsScaleContainer;
        public FadeableElement AttachmentsFader;
        public Image AttachmentsOutsideBg;

        [Header("Menu")] public ScrollRect MenuScrollRect;
        public Image MenuBg;
        public RectTransform MenuOuter;
        public RectTransform MenuInner;
        public HoverActionController MenuController;
        public Button PositionButton;
        public Button WellViewButton;
        public Button EditDataButton;
        public Button ExportButton;
        public Button MoveButton;
        public Button DeleteButton;

        [FormerlySerializedAs("_hideMapObjectToggle")]
        public Toggle HideMapObjectToggle;

        [FormerlySerializedAs("_hideMapObjectText")]
        public TMP_Text HideMapObjectText;

        public Image MenuSeparator;

        [Header("Deleting")]
        public RectTransform DeleteContainer;
        public TMP_Text DeleteText;
        public Button CancelDeleteButton;
        public ProgressBar DeleteTimerBar;

        [Header("Errors")] public TMP_Text ErrorText;

        [Header("Prefabs")] public InfoPanelSideMenuButton SidePanelButtonPrefab;
        public InfoPanelFileItem FileItemPrefab;
        public InfoPanelImageItem ImageItemPrefab;
        public InfoPanelCommentItem CommentsItemPrefab;

        [Header("Stylables")] [SerializeField] private TMP_Text[] _textElements;
        [SerializeField] private SoftShadow _menuShadow;
        private Tween _contentLoadingTween;
        private Coroutine _deleteCoroutine;
        /// <summary>
        /// It starts true, so the side menu shows in SetStates until SetSideMenuActive(false) is
        /// called.
        /// </summary>
        private bool _sideMenuActive = true;
        

        /// <summary>
        /// This is invoked at the end of the delete countdown and must be assigned by then, or the
        /// coroutine throws NullReferenceException.
        /// </summary>
        public Action FadeClosePanel;


        public void SetTheme(IUiStyle style)
        {
            InfoPanelTabsRect.SetTheme(style);
            ComponentStyling.StyleSelectable(NpdButton, style, DropdownStyle.Regular);
            AttachmentsUi.SetTheme(style);

            foreach (var button in new[]
                     {
                         PositionButton, WellViewButton, DeleteButton, EditDataButton, ExportButton, MoveButton
                     })
            {
                // Each button needs a child named "Label" carrying a TMP_Text; if Find returns
                // null, the GetComponent call throws NullReferenceException.
                button.gameObject.transform.Find("Label").GetComponent<TMP_Text>()
                    .StyleText(TextType.Regular);
            }

            HideMapObjectToggle.graphic.color = style.IconColor;
            HideMapObjectToggle.targetGraphic.color = style.IconColor;
            HideMapObjectToggle.SetSelectableColorsCustom(style.UiMainFontColor.Alpha(0.45f), style.UiActivePrimary,
                style.UiActiveSecondary);
            HideMapObjectText.StyleText(TextType.Regular);

            AttachmentsButton.SetSelectableColors(SelectableStyle.Dark);
            AttachmentsIconButton.color = style.IconColor;
            AttachmentsOutsideBg.color = style.UiDark.Alpha(0.8f);
            AttachmentsScaleContainer.GetComponent<Image>().color = style.UiMedium;

            MenuScrollRect.StyleScrollRect(style);
            MenuScrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            MenuScrollRect.GetComponent<VerticalScrollIndicators>().SetTheme(style);

            foreach (var t in _textElements)
            {
                t.StyleText(TextType.Regular);
            }

            // Only these three buttons get icon-style colors; Edit, Export and Move keep their
            // other styling.
            foreach (var button in new[] {PositionButton, WellViewButton, DeleteButton})
            {
                button.SetSelectableColors(SelectableStyle.Icon);
            }

            MenuBg.color = style.UiLight;
            MenuSeparator.color = style.IconColor.Alpha(0.5f);
            LoadingIcon.color = style.IconColor.Alpha(0.75f);

            CancelDeleteButton.StyleSelectable(style, DropdownStyle.Regular);
            DeleteText.StyleText(TextType.Regular);

            ErrorText.StyleText(TextType.Regular);
        }

        public void SetContentType(bool custom, bool canGoToPosition)
        {
            PositionButton.gameObject.SetActive(canGoToPosition);
            CustomTabHeaderContainer.Stretch();
            // Custom tab headers start flush at 0, while the others leave 25 units, which matches
            // the collapsed menu width in SetMenuExpanded.
            CustomTabHeaderContainer.offsetMin = Vector2.right * (custom ? 0 : 25);
        }

        public void RefreshOverrideIndicator(bool isActive, string mapObjectName)
        {
            // SetIsOnWithoutNotify changes the toggle without raising onValueChanged, so a refresh
            // does not feed back into its handler. For example, true with "Well A" shows "Hide
            // Well A".
            HideMapObjectToggle.SetIsOnWithoutNotify(isActive);
            HideMapObjectText.text = isActive ? $"Hide {mapObjectName}" : $"Show {mapObjectName}";
        }

        public void SetMenuExpanded(bool expanded, bool tween = true)
        {
            var collapsedWidth = 25;
            var expandedWidth = 140;
            // The width tweens to 140 when expanded or 25 when collapsed, over 0.2 s, or with zero
            // duration when tween is false. Vector2.right also sets the height delta to 0.
            MenuOuter.DOSizeDelta(Vector2.right * (expanded ? expandedWidth : collapsedWidth), tween ? .2f : 0f).OnUpdate(() =>
            {
                // Resetting offsetMin on every update pins the lower-left corner to the anchors,
                // so only the right edge moves as the width changes.
                MenuOuter.offsetMin = Vector2.zero;
            });
            _menuShadow.enabled = expanded;
        }

        public void SetStates(bool isLoading, bool hasReference, bool hasError = false)
        {
            // With loading false and a reference present, the menu (if the side menu is active),
            // the attachments button and the tabs show. With loading false and no reference, only
            // the not-loaded indicator shows. While loading, these all hide and only the loading
            // icon shows, together with the toggle when the side menu is active.
            MenuOuter.gameObject.SetActive(_sideMenuActive && !isLoading && hasReference);
            AttachmentsButton.gameObject.SetActive(!isLoading && hasReference);
            InfoPanelTabsRect.gameObject.SetActive(!isLoading && hasReference);
            NotLoadedIndicator.SetActive(!isLoading && !hasReference);
            HideMapObjectToggle.gameObject.SetActive(_sideMenuActive);
            LoadingIcon.gameObject.SetActive(isLoading);
            // Any running loading tween is killed before a new one may start, so two never
            // overlap; the null-conditional covers the first call.
            _contentLoadingTween?.Kill();
            if (isLoading)
            {
                // Resetting the angle makes each loading spin start from upright.
                LoadingIcon.rectTransform.transform.localEulerAngles = Vector3.zero;
                _contentLoadingTween = RotateRect(LoadingIcon.rectTransform);
            }

            ErrorText.gameObject.SetActive(hasError);
            // This runs after the not-loaded indicator was set above, so an error hides it even
            // when there is no reference.
            if (hasError)
            {
                NotLoadedIndicator.gameObject.SetActive(false);
            }
        }

        public void SetSideMenuActive(bool active)
        {
            _sideMenuActive = active;
            MenuController.gameObject.SetActive(active);
            // The 25-unit offset makes room for the collapsed side menu, matching collapsedWidth
            // in SetMenuExpanded.
            InfoPanelTabsRect.RectTransform.offsetMin = Vector2.right * (active ? 25 : 0);
        }

        public void SetDeleteTimerActive(Action delete)
        {
            Debug.Log("SetDeleteTimerActive");
            MenuOuter.gameObject.SetActive(false);
            InfoPanelTabsRect.gameObject.SetActive(false);
            DeleteContainer.gameObject.SetActive(true);
            // The user has 3 s to cancel, and the panel closes 1 s after the delete runs.
            var cancelTime = 3f;
            var closeTime = 1f;
            IEnumerator C1()
            {
                yield return new WaitForSeconds(cancelTime);
                // The delete action runs only if CancelDelete or a new countdown has not stopped
                // the coroutine within the 3 s.
                delete();
                DeleteText.text = "Deleted";
                // Hiding the cancel button here leaves no way to cancel once delete has run.
                CancelDeleteButton.gameObject.SetActive(false);
                yield return new WaitForSeconds(closeTime);
                FadeClosePanel();
            }

            // Stopping any earlier countdown first keeps two coroutines from both calling delete.
            TryStopDeleteCoroutine();
            _deleteCoroutine = StartCoroutine(C1());
            DeleteTimerBar.restart = false;
            DeleteTimerBar.currentPercent = 0;
            // The speed is (int)(100 / 3f), which is 33, so the bar nears full over roughly the 3
            // s window.
            DeleteTimerBar.speed = (int)(100 / cancelTime);
            DeleteTimerBar.isOn = true;
        }

        public void CancelDelete()
        {
            TryStopDeleteCoroutine();
            DeleteContainer.gameObject.SetActive(false);
            // The menu comes back only if the side menu is active, the same rule SetStates
            // follows.
            MenuOuter.gameObject.SetActive(_sideMenuActive);
            InfoPanelTabsRect.gameObject.SetActive(true);
        }

        private void TryStopDeleteCoroutine()
        {
            if (_deleteCoroutine != null) StopCoroutine(_deleteCoroutine);
        }

        private Tween RotateRect(RectTransform rectTr)
        {
            var icon = rectTr.EnsureComponent<SpinnyIcon>();
            return null;
        }


        private bool _attachmentsVisible;

        public void ToggleAttachmentsOverlayActive()
        {
            SetAttachmentsOverlayActive(!_attachmentsVisible);
        }

        private bool _attmTweenerActive;
        private Tweener _attmSizeTweener;

        public void SetAttachmentsOverlayActive(bool show, bool tween = true)
        {
            // While a scale tween runs, every call returns here, including toggles, until that
            // tween completes.
            if (_attmTweenerActive) return;
            _attmTweenerActive = true;
            // The target is stored at once, so ToggleAttachmentsOverlayActive flips from the
            // requested state rather than from the animated one.
            _attachmentsVisible = show;
            if (!tween)
            {
                // The immediate path clears the busy flag straight away, because no tween will
                // complete to clear it.
                AttachmentsFader.SetActiveImmediate(show);
                _attmTweenerActive = false;
                return;
            }

            _attmSizeTweener?.Kill();
            // The container scales to 1 or 0 on Y over 0.2 s, and only completion clears the busy
            // flag.
            _attmSizeTweener = AttachmentsScaleContainer.DOScaleY(show ? 1 : 0, .2f).OnComplete(() =>
            {
                if (show)
                {
                    TrySetAttachmentsFaderVisible(true);
                }

                _attmTweenerActive = false;
            });
            if (!show)
            {
                TrySetAttachmentsFaderVisible(false);
            }

            AttachmentsFader.SetVisible(show);
        }

        private void RefreshAttachmentsFaderVisible()
        {
            TrySetAttachmentsFaderVisible(_queuedAttachmentsVisibility);
        }

        private bool _queuedAttachmentsVisibility;

        private void TrySetAttachmentsFaderVisible(bool visible)
        {
            _queuedAttachmentsVisibility = visible;
        }

        private bool _hasPermissionError;

        public void SetPermissionErrorActive()
        {
            SetHasPermissionError(true);
        }

        /// <summary>
        /// The error state is forwarded to AttachmentsUi before the fader visibility is refreshed.
        /// </summary>
        public void SetHasPermissionError(bool hasError)
        {
            _hasPermissionError = hasError;
            AttachmentsUi.SetHasErrors(hasError);
            RefreshAttachmentsFaderVisible();
        }

        public void ToggleDrawerOpen(InfoPanelDrawer drawer)
        {
            // The open state is read from whether the content is active, so no separate flag is
            // kept.
            SetDrawerOpen(!drawer.Content.gameObject.activeSelf, drawer);
        }

        public void SetDrawerOpen(bool open, InfoPanelDrawer drawer)
        {
            drawer.Content.gameObject.SetActive(open);
            // Rebuilding the layout immediately makes sizes reflect the change in this frame
            // rather than at the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(drawer.Content);
            drawer.ArrowIcon.rectTransform.RotateArrowIcon(open);
        }

        /// <summary>
        /// Serializable lets Unity show and store drawers in the inspector. Being a struct, a
        /// drawer is copied when passed, but its fields are references, so changes still reach the
        /// same components.
        /// </summary>
        [Serializable]
        public struct InfoPanelDrawer
        {
            public TMP_Text HeaderText;
            public Button HeaderButton;
            public Image Icon;
            public TMP_Text CounterText;
            public Image ArrowIcon;
            public RectTransform Content;
            public Image Background;
            public UIManagerProgressBarLoop LoadingBar;
        }
    }
}
