/*
 * Base for list tabs built around an InfoPanelList instance, with a helper that turns labelled
 * text entries into NamedContent items. NamedContent is a plain record of a label, its text and an
 * optional click action.
 */
using System.Collections;
using System.Collections.Generic;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.Events;
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public abstract class ListAndImageView<TViewModel> : View<TViewModel>, ITabView
    {
        protected InfoPanelList ContentList { get; }

        protected ListAndImageView(TViewModel viewModel) : base(viewModel)
        {
            ContentList = InfoPanelList.Instantiate();
        }

        protected abstract InfoPanelList.ItemData[] GetList(TViewModel model);

        public abstract string Name { get; }
        /// <summary>
        /// Produces one NamedContent per dictionary entry, in the dictionary's enumeration order,
        /// with the key as the label; an empty dictionary gives an empty list. ContentList itself
        /// is not changed.
        /// </summary>
        public List<NamedContent> SetContent(IDictionary<string, TextWithOptionalEvent> content)
        {
            var listItmes = new List<NamedContent>();
            foreach (var kp in content)
            {
                NamedContent namedContent;
                // The click action is carried over only when the entry has one; otherwise the item
                // gets the null default.
                if (kp.Value.HasEvent)
                {
                    namedContent = new NamedContent(kp.Key, kp.Value.Text, kp.Value.ClickEvent);
                }
                else
                {
                    namedContent = new NamedContent(kp.Key, kp.Value.Text);
                }
                listItmes.Add(namedContent);
            }

            return listItmes;
        }

        public abstract RectTransform GetContent();
        public abstract void Dispose();
    }
    public class NamedContent
    {
        public string Label { get; }
        public string Content { get; }
        public UnityAction ClickEvent { get; }

        /// <summary>
        /// Leaves all three properties null.
        /// </summary>
        public NamedContent()
        {
        }

        public NamedContent(string label, string content, UnityAction clickEvent = null)
        {
            Label = label;
            Content = content;
            ClickEvent = clickEvent;
        }
    }
}
