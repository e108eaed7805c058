/*
 * Binds ApaModel applications to ApaApplicationPreview rows in a layout that can be rearranged,
 * giving each new row the shared participant and prospect pools. InitBase must run before the base
 * layout calls BaseInitUi, because BaseInitUi forwards the stored pools. InitUi then binds one
 * ApplicationData per row.
 */
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.Theme;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Dorvorio.Pres.MonoBehaviours.UI.Components;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.ApaApplication {
  public class ApaApplicationsLayout : AbstractRearrangableLayout<ApaModel.ApplicationData, ApaApplicationPreview> {
    
    private Pool<ApaParticipantPreview> _participantPool;
    private Pool<ApaProspectPreview> _prospectPool;
    
    public void InitBase(Pool<ApaParticipantPreview> participantPool, Pool<ApaProspectPreview> prospectPool) {
      _participantPool = participantPool;
      _prospectPool = prospectPool;
    }

    protected override ApaApplicationPreview BaseInitUi(ApaApplicationPreview ui) => 
      ui.BaseInit(_participantPool, _prospectPool);
    
    protected override ApaApplicationPreview InitUi(ApaApplicationPreview ui, ApaModel.ApplicationData item) {
      ui.Init(item);
      return ui;
    }

    public void SetTheme(IUiStyle style) {
      // Restyles every row the base layout currently tracks.
      foreach (var item in LayoutUiItems) item.SetTheme(style);
    }
  }
}
