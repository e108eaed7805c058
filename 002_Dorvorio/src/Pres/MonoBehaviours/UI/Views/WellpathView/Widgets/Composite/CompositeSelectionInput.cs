/*
 * Lays out a set of composite entries as pooled item widgets. Single entries go into a flexible
 * vertical list, and every other type goes into a separate combo container. SetLayout places the
 * widgets first and keys them by entry. The base list input then calls GetAndInitUiItem for each
 * entry, which only looks up and initialises the widget already placed.
 */
using System.Collections.Generic;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Composite {
    
    public class CompositeSelectionInput : AbstractListSelectionInput<CompositeItem, CompositeItemInput>
    {
        [SerializeField] private RectTransform _comboContainer;
        [SerializeField] private FlexVerticalLayout _singleContainer;
        [Space]
        [SerializeField] private CompositeItemInput _itemPrefab;

        private Pool<CompositeItemInput> _itemPool;
        
        private readonly Dictionary<CompositeItem, CompositeItemInput> _inputElements = new Dictionary<CompositeItem, CompositeItemInput>();

        protected override void BaseInit2()
        {
            // New widgets are created under this input's own RectTransform. Taking one from the
            // pool needs no setup, and returning one hides it.
            _itemPool = new Pool<CompositeItemInput>(
                () => Instantiate(_itemPrefab, RectTr), 
                i=>{}, 
                i => i.gameObject.SetActive(false)
            );
            
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var i in _inputElements.Values)
            {
                i.SetTheme(style);
            }
        }
        
        public void SetLayout(CompositeItem[] available)
        {
            // Earlier widgets go back to the pool before new ones are taken, so repeated calls
            // reuse instances. A composite listed twice in available makes Dictionary.Add throw.
            BaseInit();
            _inputElements.Values.ReturnToPool(_itemPool);
            _inputElements.Clear();

            var anyCombo = false;
            
            foreach (var composite in available) 
            {
                var item = _itemPool.Get();
                _inputElements.Add(composite, item);
                item.RectTr.SetParent(composite.CompositeType == CompositeType.Single ? _singleContainer.RectTr : _comboContainer);
                // Moving each widget to the end keeps the sibling order the same as the order of
                // available.
                item.RectTr.SetAsLastSibling();
                item.gameObject.SetActive(true);

                if (composite.CompositeType == CompositeType.Combo)
                {
                    anyCombo = true;
                }
            }
            
            // Shown only if at least one entry has the Combo type.
            _comboContainer.gameObject.SetActive(anyCombo);
            
            _singleContainer.SetChildrenAuto(true);
            
            // Updates layout sizes now, before InitLayout runs in the same frame.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
            
            InitLayout(available);
        }
        
        /// <summary>
        /// Works only for entries passed to the latest SetLayout. Any other entry throws
        /// KeyNotFoundException.
        /// </summary>
        protected override CompositeItemInput GetAndInitUiItem(CompositeItem item)
        {
            return _inputElements[item].Init(item);
        }
    }
}
