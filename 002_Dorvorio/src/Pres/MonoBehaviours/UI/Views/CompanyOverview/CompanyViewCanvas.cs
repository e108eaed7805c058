using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.NPD.Companies;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.Theme;
using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.CompanyOverview
{
    /// <summary>
    /// Canvas for the company view. It cross-fades with the main canvas and swaps sorting order
    /// with it.
    /// </summary>
    public class CompanyViewCanvas : CanvasBase
    {
        #region Annotations

        [SerializeField] private CompanyOverviewPanel _companyOverviewPanel;

        private Canvas _mainCanvas;

        // The speed the canvases fade in and out
        [SerializeField] private float _fadeSpeed = 2f;

        // Camera Manager
        private CameraManager _cameraManager;

        // Fading reference
        private CanvasGroup _canvasGroup;

        #endregion

        #region Methods

        /// <summary>
        /// Starts hidden and non-interactive; the panel object is activated now so it is ready when
        /// the view is turned on.
        /// </summary>
        public void Init()
        {
            _mainCanvas = UiManager.Instance.Canvases.MainCanvas.GetComponent<Canvas>();
            _cameraManager = FindObjectOfType<CameraManager>();
            _canvasGroup = GetComponent<CanvasGroup>();

            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;

            if (!_companyOverviewPanel.gameObject.activeSelf)
                _companyOverviewPanel.gameObject.SetActive(true);
        }

        protected override void SetTheme(IUiStyle style)
        {
        }

        #region Transitions

        /// <summary>
        ///     Open Company View based on Company object
        /// </summary>
        /// <param name="companies"></param>
        public void TurnOnCompanyView(List<ICompany> companies)
        {
            // Sorting order 2 puts this canvas above the main canvas. The main canvas stops taking
            // raycasts at once while its fade is still running, so it cannot be clicked during the
            // transition.
            _canvasGroup.interactable = true;

            // Set Canvas sorting order relative to MainCanvas
            var canvas = GetComponent<Canvas>();
            canvas.sortingOrder = 2;

            // Init CompanyOverviewPanel with Company object
            _companyOverviewPanel.Init(companies);

            // Fade MainCanvas accordingly
            var mainCanvasGroup = _mainCanvas.GetComponent<CanvasGroup>();
            mainCanvasGroup.blocksRaycasts = false;
            mainCanvasGroup.DOFade(0, _fadeSpeed);
            mainCanvasGroup.interactable = false;
            _mainCanvas.sortingOrder = 0;

            _canvasGroup.blocksRaycasts = true;

            GetComponent<Canvas>().enabled = true;
            _canvasGroup.DOFade(1, _fadeSpeed);
        }

        /// <summary>
        ///     Close Company View
        /// </summary>
        public void TurnOffCompanyView()
        {
            // Fade MainCanvas accordingly and turn it on again
            var mainCanvasGroup = _mainCanvas.GetComponent<CanvasGroup>();
            // Raycasts on the main canvas come back before its fade-in finishes. Sorting order 1
            // puts it back above this canvas, which drops to -1.
            mainCanvasGroup.blocksRaycasts = true;
            mainCanvasGroup.DOFade(1, _fadeSpeed);
            mainCanvasGroup.interactable = true;

            _mainCanvas.sortingOrder = 1;

            // Fade out this Canvas
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.DOFade(0, _fadeSpeed);
            _canvasGroup.interactable = false;

            // Set this canvas' sorting order to < MainCanvas
            GetComponent<Canvas>().sortingOrder = -1;
        }

        #endregion

        #endregion
    }
}
