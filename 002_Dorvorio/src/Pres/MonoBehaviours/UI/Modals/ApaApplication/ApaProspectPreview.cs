/*
 * Shows one pooled prospect row from ApaModel.ProspectData. BaseInit styles it once with the
 * current theme, Init binds the data, and SetTheme passes the style to both child widgets.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication {
  /// <summary>
  /// One prospect row: the prospect's map object and type.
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
     /// <summary>
     /// Returns this so it can be chained right after creation.
     /// </summary>
     public ApaProspectPreview BaseInit() {
      SetTheme(ApplicationSettings.Theme.UiStyle);
      return this;
    }
    
    /// <summary>
    /// Shows the prospect: its map object button and its type (Discovery, Prospect, Lead, ...).
    /// </summary>
    public void Init(ApaModel.ProspectData data) {
      _mapObjectRefUi.Init(data.MapObjectId);
      // The type label shows the enum member's name as text.
      _prospectTypeLabel.Init(new IconLabelPair(data.Type.ToString()));
    }
    
    public void SetTheme(IUiStyle style) {
      _mapObjectRefUi.SetTheme(style);
      _prospectTypeLabel.SetTheme(style);
    }
    #endregion  ------------------------------------
  }
}
