/*
 * A popup panel holding input fields for a slide's name, header, image and navigation coordinates,
 * with delegates that callers can assign to hear about name and header changes.
 */
using System;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Presentations
{
    public class SlideSettingsPopup : PopupPanel
    {
    
        [Header("Base settings")]
        [SerializeField] private InputField _nameInputField;
        [SerializeField] private InputField _headerInputField;
        [SerializeField] private InputField _imageInputField;
        
        [Header("Navigation settings")]
        [SerializeField] private InputField _latInputField;
        [SerializeField] private InputField _longInputField;

        public Action<string> OnNameChanged;
        public Action<string> OnHeaderChanged;
        
        protected override void SetTheme2(IUiStyle style)
        {
            // Looks up LabeledElement children on each call, so elements added later are themed
            // too.
            foreach (var de in (GetComponentsInChildren<LabeledElement>()))
            {
                de.SetTheme(style);
            }
        }

        public void Clear()
        {
            // Assigning null drops every handler subscribed to either delegate at once.
            OnNameChanged = null;
            OnHeaderChanged = null;
        }
    }
}
