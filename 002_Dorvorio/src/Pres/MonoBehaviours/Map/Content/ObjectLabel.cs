/*
 * A world-space TextMeshPro label for a map object that shows or hides itself by moving its whole
 * object tree between render layers 17 and 16. InitLabel subscribes to theme changes and, when
 * AutoHandleUpdates is true, to camera and hover changes, then resets the visibility predicate.
 * SetLabel supplies the text, position, predicate and label settings, then applies pivot and font
 * size. RefreshVisibility combines the predicate, the settings' enabled flag and zoom range, and
 * either tile-grid visibility or hover. OnDestroy undoes the subscriptions.
 */
using System;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.Content.WellboreBar;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
  public class ObjectLabel : NonUiElement
  {
    [HideInInspector] public BoolWatchable IsMapObjectHovered = new BoolWatchable(false);

    [HideInInspector] public BoolWatchable IsMapObjectActiveByFilter = new BoolWatchable(true);

    public Vector3 WorldPosition;
    /// <summary>
    /// Is null until InitLabel or SetLabel assigns it, and RefreshVisibility calls it directly, so
    /// one of those must run first.
    /// </summary>
    public Func<bool> IsVisible;
    private RectTransform _rectTr;
    private static CameraManager _camMgr;

    [SerializeField] private TextMeshPro _text;
    [SerializeField] private Image _highlightBackground;
    public BarVisualizer _barVisualizer;
    /// <summary>
    /// Static, so every label shares one copy of the first label's font.
    /// </summary>
    private static TMP_FontAsset _font;

    private bool _isHighlighted;
    [HideInInspector] protected Color isHighlightedColor;
    [HideInInspector] protected Color isFadedColor;
    [HideInInspector] protected Color isDefaultColor;
    private ILabelSettings _settings;
    protected virtual bool AutoHandleUpdates => true;
    protected Action OnDestroying;
    public bool IsVisibleByTileGrid = false;
    [HideInInspector] public Guid MapObjectID;
    /// <summary>
    /// Records whether RefreshPosition is attached to the static camera-changed event, which
    /// prevents attaching it twice.
    /// </summary>
    private bool _positionSubscribed;

    public string Text
    {
      get => _text.text;
      set
      {
        _text.text = value;
        // The GameObject name follows the text, so Clear also clears the name.
        name = value;
      }
    }

    public void SetText(string text)
    {
      Text = text;
    }


    private bool _isActive => gameObject?.activeInHierarchy ?? false;

    public RectTransform RectTr
    {
      get
      {
        if (!_rectTr)
          _rectTr = GetComponent<RectTransform>();
        return _rectTr;
      }
    }

    private static CameraManager CamMgr => _camMgr ??= CameraManager.Instance;
    protected bool IsHighlighted
    {
      get => _isHighlighted;
      set
      {
        _isHighlighted = value;
        // Re-applies font and background right away using the current theme.
        UpdateHighlight(ApplicationSettings.Theme.UiStyle);
      }
    }

    public ObjectLabel InitLabel()
    {
      void SetThemeAction(ITheme theme)
      {
        SetTheme(theme);
      }
      ApplicationSettings.OnSetTheme += SetThemeAction;
      // A named local function keeps the same delegate instance, so this exact handler can be
      // removed on destroy.
      OnDestroying += () => ApplicationSettings.OnSetTheme -= SetThemeAction;
      SetTheme(ApplicationSettings.Theme);

      if (AutoHandleUpdates)
      {
        // Removing before adding keeps repeated InitLabel calls from attaching the handler twice.
        CamMgr.OnCameraChangedLight -= RefreshVisibility;
        CamMgr.OnCameraChangedLight += RefreshVisibility;
        IsMapObjectHovered.OnValueChanged -= RefreshVisibility;
        IsMapObjectHovered.OnValueChanged += RefreshVisibility;
      }

      IsVisible = () => true; // set instead from LabelManager or classes like ParameterTrends
      IsVisibleByTileGrid = false;

      return this;
    }

    protected virtual void SetTheme(ITheme style)
    {
      if (_highlightBackground)
        _highlightBackground.color = style.UiStyle.UiActivePrimary.Alpha(0.5f);


      if (!_font)
        _font = Instantiate(_text.font);

      _text.font = _font;
      UpdateHighlight(style.UiStyle);
      isDefaultColor = style.MapStyle.LabelColor;
      isHighlightedColor = style.UiStyle.UiOrange;
      isFadedColor = style.MapStyle.ThemeMapSetup.MapBackgroundColor;
    }

    public void SetLabel(string text, Vector3 position, Func<bool> isVisible = null,
      ILabelSettings settings = null, Guid mapobjectId = default)
    {
      WorldPosition = position;
      // An empty id leaves the previous MapObjectID in place.
      if(mapobjectId != Guid.Empty)
        MapObjectID = mapobjectId;
      IsVisible = isVisible ?? (() => true); // override default value
      // Unhooks the previous settings so that they no longer drive this label once they are
      // replaced.
      if (_settings != null)
        _settings.OnChanged -= UpdateSettings;
      // Defaults to medium size over the full zoom range when no settings are given.
      _settings = settings ?? new LabelSettings(Size.Medium,
        DefaultMapLayerSettings.FullZoomRange);
      _settings.OnChanged += UpdateSettings;
      Text = text;
      UpdateSettings();
    }

    public void SetColor(Color _color)
    {
      _text.color = _color;
    }

    protected void RefreshVisibility()
    {
      // RefreshPosition stays attached to camera changes only while the label is active in the
      // hierarchy. The two helpers have opposite conditions, so at most one of them acts per call.
      void TrySubscribe()
      {
        if (!_isActive || _positionSubscribed)
          return;
        CameraManager.OnCameraChanged += RefreshPosition;
        _positionSubscribed = true;
      }
      void TryDesubscribe()
      {
        if (_isActive || !_positionSubscribed)
          return;
        CameraManager.OnCameraChanged -= RefreshPosition;
        _positionSubscribed = false;
      }

      // For example, a hovered label with enabled settings and the zoom in range goes to layer 17
      // even when the tile grid does not show it.
      if (IsVisible() && IsVisibleByCamera() && (IsVisibleByTileGrid || IsMapObjectHovered))
      {
        // The check skips walking the hierarchy when the layer is already correct.
        if (gameObject.layer != 17)
          SetLayerRecursively(gameObject, 17);
      }
      else
      {
        if (gameObject.layer != 16)
          SetLayerRecursively(gameObject, 16);
      }

      TrySubscribe();
      TryDesubscribe();
    }

    /// <summary>
    /// Applies the layer to every descendant, so child graphics follow the label.
    /// </summary>
    private void SetLayerRecursively(GameObject gameObject, int layer)
    {
      gameObject.layer = layer;
      foreach (Transform child in gameObject.transform)
        SetLayerRecursively(child.gameObject, layer);
    }

    protected void RefreshPosition()
    {
    }

    public void RefreshPosition(Vector3 position)
    {
      // Stores the new world position before the position refresh.
      WorldPosition = position;
      RefreshPosition();
    }

    private void UpdateSettings()
    {
      // Pivot and font size are looked up from static tables keyed by the settings' alignment and
      // size.
      RectTr.pivot = LabelSettings.Pivots[_settings.PivotAlignment];
      _text.fontSize = LabelSettings.FontSizes[_settings.Size];
      RefreshVisibility();
    }

    public bool IsVisibleByCamera()
    {
      // Comparing with true also covers null settings, which count as hidden.
      if (_settings?.IsEnabled != true)
        return false;
      if (!CamMgr)
        return false;

      var zoom = CamMgr.ActiveCamera.CameraZoom;
      if (!_settings.ZoomRange.Includes(zoom))
        return false;

      return true;
    }

    private void UpdateHighlight(IUiStyle style)
    {
      _text.font = IsHighlighted ? style.BoldUiFontTmp : style.RegularMapFontTmp;
      if (_highlightBackground)
        _highlightBackground.gameObject.SetActive(IsHighlighted);
    }

    public void Clear()
    {
      Text = "";
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
      // Runs the theme unsubscription that InitLabel registered.
      OnDestroying?.Invoke();
      if (CamMgr != null)
      {
        // Unsubscribes without checking _positionSubscribed; removing a handler that is not
        // attached has no effect on a C# event.
        CameraManager.OnCameraChanged -= RefreshPosition;
        CamMgr.OnCameraChangedLight -= RefreshVisibility;
      }
      IsMapObjectHovered.OnValueChanged -= RefreshVisibility;
      SubLayer.OnAnyLayerSettingChanged -= RefreshVisibility;
      if (_settings != null)
        _settings.OnChanged -= UpdateSettings;
    }
  }
}
