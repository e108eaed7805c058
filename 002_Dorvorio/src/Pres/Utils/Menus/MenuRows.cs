using System;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// The kinds of row a context menu shows.
    /// </summary>
    public enum MenuRowType
    {
        Action,
        ToggleAction,
        OpenUrlAction,
        SubMenu,
        Text,
        Spacing
    }

    /// <summary>
    /// How a text row is shown: a header (accent colour) or a note (italic, dimmed).
    /// </summary>
    public enum MenuRowTextType
    {
        Header,
        Note
    }

    /// <summary>
    /// What a spacing row shows: empty space or a separator line.
    /// </summary>
    public enum SpacingType
    {
        Space,
        SeparatorLine
    }

    /// <summary>
    /// One row of a context menu (OptionsPopup, OptionsLayout, side menus).
    /// </summary>
    public interface IMenuRow
    {
        /// <summary>Text of the row.</summary>
        string Label { get; }

        /// <summary>Icon of the row; null for none.</summary>
        Sprite Icon { get; }

        /// <summary>The kind of row, telling the menu how to draw it.</summary>
        MenuRowType RowType { get; }

        /// <summary>False shows the row disabled.</summary>
        bool IsInteractable { get; }
    }

    /// <summary>
    /// Base of the menu rows: label, icon, interactable.
    /// </summary>
    public abstract class MenuRowBase : IMenuRow
    {
        /// <inheritdoc />
        public string Label { get; protected set; }

        /// <inheritdoc />
        public Sprite Icon { get; protected set; }

        /// <inheritdoc />
        public abstract MenuRowType RowType { get; }

        /// <inheritdoc />
        public bool IsInteractable { get; set; } = true;

        /// <summary>
        /// A row with the given label and icon.
        /// </summary>
        protected MenuRowBase(string label, Sprite icon)
        {
            Label = label ?? string.Empty;
            Icon = icon;
        }

        /// <inheritdoc />
        public override string ToString() => $"{RowType}: {Label}";
    }

    /// <summary>
    /// A menu row that runs an action when clicked.
    /// </summary>
    public class LabeledAction : MenuRowBase
    {
        private readonly Action _action;

        /// <inheritdoc />
        public override MenuRowType RowType => MenuRowType.Action;

        /// <summary>Colour of the icon instead of the theme's icon colour; null for the theme's.</summary>
        public Color? OverrideIconColor { get; set; }

        /// <summary>A row without icon.</summary>
        public LabeledAction(string label, Action action) : this(label, null, action)
        {
        }

        /// <summary>A row with icon.</summary>
        public LabeledAction(string label, Sprite icon, Action action) : base(label, icon)
        {
            _action = action;
        }

        /// <summary>Runs the row's action.</summary>
        public void CallAction() => _action?.Invoke();

        /// <summary>Changes the row's label.</summary>
        public void SetLabel(string label) => Label = label ?? string.Empty;
    }

    /// <summary>
    /// A menu row with a toggle: reads its value from a getter, writes it through a setter.
    /// </summary>
    public class LabeledToggleAction : MenuRowBase
    {
        private readonly Action<bool> _setValue;
        private readonly Func<bool> _getValue;

        /// <inheritdoc />
        public override MenuRowType RowType => MenuRowType.ToggleAction;

        /// <summary>A toggle row with a text label.</summary>
        public LabeledToggleAction(string label, Action<bool> setValue, Func<bool> getValue) : base(label, null)
        {
            _setValue = setValue;
            _getValue = getValue;
        }

        /// <summary>A toggle row labelled (text and icon) by a label pair.</summary>
        public LabeledToggleAction(ILabelPair label, Action<bool> setValue, Func<bool> getValue)
            : this(label?.Label, setValue, getValue)
        {
            Icon = (label as IconLabelPair)?.Icon;
        }

        /// <summary>The current value, read from the getter.</summary>
        public bool GetCurrentValue() => _getValue != null && _getValue();

        /// <summary>Writes a new value through the setter.</summary>
        public void SetValue(bool value) => _setValue?.Invoke(value);
    }

    /// <summary>
    /// A menu row that opens a web page.
    /// </summary>
    public class UrlAction : MenuRowBase
    {
        /// <inheritdoc />
        public override MenuRowType RowType => MenuRowType.OpenUrlAction;

        /// <summary>The address opened.</summary>
        public string Url { get; }

        /// <summary>A row opening the given address.</summary>
        public UrlAction(string label, string url) : base(label, null)
        {
            Url = url;
        }
    }

    /// <summary>
    /// A menu row that opens another popup beside the menu when hovered.
    /// </summary>
    public class SubMenu : MenuRowBase
    {
        private readonly Func<PopupPanel> _getPopup;

        /// <inheritdoc />
        public override MenuRowType RowType => MenuRowType.SubMenu;

        /// <summary>Called with the popup each time the submenu is shown, to fill it.</summary>
        public Action<PopupPanel> OnShowSubMenu { get; }

        /// <summary>
        /// A submenu showing the popup the getter returns, set up by <paramref name="onShowSubMenu"/>.
        /// </summary>
        public SubMenu(string label, Sprite icon, Func<PopupPanel> getPopup, Action<PopupPanel> onShowSubMenu)
            : base(label, icon)
        {
            _getPopup = getPopup;
            OnShowSubMenu = onShowSubMenu ?? (_ => { });
        }

        /// <summary>The popup the submenu shows.</summary>
        public PopupPanel GetSubMenuPopupPanel() => _getPopup();

        /// <summary>
        /// A submenu that shows the given rows in an options popup of its own (a copy of the
        /// container's options popup, made when first shown).
        /// </summary>
        public static SubMenu OptionsPopup(string label, params IMenuRow[] rows)
        {
            OptionsPopup popup = null;
            return new SubMenu(label, null, GetPopup, p => ((OptionsPopup)p).Init(rows, Alignment.Right, MonoBehaviours.UI.Popups.OptionsPopup.DefaultWidth));

            PopupPanel GetPopup()
            {
                if (popup == null)
                {
                    var container = UiManager.Instance.Canvases.MainCanvas.PopupsContainer;
                    var template = container.GetPopup<OptionsPopup>();
                    popup = Object.Instantiate(template, template.transform.parent);
                    popup.name = $"{label} options";
                }
                return popup;
            }
        }
    }

    /// <summary>
    /// A text row: a header or a note, with an optional icon.
    /// </summary>
    public class MenuRowText : MenuRowBase
    {
        /// <inheritdoc />
        public override MenuRowType RowType => MenuRowType.Text;

        /// <summary>Header or note.</summary>
        public MenuRowTextType TextType { get; }

        /// <summary>A text row without icon.</summary>
        public MenuRowText(string label, MenuRowTextType textType) : this(null, label, textType)
        {
        }

        /// <summary>A text row with icon.</summary>
        public MenuRowText(Sprite icon, string label, MenuRowTextType textType) : base(label, icon)
        {
            TextType = textType;
        }
    }

    /// <summary>
    /// A spacing row between groups of rows, optionally with a separator line.
    /// </summary>
    public class MenuRowSpacing : MenuRowBase
    {
        /// <summary>A separator line row.</summary>
        public static MenuRowSpacing SeparatorLine => new MenuRowSpacing(SpacingType.SeparatorLine);

        /// <inheritdoc />
        public override MenuRowType RowType => MenuRowType.Spacing;

        /// <summary>Space or line.</summary>
        public SpacingType SpacingType { get; }

        /// <summary>A spacing row of the given type.</summary>
        public MenuRowSpacing(SpacingType spacingType) : base(string.Empty, null)
        {
            SpacingType = spacingType;
        }
    }
}
