using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts.GridTableView
{
    /// <summary>A grid table view cell showing one label pair with a LabeledSymbol.</summary>
    public class LabeledSymbol_GridTableView : TableViewRow<ILabelPair>
    {
        [SerializeField] private LabeledSymbol _labeledSymbol;

        public LabeledSymbol LabeledSymbol => _labeledSymbol;

        public override void Init(ILabelPair data)
        {
            _labeledSymbol.Init(data);
        }

        public override void SetTheme(IUiStyle style)
        {
            _labeledSymbol.SetTheme(style);
        }

        /// <summary>A pooled cell drops its click handler and selection look.</summary>
        public override void OnPooled()
        {
            _labeledSymbol.OnClicked = null;
            _labeledSymbol.SetSelectedVisuals(false);
        }
    }
}
