/*
 * Base for image gallery tabs. It instantiates the PhotoList prefab from the UI manager at
 * construction and offers SetContent to place a known set of sprites. Name, GetContent and Dispose
 * are left to subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Utils;
using UnityEngine;
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public abstract class ImageGalleryView<TViewModel> : View<TViewModel>, ITabView
    {
        public PhotoList ContentList { get; }


        protected ImageGalleryView(TViewModel viewModel) : base(viewModel)
        {
            ContentList = UnityEngine.Object.Instantiate(UiManager.Instance.UiContainer.Panels.PhotoListPrefab);
        }

        protected void SetContent(IList<Sprite> images)
        {
            // The grid has at most three columns: 5 images give 3 columns, 2 images give 2, and an
            // empty list gives 0.
            ContentList.Columns = Mathf.Min(3, images.Count);

            for (int i = 0; i < images.Count; i++)
            {
                ContentList.SetImage(images[i], i);
            }
        }

        public abstract string Name { get; }
        public abstract RectTransform GetContent();

        public abstract void Dispose();
    }
}
