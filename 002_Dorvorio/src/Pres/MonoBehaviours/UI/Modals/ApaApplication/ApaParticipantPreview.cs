/*
 * Fills one participant row: a company label coloured by company, the role, the responsibilities
 * and the three share percentages. SetTheme restyles the texts and then dims the role and
 * responsibility.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.NOD.Applications;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ApplicationAreas;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication {
  public class ApaParticipantPreview : MonoBehaviour {
    #region PROPERTIES  ==============================
    private RectTransform _rectTr;
    public RectTransform RectTr => 
      _rectTr ?? (_rectTr = GetComponent<RectTransform>());
    
    [SerializeField] private LabeledSymbol _companyLabel;
    [SerializeField] private TMP_Text _roleText;
    [SerializeField] private TMP_Text _responsibilityText;

    [Space] 
    [SerializeField] private TMP_Text _preferredShareText;
    [SerializeField] private TMP_Text _lowerShareText;
    [SerializeField] private TMP_Text _upperShareText;
    #endregion  -------------------------------------
    
    
    
    #region INIT  ====================================
    public void Init(ApplicationParticipantInfoDto data) {
      // The label colour is looked up from ColorManager by the company name.
      _companyLabel.Init(new ColorLabelPair(data.CompanyName, Singleton<ColorManager>.Instance.GetCompanyColor(data.CompanyName)));
      
      _roleText.text = ParticipantLinePrefab.GetDataToPrettyRole(data.OperatorPartner);
      // Builds the responsibility text. Both flags give "Pays fee, delivers application", delivery
      // alone gives "Delivers application", and neither leaves it empty.
      var resp = "";
      if (data.FeePaidBy) resp = "Pays fee";
      if (data.ApplicationDeliveredBy) resp += (data.FeePaidBy ? ", d" : "D") + "elivers application";
      _responsibilityText.text = resp;
      
      // Each share is formatted by FormatComma with 6 as its argument, then given a percent sign.
      _preferredShareText.text = "Preferred: " + data.SharePreferred.FormatComma(6) + "%";
      _lowerShareText.text = "Lower: " + data.ShareLower.FormatComma(6) + "%";
      _upperShareText.text = "Upper: " + data.ShareUpper.FormatComma(6) + "%";
    }

    public void SetTheme(IUiStyle style) {
      _roleText.StyleText();
      _responsibilityText.StyleText();
      
      _preferredShareText.StyleText();
      _lowerShareText.StyleText();
      _upperShareText.StyleText();
      
      _companyLabel.SetTheme(style);

      // Alpha is set after StyleText so the styling cannot override the dimmed 0.8.
      _roleText.SetAlpha(.8f);
      _responsibilityText.SetAlpha(.8f);
    }
    #endregion  -------------------------------------
  }
}
