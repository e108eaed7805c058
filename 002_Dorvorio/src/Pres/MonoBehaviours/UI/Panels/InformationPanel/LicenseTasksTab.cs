/*
 * Builds the license tasks tab. Init either shows a no-data message or instantiates one
 * LicenseTaskRow per task under the scroll content, then applies the current theme and follows
 * later theme changes until destroyed. SetTheme rebuilds the status-to-colour map from the style
 * and colours the legend icons, header borders and rows from it. Rows read that map through a
 * callback rather than holding a colour, so every restyle reaches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel
{
	public class LicenseTasksTab : MonoBehaviour
	{
		[SerializeField] private LicenseTaskRow _taskRowPrefab;
		[Header("Legend")]
		[SerializeField] private LegendItem _approvedLegend;
		[SerializeField] private LegendItem _inProcessLegend;
		[SerializeField] private LegendItem _droppedLegend;
		[SerializeField] private LegendItem _noDrillLegend;
		[SerializeField] private LegendItem _willDrillLegend;
		[Header("Header row")]
		[SerializeField] private TMP_Text[] _headers;
		[SerializeField] private Image[] _borders;
		[Header("Content")]
		[SerializeField] private RectTransform _mainContent;
		[SerializeField] private ScrollRect _scrollRect;
		[SerializeField] private TMP_Text _noDataText;

		private LicenseTaskRow[] _taskRows;
		
		private Dictionary<TaskStatus, LegendItem> _statusLegend;
		private Dictionary<TaskStatus, Color> _statusColors;
		
		private bool _hasData;

		private Action _onDestroying;
		
		public LicenseTasksTab Init(TaskModel[] tasks)
		{
			// Null and empty arrays both count as no data; then no rows or legend map are created,
			// and SetTheme stops after styling the no-data text.
			_hasData = tasks != null && tasks.Any();
			_mainContent.gameObject.SetActive(_hasData);
			_noDataText.gameObject.SetActive(!_hasData);
			
			if (_hasData)
			{
				_statusLegend = new Dictionary<TaskStatus, LegendItem>
				{
					{ TaskStatus.Approved, _approvedLegend },
					{ TaskStatus.InProcess, _inProcessLegend },
					{ TaskStatus.Dropped, _droppedLegend },
					{ TaskStatus.NoDrill, _noDrillLegend },
					{ TaskStatus.WillDrill, _willDrillLegend },
				};
				
				_taskRows = new LicenseTaskRow[tasks.Length];
				for (var i = 0; i < tasks.Length; i++)
				{
					var task = tasks[i];
					
					// task is declared inside the loop, so each row's closure captures its own
					// task. The colour is looked up only when the row is themed, and a status
					// missing from _statusColors would make that lookup throw.
					var row = Instantiate(_taskRowPrefab, _scrollRect.content)
						.Init(task, () => _statusColors[task.Status]);
					
					_taskRows[i] = row;
				}
			}
			
			Action<ITheme> setThemeAction = theme => SetTheme(theme.UiStyle);
			ApplicationSettings.OnSetTheme += setThemeAction;
			// The unsubscribe removes the same delegate instance that was added here; OnDestroy
			// runs it.
			_onDestroying += () => ApplicationSettings.OnSetTheme -= setThemeAction;
			
			SetTheme(ApplicationSettings.Theme.UiStyle);
			
			return this;
		}
		
		private void SetTheme(IUiStyle style)
		{
			_noDataText.StyleTextKeepSize();
			
			if (!_hasData)
				return;
			
			_scrollRect.StyleScrollRect(style);
			
			// This map is rebuilt before the legend and rows are themed, because both read it.
			// Unknown has a colour but no legend item.
			_statusColors = new Dictionary<TaskStatus, Color>
			{
				{ TaskStatus.Approved, style.UiGreen },
				{ TaskStatus.InProcess, style.UiOrange },
				{ TaskStatus.Dropped, style.Button },
				{ TaskStatus.NoDrill, style.UiRed },
				{ TaskStatus.WillDrill, style.UiBlue },
				{ TaskStatus.Unknown, style.IconColor },
			};
			
			foreach (var legendItem in _statusLegend)
			{
				legendItem.Value.Label.StyleText();
				legendItem.Value.Icon.color = _statusColors[legendItem.Key];
			}
			
			foreach (var header in _headers)
				header.StyleText();
			
			foreach (var border in _borders)
				border.color = style.IconColor.Alpha(.5f);
			
			foreach (var row in _taskRows)
				row.SetTheme(style);
		}
		
		[UsedImplicitly] private void OnDestroy()
		{
			_onDestroying?.Invoke();
		}

		[Serializable]
		public struct LegendItem
		{
			public Image Icon;
			public TMP_Text Label;
		}
	}
}
