/*
 * Holds a vertical list of project entries built from a prefab and restyles it with the theme.
 * LoadProjects only creates the empty tracking list. FillProjectsList clears the layout's children
 * and adds one ProjectListItem per project, so LoadProjects must run before FillProjectsList.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.Projects;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class LoadProjectsComponent: MonoBehaviour
    {
        // External references
        [UsedImplicitly]
        [SerializeField] private VerticalLayoutGroup _projectListLayout;
        [UsedImplicitly]
        [SerializeField] private ProjectListItem _projectListItemPrefab;
        private List<ProjectListItem> _projectListItems;
        
        [Header("Stylables")] 
        [SerializeField] private ScrollRect _projectScrollRect;

        public void LoadProjects()
        {
            _projectListItems = new List<ProjectListItem>();
        }

        private void FillProjectsList(List<Project> projects)
        {
            ClearList();
            foreach (var project in projects)
            {
                var projListItem = Instantiate(_projectListItemPrefab, _projectListLayout.transform);
                // Each entry gets the current time, formatted in the invariant culture, as its
                // date text, and empty strings for the last two values.
                projListItem.Init(project.Name, DateTime.Now.ToString(CultureInfo.InvariantCulture), project.Description, "", "");
                _projectListItems.Add(projListItem);
            }
        }

        private void ClearList()
        {
            foreach (Transform child in _projectListLayout.transform)
            {
                // Destroy takes effect at the end of the frame, so the old children still exist
                // while new ones are added in the same call.
                Destroy(child.gameObject);
            }
        }

        public void SetTheme(IUiStyle style)
        {
            _projectScrollRect.StyleScrollRect(style, false);

            // The list is null until LoadProjects has run.
            if (_projectListItems != null)
            {
                foreach (var projItem in _projectListItems)
                {
                    projItem.SetTheme(style);
                }
            }

            var texts = transform.GetChild(0).GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var text in texts)
            {
                // Reapplies text styling at each text's current size truncated to an int, so a
                // size of 14.5 becomes 14.
                text.StyleTextCustomSize((int)text.fontSize);
            }
        }
    }
}
