/*
 * Builds a vertically scrolling description panel: a root "Description" object holding a scroll
 * view whose content is laid out by a VerticalLayoutGroup and holds one TextMeshPro text. The
 * constructor assembles this hierarchy and passes the scroll rect and text to a HistoryTabStyler.
 * GetContent fills the text from the DescriptionContent model and returns the root for a panel to
 * host. Subclasses supply Dispose.
 */
using Dorvorio.Shared.Models.Internal.InfoPanels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public abstract class DescriptionView<TViewModel> : View<TViewModel>
    {
        private readonly RectTransform _textRect;
        public DescriptionContent DescriptionModel { get; }
        protected GameObject ContentList { get; }

        protected DescriptionView(TViewModel viewModel, DescriptionContent model)
            : base(viewModel)
        {
            DescriptionModel = model;

            // The root is the object GetContent returns; the scroll view is created as its child.
            ContentList = new GameObject("Description").AddComponent<RectTransform>().gameObject;
            var tabStyler = ContentList.AddComponent<HistoryTabStyler>();

            var scroll = UiSetupProvider.NewScrollViewObject("DescriptionScrollRect", ContentList.RectTr());
            scroll.horizontal = false;
            scroll.horizontalScrollbar.interactable = false;
            scroll.RectTr().Stretch();

            var verticalLayout = scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
            verticalLayout.padding = new RectOffset(2, 15, 0, 0);
            verticalLayout.childControlWidth = true;
            verticalLayout.childForceExpandWidth = true;
            verticalLayout.childControlHeight = false;
            verticalLayout.childForceExpandHeight = false;
            // Width follows the parent while height grows to the children's preferred size, so
            // long text makes the scroll content taller.
            scroll.content.SetContentSizeFitter(ContentSizeFitter.FitMode.Unconstrained, ContentSizeFitter.FitMode.PreferredSize);

            _textRect = UiSetupProvider.NewTextObjectTMP("Text", scroll.content).rectTransform;
            _textRect.Stretch();
            // Insets the text 2 units on the left and 20 on the right of its stretched rect.
            _textRect.offsetMin = new Vector2(2.0f, 0.0f);
            _textRect.offsetMax = new Vector2(-20.0f, 0.0f);
            _textRect.SetContentSizeFitter(ContentSizeFitter.FitMode.Unconstrained, ContentSizeFitter.FitMode.PreferredSize);

            tabStyler.Init(scroll, _textRect.GetComponent<TextMeshProUGUI>());
        }

        public RectTransform GetContent()
        {
            // The text is set on every call from the model's current DescriptionText, so later
            // changes to the model appear the next time content is requested.
            _textRect.GetComponent<TextMeshProUGUI>().SetText(DescriptionModel.DescriptionText);
            return ContentList.RectTr();
        }

        public abstract void Dispose();
    }
}
