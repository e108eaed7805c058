using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication {
  /// <summary>
  /// One prospect row. Only the theme is applied here, and nothing in this file sets the prospect
  /// data.
  /// </summary>
  public class ApaProspectPreview : MonoBehaviour {
    #region PROPERTIES
    private RectTransform _rectTr;
    public RectTransform RectTr => 
      _rectTr ?? (_rectTr = GetComponent<RectTransform>());
    
    [SerializeField] private MapObjectIdentifierButton _mapObjectRefUi;
    [SerializeField] private LabeledSymbol _prospectTypeLabel;
    #endregion  ------------------------------------
    
    
    #region INIT
     public ApaProspectPreview BaseInit() {
      SetTheme(ApplicationSettings.Theme.UiStyle);
      return this;
    }
    
    public void SetTheme(IUiStyle style) {
      _mapObjectRefUi.SetTheme(style);
      _prospectTypeLabel.SetTheme(style);
    }
    #endregion  ------------------------------------
  }
}
