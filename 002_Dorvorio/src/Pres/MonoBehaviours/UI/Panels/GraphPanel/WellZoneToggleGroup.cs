/*
 * Builds one toggle per ToggleGroupData entry under ToggleParent and reports user clicks through
 * OnIndexChanged, passing the entry's index, or -1 after select all or deselect all. Entries that
 * carry a map object reference get a LabeledWellboreToggle with an optional sprite, a no-data
 * marker and a delete button. The delete button removes the toggle and raises
 * OnMapObjectRemovedFromSelection. The _isModifyingTogglesStates flag mutes per-toggle events
 * while bulk changes run. Each toggle's GameObject name holds a content ID or label, so
 * UpdateToggles can switch the same toggles back on after a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
  public class WellZoneToggleGroup : MonoBehaviour
  {
    public GameObject TogglePrefab;
    public Transform ToggleParent;

    public ToggleGroup ToggleGroup;

    public Button DeselectAllButton;
    public Button SelectAllButton;

    public Action<int> OnIndexChanged;
    public Action<IMapObjectIdentifier> OnMapObjectRemovedFromSelection;

    private List<(Toggle toggle, string label)> _toggles = new();

    private List<ToggleGroupData> _toggleGroupData = new();

    private bool _isModifyingTogglesStates = false;

    public void Init(List<ToggleGroupData> toggleGroupData, bool defaultValue = true)
    {
      // The list is copied, so RemoveToggle shrinks this component's own list and not the
      // caller's.
      _toggleGroupData = new List<ToggleGroupData>(toggleGroupData);
      _toggles = new List<(Toggle toggle, string label)>();

      // This only logs the problem; setup still continues.
      if (ToggleGroup == null)
      {
        Debug.LogError("ToggleGroup not assigned to the WellZoneToggleGroup component");
      }

      CreateToggles(defaultValue);

      DeselectAllButton.onClick.AddListener(DeselectAllToggles);
      SelectAllButton.onClick.AddListener(SelectAllToggles);

      SetTheme(ApplicationSettings.Theme.UiStyle);
    }

    private void CreateToggles(bool defaultValue)
    {
      for (var i = 0; i < _toggleGroupData.Count; i++)
      {
        var toggleObject = Instantiate(TogglePrefab, ToggleParent);
        var toggle = toggleObject.GetComponent<Toggle>();
        toggle.isOn = defaultValue;
        // The name starts as the label and is replaced by the content ID when a reference exists,
        // so GetEnabledToggleContentID returns labels for entries that have no reference.
        toggle.name = _toggleGroupData[i].Label;

        if (_toggleGroupData[i].MapObjectReference != null)
        {
          toggle.name = _toggleGroupData[i].MapObjectReference.ContentId.ToString();
        }

        // Add toggle to the list
        _toggles.Add((toggle, _toggleGroupData[i].Label));

        // Set the toggle popup element text
        toggleObject.GetComponentInChildren<TMP_Text>().text = $"{_toggleGroupData[i].Label}";
        if (_toggleGroupData[i].MapObjectReference != null)
        {
          var labeledWellboreToggle = toggle.GetComponent<LabeledWellboreToggle>();
          labeledWellboreToggle.Init(this, _toggleGroupData[i].MapObjectReference.Reference);

          // Set the toggle image only if it is a Well or a Wellbore
          if (_toggleGroupData[i].Sprite != null)
          {
            labeledWellboreToggle.ToggleImage.sprite = _toggleGroupData[i].Sprite;
          }
          
          if (_toggleGroupData[i].DataIsValid == false)
          {
            labeledWellboreToggle.NotValidGameObject.SetActive(true);
            labeledWellboreToggle.NotValidGameObject.RectTr().SetTooltip(TooltipState.PointToRectTransform($"No data found for {_toggleGroupData[i].Label}", labeledWellboreToggle.NotValidGameObject.RectTr(),Alignment.Top));
          }

          // A for-loop variable is shared across iterations, so this copy gives each delete lambda
          // its own index. It stays the position the entry had when the toggle was created.
          var index = i;
          var toggleData = _toggleGroupData[index];
          labeledWellboreToggle.DeleteButton.onClick.AddListener(() =>
          {
            RemoveToggle(toggleObject, toggle, index, toggleData);
          });
        }

        // Add listener to each toggle
        var index1 = i;
        // This clears any listeners the prefab brought, so a value change runs only
        // OnToggleChanged.
        toggle.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.AddListener(isOn =>
        {
          OnToggleChanged(index1, isOn);
        });
      }
    }

    private void OnToggleChanged(int index, bool isOn)
    {
      // Changes made by SelectAllToggles, DeselectAllToggles or UpdateToggles return here, and
      // those methods raise at most one event themselves.
      if (_isModifyingTogglesStates) return;

      OnIndexChanged?.Invoke(index);
    }

    /// <summary>
    /// Returns the labels of checked toggles in creation order, or an empty list before Init or
    /// when nothing is on.
    /// </summary>
    public List<string> GetEnabledToggleLabels()
    {
      var enabledToggles = new List<string>();

      if (_toggles == null)
        return enabledToggles;

      foreach (var toggle in _toggles)
      {
        if (toggle.toggle.isOn)
        {
          enabledToggles.Add(toggle.label);
        }
      }

      return enabledToggles;
    }

    /// <summary>
    /// Returns the GameObject names of checked toggles: content IDs for entries with references,
    /// labels for the rest.
    /// </summary>
    public List<string> GetEnabledToggleContentID()
    {
      var enabledToggles = new List<string>();

      if (_toggles == null)
        return enabledToggles;

      foreach (var toggle in _toggles)
      {
        if (toggle.toggle.isOn)
        {
          enabledToggles.Add(toggle.toggle.name);
        }
      }

      return enabledToggles;
    }

    private void SelectAllToggles()
    {
      _isModifyingTogglesStates = true;

      for (var i = 0; i < _toggles.Count; i++)
      {
        // Setting isOn fires onValueChanged, which the flag mutes, so the whole pass ends in a
        // single -1 event.
        if (_toggles[i].toggle.isOn == false)
        {
          _toggles[i].toggle.isOn = true;
        }
      }

      _isModifyingTogglesStates = false;
      // -1 marks a change to many toggles rather than one index.
      OnIndexChanged?.Invoke(-1);
    }

    private void DeselectAllToggles()
    {
      _isModifyingTogglesStates = true;

      for (var i = 0; i < _toggles.Count; i++)
      {
        _toggles[i].toggle.isOn = false;
      }

      _isModifyingTogglesStates = false;
      OnIndexChanged?.Invoke(-1);
    }

    public void UpdateToggles(List<ToggleGroupData> toggleGroupData, bool defaultValue)
    {
      // The checked names are read before Clear destroys the toggles they come from.
      var enabledToggles = GetEnabledToggleContentID();

      Clear();
      Init(toggleGroupData, defaultValue);

      // Restoring states this way raises no events. It only turns toggles on, so with defaultValue
      // true nothing changes.
      _isModifyingTogglesStates = true;

      // Enable previously enabled toggles
      for (var i = 0; i < _toggles.Count; i++)
      {
        var toggle = _toggles[i];
        // Matching is by name, so a new entry whose content ID or label equals one that was
        // checked comes back on, and equal labels are restored together.
        if (enabledToggles.Contains(toggle.toggle.name))
        {
          toggle.toggle.isOn = true;
        }
      }

      _isModifyingTogglesStates = false;
    }

    private void RemoveToggle(GameObject toggleObject, Toggle toggle, int index, ToggleGroupData toggleGroupData)
    {
      // After the first removal the toggle is no longer in the list, so further clicks on its
      // delete button do nothing.
      if (_toggles.Any(t => t.toggle == toggle))
      {
        // Remove from list and destroy the GameObject
        _toggleGroupData.Remove(toggleGroupData);
        _toggles.RemoveAll(t => t.toggle == toggle);

        Destroy(toggleObject);

        // Listeners get the index first and then the removed entry's reference, which is non-null
        // here because only referenced entries have a delete button.
        OnIndexChanged?.Invoke(index);
        OnMapObjectRemovedFromSelection?.Invoke(toggleGroupData.MapObjectReference);
      }
    }

    /// <summary>
    /// Destroys the toggle objects and empties _toggles but keeps _toggleGroupData. Init replaces
    /// that list on the next build.
    /// </summary>
    public void Clear()
    {
      foreach (var togglePair in _toggles)
      {
        Destroy(togglePair.toggle.gameObject);
      }

      _toggles.Clear();
    }

    public void SetTheme(IUiStyle style)
    {
      foreach (var togglePair in _toggles)
      {
        ComponentStyling.StyleToggle(togglePair.toggle, style);
        ComponentStyling.StyleText(
          togglePair.toggle.GetComponentInChildren<TMP_Text>(), TextType.Regular);

        // This finds every Button under the toggle, including the delete button, and tints an
        // Image under each button's first child with the icon color.
        var additionalButtons = togglePair.toggle.GetComponentsInChildren<Button>();

        if (additionalButtons != null && additionalButtons.Any())
        {
          foreach (var button in additionalButtons)
          {
            button.transform.GetChild(0).GetComponentInChildren<Image>().color = style.IconColor;
          }
        }
      }
      
      
      
      // Theme index 0 styles both bulk buttons as Dark, and any other index styles them as
      // Standard.
      switch (ApplicationSettings.Theme.Index)
      {
        case 0:
          ComponentStyling.StyleButton(DeselectAllButton, style, SelectableStyle.Dark, true);
          ComponentStyling.StyleButton(SelectAllButton, style, SelectableStyle.Dark, true);
          break;
        default:
          ComponentStyling.StyleButton(DeselectAllButton, style, SelectableStyle.Standard, true);
          ComponentStyling.StyleButton(SelectAllButton, style, SelectableStyle.Standard, true);
          break;
      }
    }

    /// <summary>
    /// Values are set once in the constructor. Sprite and MapObjectReference default to null, and a
    /// null reference means a plain toggle with no delete button.
    /// </summary>
    public class ToggleGroupData
    {
      public string Label { get; private set; }
      public bool DataIsValid { get; private set; }

      public Sprite Sprite { get; private set; }

      public IMapObjectIdentifier MapObjectReference { get; private set; }

      public ToggleGroupData(string label, bool dataIsValid, Sprite sprite = null, IMapObjectIdentifier mapObjectReference = null)
      {
        Label = label;
        DataIsValid = dataIsValid;
        Sprite = sprite;
        MapObjectReference = mapObjectReference;
      }
    }
  }
}
