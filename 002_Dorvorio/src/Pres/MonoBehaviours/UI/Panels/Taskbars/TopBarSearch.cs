/*
 * Drives a collapsible search field in the top bar and the results dropdown beneath it. Hovering
 * over or selecting the input feeds a delayed flag that tweens the field's width. Ending an edit
 * runs a local search and stores its features. Each Mapbox geocoder response then decides what to
 * show, preferring local matches. Results become labelled actions that move the camera to a rect,
 * and the dropdown is sized from its row count and widest label. Init must run first, because it
 * creates the delayed flag that the clear-button refresh reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GeoJSON.Net.Feature;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Search;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.SearchWidget;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Mapbox.Examples;
using Mapbox.Geocoding;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Dorvorio.Pres.Utils.GameObjectExtensions;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars
{
	public class TopBarSearch : MonoBehaviour
	{
		public RectTransform RectTr => _rectTr ??= gameObject.GetComponent<RectTransform>();
		private RectTransform _rectTr;
		

		[Header("Search field")] 
		[SerializeField] private TMP_InputField _inputField;
		[SerializeField] private SelectableWatcher _inputSelectableWatcher;
		[SerializeField] private Image _searchIcon;
		[SerializeField] private Button _clearSearchButton;
		
		[Header("Search results container")] 
		[SerializeField] private TweenHeightElement _resultsListOuter;
		[SerializeField] private SearchResultsLayout _resultsTableView;
		[SerializeField] private VerticalLayoutGroup _layoutGroup;
		[SerializeField] private Image _resultsBg;
		[SerializeField] private TMP_Text _noResultsText;
		[SerializeField] private ForwardGeocodeUserInput _forwardGeocoder;

		[Space]
		[SerializeField] private TMP_Text _itemTextReference; 
		
		[Header("Icons")] 
		[SerializeField] private Sprite _mapResultIcon;

		
		/// <summary>
		/// Its IsOn drives the field width through SetSearchFieldExpanded and also gates the clear
		/// button.
		/// </summary>
		private DelayedBool _showSearchFieldDelay;
		private readonly BoolWatchable _searchFieldIsHovered = new BoolWatchable();
		private float _searchFieldExpandedSize = 200;
		private float _noResultsContainerHeight = 20;
		private bool _hasSearchResult;
		private readonly List<SearchResult> _resultsCache = new List<SearchResult>();
		private ISearchManager _searchMan;
		private FeatureCollection _foundGeometries;
		private ForwardGeocodeResponse _mapboxResult;
		private Tweener _widthTweener;
		
		public void Init() {
			_showSearchFieldDelay = new DelayedBool(0.2f, 0.5f);
			_showSearchFieldDelay.IsOn.OnChanged += SetSearchFieldExpanded;

			// This must follow the DelayedBool creation, because RefreshShowClearButton reads
			// _showSearchFieldDelay.IsOn.
			ClearSearchResults();
			
			_searchMan = SearchManager.GetManager();
			_forwardGeocoder.OnGeocoderResponse += OnGeocoderResponseReceived;
			
			
			// Either hovering or input focus can request expansion, and both re-evaluate it
			// through RefreshShowSearchField.
			BoolWatchable[] searchRelatedWatchables = { _searchFieldIsHovered, _inputSelectableWatcher.IsSelected };
			foreach( var watchable in searchRelatedWatchables ) {
				watchable.OnValueChanged += RefreshShowSearchField;
			}

			var evTrigger = _inputField.EnsureComponent<EventTrigger>();
			evTrigger.SetHoverEvents(_searchFieldIsHovered.Set );

			_inputField.onValueChanged.AddListener(SearchInputChanged);
			_inputField.onEndEdit.AddListener(PerformSearch);
			_clearSearchButton.onClick.AddListener(ClearSearchResults);
			
			// A zero-length tween collapses the field instantly at start-up instead of animating
			// it.
			SetSearchFieldExpanded(false, tween: false);
			_resultsListOuter.MaxExpandedHeight = 500;
			_resultsListOuter.SetExpandedImmediate(false);
		}

		public void SetTheme( IUiStyle style ) {
			_inputField.SetSelectableColors( SelectableStyle.Standard );
			_clearSearchButton.transition = Selectable.Transition.None;

			_resultsBg.color = style.WidgetBackgroundColor;
			_resultsTableView.StyleTableView( style );
			
			_noResultsText.StyleText( TextType.Regular );
			_itemTextReference.StyleText(TextType.Regular );
		}

		private void SetSearchFieldExpanded( bool expanded ) => SetSearchFieldExpanded( expanded, tween: true );

		private void SetSearchFieldExpanded( bool expanded, bool tween ) {
			_widthTweener?.Kill();
			// The width is 200 when expanded, or the taskbar height when collapsed, which gives a
			// square field. The height always matches the taskbar.
			_widthTweener = RectTr.DOSizeDelta(
				new Vector2( expanded ? _searchFieldExpandedSize : _searchFieldMinimizedSize, TaskbarHeight ),
				tween ? 0.2f : 0
			);

			var showResults = expanded && _hasSearchResult;
			// The results list opens only after the width tween completes, so it never appears
			// over a field that is still narrow.
			if( expanded && showResults ) _widthTweener.OnComplete( _resultsListOuter.Show );
            
			if( !expanded ) {
				_resultsListOuter.Hide();
			}
			
			RefreshShowClearButton();
		}

		private void SearchInputChanged( string text ) {
			RefreshShowClearButton();
		}

		/// <summary>
		/// This only clears the list and stores the local matches. Nothing is displayed until
		/// OnGeocoderResponseReceived runs SearchResultAction.
		/// </summary>
		private void PerformSearch( string text ) {
			var hasInput = !text.IsNullOrWhitespace();
			
			_resultsTableView.ClearList();

			if( hasInput ) {
				_foundGeometries = _searchMan.Search( _inputField.text, SearchOptions.CONTAINS );
			}
		}

		private void OnGeocoderResponseReceived( ForwardGeocodeResponse response ) {
			_mapboxResult = response;
			SearchResultAction();
		}

		private void SearchResultAction()
		{
			// Local features take priority, and Mapbox features are listed only when the local
			// search found none.
			_hasSearchResult = _foundGeometries.Features.HasAny() ||
			                   _mapboxResult.Features.HasAny();
			if ( _hasSearchResult )
			{
				if ( _foundGeometries.Features.HasAny() )
				{
					GetDomainResult();
				}
				else
				{
					GetMapboxResult();
				}
			}
			else SetResultsContainerExpanded( true, expectedHeight: 0, maxItemWidth: 0, hasResults: false );
		}

		private void GetDomainResult() {
			_resultsCache.Clear();
			
			foreach( var sFeature in _foundGeometries.Features ) {
				var rect = SearchUtils.BoundsAround( sFeature.Geometry );
				// This is the largest estimated size across every feature's geometry type name. It
				// is the same on every iteration, so it acts as a minimum rect size.
				var estimatedWidth = _foundGeometries.Features.Select( x => x.Geometry )
					.Select( geometry => geometry.Type )
					.Max( s => SearchUtils.GetEstimatedSize( s.ToString() ) );

				// Holds zero or a positive difference per axis, so subtracting half of it from the
				// position keeps the rect centred.
				var boundsMin = new Vector2( Mathf.Max( estimatedWidth, rect.width ) - rect.width, Mathf.Max( estimatedWidth, rect.height) - rect.height );
				// For example, with estimatedWidth 10 and a 4×12 rect, boundsMin is (6, 0). The
				// size becomes 10×12 and the position moves by (-3, 0).
				rect.size += boundsMin;
				rect.position -= boundsMin * 0.5f;
				
				var searchResLabel = $"{sFeature.Properties["Name"]}";
				var searchedParam = sFeature.Properties["SearchParameter"].ToString();
				// The Source property becomes a DataType, which supplies the row icon through
				// Sprite().
				var source = sFeature.Properties["Source"].ToString().GetDataType();

				var searchResult = new SearchResult( searchResLabel, source, rect );
				_resultsCache.Add( searchResult );
			}

			// Each action captures its own result and moves the camera to that result's rect.
			OpenSearchResults(_resultsCache.Select<SearchResult, LabeledAction>( r => {
				return new LabeledAction( r.Label, r.Type.Sprite(), () => {
					CameraManager.Instance.MoveToRect(r.Coordinate);
				} );
			} ).ToArray() );
		}

		private void GetMapboxResult() {
			var searchResults = new List<SearchResult>();
			for( int i = 0; i < _mapboxResult.Features.Count; i++ ) {
				var feature = _mapboxResult.Features[ i ];
				var bound = feature.Bbox;
				var coordinate = feature.Center;
				var rect = new Rect();
				// The bounding box is used when present. Otherwise the rect is built from the
				// centre point's world position on the xz plane.
				if( bound != null ) {
					rect = SearchUtils.BoundsAround( (Vector2dBounds) bound );
				} else {
					var tileCenterCoordinates = new LatLonCoordinate(coordinate.x, coordinate.y );
					rect = AppManagers.MapManager.Instance.GeoToWorldPosition(tileCenterCoordinates.ToVector2D()).ToVector2xz().CreateFrom();
				}

				var label = feature.PlaceName;
				// Geocoder results have no DataType of their own, so their rows use _mapResultIcon
				// instead.
				var type = default(DataType);

				var searchResult = new SearchResult( label, type, rect );
				searchResults.Add( searchResult );
			}
			OpenSearchResults( searchResults.Select<SearchResult, LabeledAction>( r => {
				return new LabeledAction( r.Label, _mapResultIcon, () => {
					CameraManager.Instance.MoveToRect( r.Coordinate );
				} );
			} ).ToArray() );
		}

		private void OpenSearchResults(LabeledAction[] results) {
			// An empty array takes the no-results path, which shows only the placeholder text.
			_hasSearchResult = results.HasContent();
			if( _hasSearchResult ) {
				_resultsTableView.InitLayout( results );
				const bool hasResults = true;
				const float rowHeight = 20;
				// The height comes from the row count at 20 units per row plus the layout group's
				// spacing.
				var expectedHeight = _layoutGroup.CalculateLayoutHeight(results.Length, rowHeight);
				var maxItemWidth = results.GetMaxWidth( _itemTextReference );
				SetResultsContainerExpanded(visible: true, expectedHeight, maxItemWidth, hasResults);
			} else {
				_resultsTableView.ClearList();
				SetResultsContainerExpanded( visible:true, expectedHeight: 0, maxItemWidth: 0, hasResults:false);
			}
			RefreshShowClearButton();
			// This runs after SetResultsContainerExpanded registers its own click-outside handler.
			// Here the search bar also counts as inside.
			InputHandler.Instance.SetClickOutside( _resultsListOuter.Hide, _resultsListOuter.RectTr, RectTr );
		}

		private void SetResultsContainerExpanded( bool visible, float expectedHeight, float maxItemWidth, bool hasResults ) {
			// With no results, the container is sized to fit the 20-unit "no results" text.
			if ( !hasResults ) expectedHeight = _noResultsContainerHeight;
			
			// With a 250-wide label and 10 padding, the width is 264. That exceeds 200, so the
			// extra width is min(120, 64) = 64. Any overflow beyond 120 is capped.
			maxItemWidth += _layoutGroup.GetPadding( AlignmentAxis.Horizontal ) + 4;
			var expandedWidth = maxItemWidth > _searchFieldExpandedSize;
			_resultsListOuter.ExpandedWidth = expandedWidth ? Mathf.Min( 120, maxItemWidth - _searchFieldExpandedSize ) : 0;
			
			_resultsListOuter.ExpandedHeight = expectedHeight;
			_resultsListOuter.SetExpanded( visible );
			_noResultsText.gameObject.SetActive( visible && !hasResults );
			_resultsTableView.gameObject.SetActive( hasResults );
			
			if( visible ) {
				InputHandler.Instance.SetClickOutside( _resultsListOuter.Hide, _resultsListOuter.RectTr );	
			}
			
			RefreshShowClearButton();
		}

		private void ClearSearchResults() {
			_inputField.text = "";
			_resultsListOuter.Hide();
			_resultsTableView.ClearList();
			// Resetting this flag keeps SetSearchFieldExpanded from reopening old results on the
			// next expansion.
			_hasSearchResult = false;

			RefreshShowClearButton();
		}

		private void RefreshShowClearButton() {
			// The button is visible only while the field is expanded and there are results or
			// non-blank text.
			_clearSearchButton.gameObject.SetActive( _showSearchFieldDelay.IsOn && (_hasSearchResult || !_inputField.text.IsNullOrWhitespace()) );
		}

		private void RefreshShowSearchField() {
			_showSearchFieldDelay.Set( _searchFieldIsHovered || _inputSelectableWatcher.IsSelected );
		}

		/// <summary>
		/// The height is read from the main taskbar on every access, so the collapsed field size
		/// follows it.
		/// </summary>
		private float TaskbarHeight => AppManagers.UiManager.Instance.Canvases.MainCanvas.MainTaskbar.TaskbarHeight;
		private float _searchFieldMinimizedSize => TaskbarHeight;
	}
}
