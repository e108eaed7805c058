/*
 * Defines a small private class, nested in the portfolio view modal, that bundles a tab and a
 * selection type with a sequence of color and label pairs.
 */
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.ProductionProfiles;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public partial class PortfolioViewModal : ModalBase
    {
        /// <summary>
        /// All fields are public and writable, so code inside the modal can change any part of an
        /// instance after creating it.
        /// </summary>
        private class PlotSelection
        {
            public TabType Tab;
            public SelectionType SelectionType;
            /// <summary>
            /// The constructor never assigns this, so it stays null until code sets it after
            /// construction.
            /// </summary>
            public IEnumerable<ColorLabelPair> Selection;

            public PlotSelection(TabType tab, SelectionType selectionType)
            {
                Tab = tab;
                SelectionType = selectionType;
            }
        }
    }
}
