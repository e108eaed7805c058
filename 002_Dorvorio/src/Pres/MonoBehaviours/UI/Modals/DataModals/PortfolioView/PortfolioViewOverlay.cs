/*
 * Runs two sub-modals over a portfolio: a form for saving a scenario by name and description, and
 * a searchable, sortable list for loading one. BaseInit must run first, because it wires every
 * listener, builds the preview pool and subscribes to the portfolio manager's create/delete event
 * so the list reloads itself. Saving raises OnSaveScenario, and the public
 * SetSaveScenarioIsLoading locks the form during a save and resets it afterwards. Loading shows
 * the manager's cached scenarios at once, then replaces them with the fetched ones. Sorting,
 * search and theming all work on the same scenario-to-preview dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
	public class PortfolioViewOverlay : MonoBehaviour
	{
		[Header("Save scenario")]

		[SerializeField]
		SubModal _saveScenarioModal;
		[SerializeField]
		LabeledElement _nameInput;
		[SerializeField]
		LabeledElement _descriptionInput;
		[SerializeField]
		UIManagerProgressBarLoop _saveScenarioLoadingBar;
		[SerializeField]
		Button _saveScenarioButton;

		[Header("Load scenario")]

		[SerializeField]
		SubModal _loadScenarioModal;
		[SerializeField]
		UIManagerProgressBarLoop _scenariosLoadingBar;
		[SerializeField]
		TMP_InputField _searchScenariosInput;
		[SerializeField]
		Button _clearSearchScenariosButton;
		[SerializeField]
		LabeledElement _sortScenariosDropdown;
		[SerializeField]
		ScrollRect _scenariosScrollRect;
		[SerializeField]
		TMP_Text _scenariosLoadingMessage;

		[Space]

		[Header("Prefabs")]
		[SerializeField]
		ScenarioPreviewUi _scenarioPreviewPrefab;

		[Header("Stylables")]
		[SerializeField]
		TMP_Text[] _text;

		/// <summary>
		/// Holds one preview per displayed scenario. DisplayScenarios rebuilds it, sorting reorders
		/// its views, search shows or hides them, and SetTheme restyles them.
		/// </summary>
		private readonly Dictionary<Scenario, ScenarioPreviewUi> _activeScenarioPreview = new Dictionary<Scenario, ScenarioPreviewUi>();
		/// <summary>
		/// Creates previews under the scroll content and deactivates them when returned. Its get
		/// action does nothing, so DisplayScenarios activates each view itself.
		/// </summary>
		private Pool<ScenarioPreviewUi> _scenarioPreviewPool;

		/// <summary>
		/// Kept so RefreshScenarioSorting can reapply the chosen order after the list is rebuilt.
		/// </summary>
		ScenarioSortType _scenarioSortType = ScenarioSortType.DateCreated;

		public System.Action<Scenario> OnLoadScenario;
		public System.Action<string, string> OnSaveScenario;

		bool _saveScenarioIsLoading;
		public void BaseInit()
		{
			// The new text is ignored because validation reads both fields directly.
			_nameInput.InputFieldTmp.onValueChanged.AddListener(_ => ValidateCanSaveScenario());
			_descriptionInput.InputFieldTmp.onValueChanged.AddListener(_ => ValidateCanSaveScenario());
			_saveScenarioButton.onClick.AddListener(SaveScenarioClicked);
			
			ClearSaveScenarioInput();
			SetSaveScenarioIsLoading(false);

			_searchScenariosInput.onValueChanged.AddListener(SearchScenarios);
			_clearSearchScenariosButton.onClick.AddListener(ClearScenariosSearch);

			_sortScenariosDropdown.DropdownTmp.SetOptions(new[] { "Name", "Time created", "Created by" });
			// The option index is cast straight to ScenarioSortType, so the option order must
			// match the enum's integer values.
			_sortScenariosDropdown.DropdownTmp.onValueChanged.AddListener(index => SetScenarioSorting((ScenarioSortType)index));
			// At this point no previews exist yet, so this only sets the field and the dropdown's
			// selection.
			SetScenarioSorting(ScenarioSortType.DateCreated);
			
			(DataManagerFactory.GetPortfolioManager() as PortfolioManager).OnScenariosDeletedOrCreated += LoadScenarios;

			_scenarioPreviewPool = new Pool<ScenarioPreviewUi>(
				() => Instantiate(_scenarioPreviewPrefab, _scenariosScrollRect.content).BaseInit(),
				i => { },
				i => i.gameObject.SetActive(false));

		}
		public void SetTheme(IUiStyle style)
		{
			_saveScenarioModal.SetTheme(style);
			_loadScenarioModal.SetTheme(style);
			
			_text.StyleText(TextType.Regular);
			_saveScenarioButton.StyleButton(style, SelectableStyle.Standard, true);
			foreach (var ipt in new[] {_nameInput, _descriptionInput})
			{
				ipt.SetTheme(style);
			}

			_searchScenariosInput.StyleInputField(style, false);
			_clearSearchScenariosButton.StyleButton(style, SelectableStyle.Icon, true);
			
			_sortScenariosDropdown.SetTheme(style);
			_scenariosScrollRect.StyleScrollRect(style, false);

			foreach (var pd in _activeScenarioPreview.Values)
			{
				pd.SetTheme(style);
			}
		}

		void ClearSaveScenarioInput()
		{
			_nameInput.InputFieldTmp.text = string.Empty;
			_descriptionInput.InputFieldTmp.text = string.Empty;
			ValidateCanSaveScenario();
		}

		void ValidateCanSaveScenario()
		{
			// Only the name is required. The description may be empty, and the button stays
			// disabled while a save is running.
			bool IsValid() => !_saveScenarioIsLoading && !_nameInput.InputFieldTmp.text.IsNullOrEmpty();
			
			_saveScenarioButton.interactable = IsValid();
		}

		void SaveScenarioClicked()
		{
			OnSaveScenario?.Invoke(_nameInput.InputFieldTmp.text, _descriptionInput.InputFieldTmp.text);
		}

		public void SetSaveScenarioIsLoading(bool isLoading)
		{
			_saveScenarioIsLoading = isLoading;
			
			_saveScenarioLoadingBar.gameObject.SetActive(isLoading);
			_nameInput.InputFieldTmp.interactable = !isLoading;
			_descriptionInput.InputFieldTmp.interactable = !isLoading;
			ValidateCanSaveScenario();

			// Once a save finishes, the form is emptied. This also disables the button again,
			// because the name is now empty.
			if (!isLoading)
			{
				ClearSaveScenarioInput();
			}
		}
		
		void LoadScenarios()
		{
			SetIsLoadingScenarios(true);

			var manager = DataManagerFactory.GetPortfolioManager() as PortfolioManager;
			// Shows the cached list straight away so the modal isn't blank while the fetch runs.
			DisplayScenarios(manager.LoadedScenarios);
			
			manager.GetScenarios((scenarios, success) =>
			{
				var foundResults = scenarios.HasContent();
				_scenariosLoadingMessage.gameObject.SetActive(!foundResults);
				if (!foundResults)
				{
					_scenariosLoadingMessage.text = "No scenarios found";
				}

				// This doesn't hide the message just set, because SetIsLoadingScenarios only hides
				// it when loading starts.
				SetIsLoadingScenarios(false);
				if (!success)
				{
					// On failure this overwrites "No scenarios found", and the cached list shown
					// earlier stays on screen.
					_scenariosLoadingMessage.text = "Failed loading scenarios";
					_scenariosLoadingMessage.gameObject.SetActive(true);
					Debug.LogError("Loading scenarios failed");
					return;
				}
				
				DisplayScenarios(scenarios);
			});
		}
		
		public void ShowAndLoadScenarios()
		{
			_loadScenarioModal.Open();
			_saveScenarioModal.Close();
			LoadScenarios();
		}

		void RefreshScenarioSorting() => SetScenarioSorting(_scenarioSortType);
		void SetScenarioSorting(ScenarioSortType type)
		{
			// Any value outside the three cases, such as an out-of-range dropdown index, throws.
			IEnumerable<KeyValuePair<Scenario, ScenarioPreviewUi>> GetSorted()
			{
				switch (type)
				{
					case ScenarioSortType.Name:
						return _activeScenarioPreview.OrderBy(p => p.Key.Name);
					case ScenarioSortType.DateCreated:
						// Newest scenarios come first.
						return _activeScenarioPreview.OrderByDescending(p => p.Key.AuditInfo.DateCreated);
					case ScenarioSortType.Author:
						return _activeScenarioPreview.OrderBy(p => p.Key.AuditInfo.CreatedBy);
					default:
						throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
				}
			}

			_scenarioSortType = type;
			// Setting the value without notifying avoids re-entering this method through the
			// dropdown listener.
			_sortScenariosDropdown.DropdownTmp.SetValueWithoutNotify((int)type);
			// Moving each view to the end in sorted order leaves the children sorted. For example,
			// A, C, B sorted by name moves A, then B, then C, giving A, B, C. Views hidden by
			// search are moved too.
			foreach (var view in GetSorted())
			{
				view.Value.transform.SetAsLastSibling();
			}
		}

		void SetIsLoadingScenarios(bool isLoading)
		{
			_scenariosLoadingBar.gameObject.SetActive(isLoading);
			_searchScenariosInput.interactable = !isLoading;
			_sortScenariosDropdown.DropdownTmp.interactable = !isLoading;
			// The scroll rect's top offset is -44 while loading and -34 otherwise.
			_scenariosScrollRect.RectTr().SetOffsetMaxY(isLoading ? -44 : -34);
			if (isLoading)
			{
				_scenariosLoadingMessage.gameObject.SetActive(false);
			}
		}

		void ClearScenariosSearch() => SearchScenarios(string.Empty);
		void SearchScenarios(string text)
		{
			var empty = text.IsNullOrEmpty();
			_clearSearchScenariosButton.gameObject.SetActive(!empty);
			if (empty)
			{
				// When the clear button calls this, the field is reset without notifying, so the
				// listener does not run this method a second time.
				_searchScenariosInput.SetTextWithoutNotify(string.Empty);
			}

			// Both sides are lowercased, so matching ignores case. For example, "ab" matches a
			// scenario named "Lab Plan" or a creator containing "ab".
			text = text.ToLower();
			foreach (var preview in _activeScenarioPreview)
			{
				var scenario = preview.Key;
				var show =  empty || 
				            scenario.Name.ToLower().Contains(text) || 
				            scenario.AuditInfo.CreatedBy.ToLower().Contains(text);
				preview.Value.gameObject.SetActive(show);
			}
		}
		
		
		public void ShowSaveScenario()
		{
			_loadScenarioModal.Close();
			_saveScenarioModal.Open();
			ClearSaveScenarioInput();
		}


		public void Hide()
		{
			_loadScenarioModal.Close();
			_saveScenarioModal.Close();
		}

		private void DisplayScenarios(Scenario[] scenarios)
		{
			// Every previous view is returned to the pool, which deactivates it, before the
			// dictionary is emptied.
			_activeScenarioPreview.Values.ReturnToPool(_scenarioPreviewPool);
			_activeScenarioPreview.Clear();

			// A null or empty array leaves the list empty.
			if (!scenarios.HasContent())
			{
				return;
			}
			
			// Scenarios flagged as being deleted are skipped.
			foreach (var scenario in scenarios.Where(s => !s.IsDeleting))
			{
				var view = _scenarioPreviewPool.Get();
				view.Init(scenario);
				// Each handler captures its own scenario, because the foreach variable is fresh on
				// every iteration.
				view.OnClick = () => OnLoadScenario(scenario);
				view.RectTr.SetAsLastSibling();
				view.gameObject.SetActive(true);
				_activeScenarioPreview.Add(scenario, view);
			}
			
			// New views are appended in arrival order, so the saved sort is reapplied and the
			// layout is rebuilt immediately to place them.
			RefreshScenarioSorting();
			LayoutRebuilder.ForceRebuildLayoutImmediate(_scenariosScrollRect.content);
		}
	}
}
