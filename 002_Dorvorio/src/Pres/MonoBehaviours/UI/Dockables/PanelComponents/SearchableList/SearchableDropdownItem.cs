/*
 * Row of a searchable dropdown table: it shows an option through _ui, reports its index via
 * OnClicked when pressed, and follows theme changes until destroyed.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables.PanelComponents.SearchableList
{
  using System;
  using Core.Utils;
  using JetBrains.Annotations;
  using Pres.Utils;
  using Startup;
  using Theme;
  using UI.Components;
  using UI.Utility;
  using UnityEngine;
  using UnityEngine.UI;

  public class SearchableDropdownItem : TableViewRow<IndexItem>
  {
    [SerializeField]
    private LabeledSymbol _ui;

    public Action<int> OnClicked;

    private Button Button => GetComponent<Button>();
    public int Index { get; private set; }
    private Action _onDestroying;

    public override void Init(IndexItem item)
    {
      Init(item.Option, item.Index);
    }

    public void Init(ILabelPair option, int index)
    {
      _ui.Init(option);
      Index = index;

      // Old listeners are removed because Init can run again on the same row; the lambda reads
      // Index at click time, so it reports the latest index.
      Button.onClick.RemoveAllListeners();
      Button.onClick.AddListener(() => OnClicked?.Invoke(Index));

      // Each Init call adds another theme subscription, and OnDestroy removes all of them together
      // through _onDestroying.
      Action<ITheme> setThemeAction = theme => SetTheme(theme.UiStyle);

      ApplicationSettings.OnSetTheme += setThemeAction;
      _onDestroying += () => ApplicationSettings.OnSetTheme -= setThemeAction;
      SetTheme(ApplicationSettings.Theme.UiStyle);
    }

    public override void SetTheme(IUiStyle style)
    {
      _ui.SetTheme(style);
      Button.SetSelectableColorsCustom(
        style.UiDark,
        style.UiLight,
        style.UiMedium
      );
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
      _onDestroying?.Invoke();
    }
  }
}
