/*
 * Shows a list of LabeledAction rows drawn by TableViewListItem, each a fixed 20 units tall.
 * InitLayout replaces the data, and ClearList replaces it with an empty array.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class SearchResultsLayout
        : AbstractTableViewLayout<LabeledAction, TableViewListItem>
    {
        public const float CellHeight = 20;

        public void InitLayout(LabeledAction[] data) => SetLayout(data);

        public void ClearList() => SetLayout(Array.Empty<LabeledAction>());

        protected override float GetRowHeight(int index) => CellHeight;
    }
}
