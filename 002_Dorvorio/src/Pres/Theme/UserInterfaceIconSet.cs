/*
 * Keeps in one asset all the sprites the interface uses for window controls, tables, editing,
 * media, map tools, shapes and status marks. Each sprite sits in a private serialized field that
 * is filled in the Inspector and read through a read-only property, so runtime code can read the
 * set but cannot replace a sprite through it. A slot left empty makes its property return null,
 * and there is no fallback sprite. Loading the asset also loads every sprite it references.
 */
namespace Dorvorio.Pres.Theme
{
    using UnityEngine;

    /// <summary>
    /// Adds an entry under this path in the editor's Create menu, so an icon set is made as a
    /// project asset file. The menu label is separate from the namespace and can differ from it.
    /// </summary>
    [CreateAssetMenu
    (
        menuName = "Dorrevia/Theme/Assets/Iconsets/User Interface"
    )]
    public class UserInterfaceIconSet : ScriptableObject
    {
        /// <summary>
        /// Unity stores serialized data by field name. Renaming any of these fields drops its
        /// sprite from every saved icon set, while a public property can be renamed without that
        /// loss.
        /// </summary>
        [SerializeField]
        private Sprite _windowClose;

        /// <summary>
        /// The Inspector lists the slots in the order the fields are declared, so moving a field
        /// changes the editor view and nothing else.
        /// </summary>
        [SerializeField]
        private Sprite _windowMinimize;

        [SerializeField]
        private Sprite _windowMaximize;

        [SerializeField]
        private Sprite _windowCollapse;

        [SerializeField]
        private Sprite _windowResize;

        [SerializeField]
        private Sprite _windowDrag;

        /// <summary>
        /// Each sort direction has its own slot. If one is left empty, its property returns null
        /// while the other still works.
        /// </summary>
        [SerializeField]
        private Sprite _tableSortUp;

        [SerializeField]
        private Sprite _tableSortDown;

        [SerializeField]
        private Sprite _plus;

        [SerializeField]
        private Sprite _minus;

        /// <summary>
        /// Each checkbox state is a separate sprite, and nothing here derives one state from the
        /// other.
        /// </summary>
        [SerializeField]
        private Sprite _checkboxUnchecked;
        [SerializeField]
        private Sprite _checkboxChecked;

        [SerializeField]
        private Sprite _upArrow;
        
        [SerializeField]
        private Sprite _downArrow;
        
        [SerializeField]
        private Sprite _leftArrow;
        
        [SerializeField]
        private Sprite _rightArrow;

        /// <summary>
        /// The three zoom slots are independent, so assigning zoom in does not fill zoom out or
        /// zoom to extent.
        /// </summary>
        [SerializeField]
        private Sprite _zoomIn;

        [SerializeField]
        private Sprite _zoomOut;

        [SerializeField]
        private Sprite _zoomToExtent;

        [SerializeField]
        private Sprite _locked;

        /// <summary>
        /// Exposed as Unlocked with a lower-case 'l'. Saved assets store the field spelling shown
        /// here.
        /// </summary>
        [SerializeField]
        private Sprite _unLocked;

        [SerializeField]
        private Sprite _visible;

        [SerializeField]
        private Sprite _notVisible;

        [SerializeField]
        private Sprite _search;

        [SerializeField]
        private Sprite _clearSearch;

        [SerializeField]
        private Sprite _voiceSearch;

        [SerializeField]
        private Sprite _info;

        [SerializeField]
        private Sprite _notification;

        [SerializeField]
        private Sprite _warning;

        [SerializeField]
        private Sprite _okay;

        [SerializeField]
        private Sprite _notValid;

        /// <summary>
        /// The five severity slots are read through the NotificationSeverityLevel_ properties. In
        /// the Inspector fatal comes before error, while the property list puts Error before Fatal.
        /// </summary>
        [SerializeField]
        private Sprite _severityLvl_info;

        [SerializeField]
        private Sprite _severityLvl_success;

        [SerializeField]
        private Sprite _severityLvl_warning;

        [SerializeField]
        private Sprite _severityLvl_fatal;

        [SerializeField]
        private Sprite _severityLvl_error;

        /// <summary>
        /// Holds a single Sprite, not a sequence of frames. Any motion has to come from the
        /// component that displays it.
        /// </summary>
        [SerializeField]
        private Sprite _loading;

        /// <summary>
        /// Primary and secondary settings are two distinct slots, so the two can show different
        /// artwork.
        /// </summary>
        [SerializeField]
        private Sprite _settingsPrimary;

        [SerializeField]
        private Sprite _settingsSecondary;

        [SerializeField]
        private Sprite _reset;

        /// <summary>
        /// Add and delete sit next to each other here, and a separate trash slot appears further
        /// down with its own property.
        /// </summary>
        [SerializeField]
        private Sprite _add;

        [SerializeField]
        private Sprite _delete;

        [SerializeField]
        private Sprite _edit;

        [SerializeField]
        private Sprite _duplicate;

        [SerializeField]
        private Sprite _changeLayer;

        /// <summary>
        /// The save, load, cloud save and export slots are independent. Any of them can be left
        /// empty without affecting the others.
        /// </summary>
        [SerializeField]
        private Sprite _save;

        [SerializeField]
        private Sprite _loadFromDisk;

        [SerializeField]
        private Sprite _saveToCloud;

        [SerializeField]
        private Sprite _export;
        
        [SerializeField]
        private Sprite _share;

        [SerializeField]
        private Sprite _email;
        
        [SerializeField]
        private Sprite _phone;

        /// <summary>
        /// Weather and sea-state sprites are kept with the other icons in this same asset, not in a
        /// separate set.
        /// </summary>
        [SerializeField]
        private Sprite _wind;

        [SerializeField]
        private Sprite _precipitation;

        [SerializeField]
        private Sprite _waveHeight;
        
        /// <summary>
        /// Media control slots. The five fields match the five properties Play, Pause, Stop,
        /// NextPrevious and FirstLast one to one.
        /// </summary>
        [SerializeField]
        private Sprite _play;

        [SerializeField]
        private Sprite _pause;

        [SerializeField]
        private Sprite _stop;

        [SerializeField]
        private Sprite _nextPrevious;
        
        [SerializeField]
        private Sprite _firstLast;

        /// <summary>
        /// Map and geometry slots are declared here, but their properties come last in the property
        /// list. The order in either list has no effect on behavior.
        /// </summary>
        [SerializeField]
        private Sprite _streetMap;

        [SerializeField]
        private Sprite _globe;

        [SerializeField]
        private Sprite _point;

        [SerializeField]
        private Sprite _line;

        [SerializeField]
        private Sprite _polygon;

        [SerializeField]
        private Sprite _importPolygon;

        [SerializeField]
        private Sprite _user;

        [SerializeField]
        private Sprite _company;

        [SerializeField]
        private Sprite _department;

        [SerializeField]
        private Sprite _country;

        [SerializeField]
        private Sprite _timeZone;

        /// <summary>
        /// Exposed as SharePattern without the 'd', so search for both spellings when tracing where
        /// it is used.
        /// </summary>
        [SerializeField]
        private Sprite _sharedPattern;

    
        /// <summary>
        /// The shape sprites are plain slots like the rest, and nothing here ties them to colors or
        /// sizes.
        /// </summary>
        [SerializeField]
        private Sprite _star;

        [SerializeField]
        private Sprite _heart;

        [SerializeField]
        private Sprite _circle;

        [SerializeField]
        private Sprite _square;

        [SerializeField]
        private Sprite _tiltedSquare;

        [SerializeField]
        private Sprite _triangle;

        [SerializeField]
        private Sprite _hexagon;

        [SerializeField]
        private Sprite _thumbsUp;

        [SerializeField]
        private Sprite _thumbsDown;

        [SerializeField]
        private Sprite _trash;

        /// <summary>
        /// The table slots sit apart from the sort arrows at the top, and each has its own
        /// property.
        /// </summary>
        [SerializeField]
        private Sprite _table;

        [SerializeField]
        private Sprite _tableAdd;

        [SerializeField]
        private Sprite _tableRemove;

        [SerializeField]
        private Sprite _tableView;

        [SerializeField]
        private Sprite _tableEdit;

        [SerializeField]
        private Sprite _tableNpd;

        [SerializeField]
        private Sprite _fieldView;

        [SerializeField]
        private Sprite _colorLegend;

        [SerializeField]
        private Sprite _graphs;

        [SerializeField]
        private Sprite _media;

        [SerializeField]
        private Sprite _position;

        [SerializeField]
        private Sprite _camera;

        [SerializeField]
        private Sprite _ruler;

        [SerializeField]
        private Sprite _tags;

        [SerializeField]
        private Sprite _news;

        /// <summary>
        /// Each property returns its field unchanged and is null until a sprite is assigned in the
        /// Inspector. Nothing here checks for that.
        /// </summary>
        public Sprite WindowClose => _windowClose;
        public Sprite WindowMinimize => _windowMinimize;
        public Sprite WindowMaximize => _windowMaximize;
        public Sprite WindowCollapse => _windowCollapse;
        public Sprite WindowResize => _windowResize;
        public Sprite WindowDrag => _windowDrag;
        public Sprite TableSortUp => _tableSortUp;
        public Sprite TableSortDown => _tableSortDown;
        public Sprite Plus => _plus;
        public Sprite Minus => _minus;
        public Sprite UpArrow => _upArrow;
        public Sprite DownArrow => _downArrow;
        public Sprite LeftArrow => _leftArrow;
        public Sprite RightArrow => _rightArrow;
        public Sprite CheckboxUnchecked => _checkboxUnchecked;
        public Sprite CheckboxChecked => _checkboxChecked;
        public Sprite ZoomIn => _zoomIn;
        public Sprite ZoomOut => _zoomOut;
        public Sprite ZoomToExtent => _zoomToExtent;
        public Sprite Locked => _locked;
        public Sprite Unlocked => _unLocked;
        public Sprite Visible => _visible;
        public Sprite NotVisible => _notVisible;
        public Sprite Search => _search;
        public Sprite ClearSearch => _clearSearch;
        public Sprite Info => _info;
        public Sprite Notification => _notification;
        public Sprite Warning => _warning;
        /// <summary>
        /// Each severity property reads the matching _severityLvl_ field. Error reads
        /// _severityLvl_error and Fatal reads _severityLvl_fatal, even though those two fields are
        /// declared in the other order.
        /// </summary>
        public Sprite NotificationSeverityLevel_Info => _severityLvl_info;
        public Sprite NotificationSeverityLevel_Success => _severityLvl_success;
        public Sprite NotificationSeverityLevel_Warning => _severityLvl_warning;
        public Sprite NotificationSeverityLevel_Error => _severityLvl_error;
        public Sprite NotificationSeverityLevel_Fatal => _severityLvl_fatal;
        public Sprite Loading => _loading;
        public Sprite SettingsPrimary => _settingsPrimary;
        public Sprite SettingsSecondary => _settingsSecondary;
        public Sprite Reset => _reset;
        public Sprite Add => _add;
        public Sprite Delete => _delete;
        public Sprite Edit => _edit;
        public Sprite Duplicate => _duplicate;
        public Sprite ChangeLayer => _changeLayer;
        public Sprite Save => _save;
        public Sprite LoadFromDisk => _loadFromDisk;
        public Sprite SaveToCloud => _saveToCloud;
        public Sprite Export => _export;
        /// <summary>
        /// Okay and NotValid are declared among the status fields but appear here after the file
        /// actions. Property order changes nothing at runtime.
        /// </summary>
        public Sprite Okay => _okay;
        public Sprite NotValid => _notValid;
        public Sprite Share => _share;
        public Sprite Email => _email;
        public Sprite Phone => _phone;
        public Sprite Wind => _wind;
        public Sprite Precipitation => _precipitation;
        public Sprite WaveHeight => _waveHeight;
        public Sprite Play => _play;
        public Sprite Pause => _pause;
        public Sprite Stop => _stop;
        public Sprite NextPrevious => _nextPrevious;
        public Sprite FirstLast => _firstLast;
        public Sprite User => _user;
        public Sprite Company => _company;
        public Sprite Department => _department;
        public Sprite Country => _country;
        public Sprite TimeZone => _timeZone;
        /// <summary>
        /// This is the property for _sharedPattern, and its name drops the 'd' from the field name.
        /// </summary>
        public Sprite SharePattern => _sharedPattern;
        public Sprite Star => _star;
        public Sprite Heart => _heart;
        public Sprite Circle => _circle;
        public Sprite Square => _square;
        public Sprite TiltedSquare => _tiltedSquare;
        public Sprite Triangle => _triangle;
        public Sprite Hexagon => _hexagon;
        public Sprite ThumbsUp => _thumbsUp;
        public Sprite ThumbsDown => _thumbsDown;
        public Sprite Trash => _trash;
        public Sprite Table => _table;
        public Sprite TableAdd => _tableAdd;
        public Sprite TableRemove => _tableRemove;
        public Sprite TableView => _tableView;
        public Sprite TableEdit => _tableEdit;
        public Sprite TableNpd => _tableNpd;
        public Sprite FieldView => _fieldView;
        public Sprite ColorLegend => _colorLegend;
        public Sprite Graphs => _graphs;
        public Sprite Position => _position;
        public Sprite Media => _media;
        public Sprite Camera => _camera;
        public Sprite Ruler => _ruler;
        public Sprite Tags => _tags;
        public Sprite News => _news;
        /// <summary>
        /// Map and geometry properties close the list. Their fields were declared before the user
        /// and company slots.
        /// </summary>
        public Sprite StreetMap => _streetMap;
        public Sprite Globe => _globe;
        public Sprite Point => _point;
        public Sprite Line => _line;
        public Sprite Polygon => _polygon;
        public Sprite ImportPolygon => _importPolygon;
    }
}
