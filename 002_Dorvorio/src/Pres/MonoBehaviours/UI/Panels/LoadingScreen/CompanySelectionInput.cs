/*
 * A pooled list of CompanyInput rows, one per tenant, that shows a loading bar in place of the
 * list until every row's logo has loaded. BaseInit2 creates the pool once. SetLayout returns the
 * old rows to the pool, rebuilds them through GetAndInitUiItem, then links each row's LogoLoaded
 * to RefreshLogosLoaded. AllLogosLoaded therefore changes as logos finish, and its OnChanged
 * switches between list and bar.
 */
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.API.Auth;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using Dorvorio.Pres.Input;
using Dorvorio.Startup;
using Dorvorio.IO.API;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen
{
    public class CompanySelectionInput : AbstractListSelectionInput<TenantIdNameModel, CompanyInput>
    {
        [SerializeField] private FlexVerticalLayout _layout;
        [SerializeField] private UIManagerProgressBarLoop _tenantsLoadingBar;

        [Space] private Pool<CompanyInput> _itemPool;
        [SerializeField] private CompanyInput _itemPrefab;

        public readonly BoolWatchable AllLogosLoaded = new BoolWatchable();

        protected override void BaseInit2()
        {
            // Guard so a repeated init neither creates a second pool nor subscribes SetIsLoaded
            // twice.
            if (_itemPool != null) return;

            // Rows are created as children of the layout; the second callback hides a row's
            // GameObject.
            _itemPool = new Pool<CompanyInput>(() => Instantiate(_itemPrefab, _layout.RectTr), i => { },
                i => i.gameObject.SetActive(false));
            _layout.Align = FlexVerticalLayout.FlexLayoutAlignment.Center;
            _layout.MinHeight = 40f;
            // Matches the 40-unit Height that CompanyInput gives each row.
            _layout.ForceItemHeight = 40f;

            AllLogosLoaded.OnChanged += SetIsLoaded;
        }

        public void SetLayout(TenantIdNameModel[] companies)
        {
            LayoutUiItems.ReturnToPool(_itemPool);
            InitLayout(companies);
            // Child auto-sizing is deferred a frame so it runs after the new rows exist.
            InputHandler.Instance.CallNextFrame(() => { _layout.SetChildrenAuto(true); }, 1);
            SetTheme(ApplicationSettings.Theme.UiStyle);
            RefreshLogosLoaded();
            // Applied directly so the list and bar match the state even when AllLogosLoaded kept
            // its old value.
            SetIsLoaded(AllLogosLoaded);
            foreach (var item in LayoutUiItems)
            {
                // Assigned rather than added, so a reused row does not keep stacked handlers from
                // earlier layouts.
                item.LogoLoaded.OnValueChanged = RefreshLogosLoaded;
            }
        }

        protected override CompanyInput GetAndInitUiItem(TenantIdNameModel item)
        {
            var input = _itemPool.Get().Init(item);
            // Moving each row to the end keeps screen order equal to array order even when pooled
            // rows come back out of order.
            input.transform.SetAsLastSibling();
            return input;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            foreach (var item in LayoutUiItems)
            {
                item.SetTheme(style);
            }
            ComponentStyling.StyleProgressBarSubtile(_tenantsLoadingBar, style);
        }

        private void RefreshLogosLoaded()
        {
            // All is true on an empty sequence, so with zero tenants the list counts as loaded.
            AllLogosLoaded.Value = LayoutUiItems.All(t => t.LogoLoaded);
        }

        private void SetIsLoaded(bool isLoaded)
        {
            // The list and the tenants loading bar are always shown one at a time.
            _layout.gameObject.SetActive(isLoaded);
            _tenantsLoadingBar.gameObject.SetActive(!isLoaded);
        }
    }
}
