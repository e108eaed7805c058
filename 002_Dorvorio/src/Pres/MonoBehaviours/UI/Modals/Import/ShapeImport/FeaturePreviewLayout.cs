/*
 * Shows feature import models as a table of fixed 42-unit rows and hands back the models it was
 * given; InitLayout stores a list copy of the data and passes the same sequence to the base
 * layout, and SetTheme forwards the style to the base styling.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Import;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.ShapeImport
{
    public class FeaturePreviewLayout : AbstractTableViewLayout<FeatureImportModel, FeaturePreviewUi>
    {
        private List<FeatureImportModel> _currentFeatureImportModel;
        public void InitLayout(IEnumerable<FeatureImportModel> data)
        {
            // ToList makes a new list, so later changes to the caller's collection are not seen
            // here, while GetFeatureImportModels returns this same list instance to every caller.
            _currentFeatureImportModel = data.ToList();
            SetLayout(data);
        }
        
        public void SetTheme(IUiStyle style)
        {
            StyleTableView(style);
        }

        public List<FeatureImportModel> GetFeatureImportModels()
        {
            return _currentFeatureImportModel;
        }

        protected override float GetRowHeight(int index)
        {
            return 42;
        }
    }
}
