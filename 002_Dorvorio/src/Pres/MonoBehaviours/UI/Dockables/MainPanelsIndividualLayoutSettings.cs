/*
 * Stores layout state for eight main panels, one IndividualLayoutSetting per panel. The interface
 * defines the eight panel slots. MainPanelsIndividualLayoutObject stores them as plain
 * auto-properties. MainPanelsIndividualLayoutSettings keeps each slot in a Watchable, reached
 * through the same properties. It can be built empty, from another implementation of the
 * interface, or from eight explicit values.
 */
using System;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
	/// <summary>
	/// One panel's layout: whether it is docked, its alignment and size when docked, and its
	/// free-moving size and position. Being a class, it is shared by reference wherever it is
	/// assigned.
	/// </summary>
	public class IndividualLayoutSetting
	{
		public bool           IsDocked;
		public Alignment      EmptySpaceAlignment;
		public float          DockedSize;
        public UiFreeMovingRef.Settings FreeMovingSetting;
	}
	
	/// <summary>
	/// Any two implementations can be converted into each other through this interface, since the
	/// copy constructor below reads only these eight properties.
	/// </summary>
	public interface IMainPanelsIndividualLayoutSettings
	{
		IndividualLayoutSetting Layers { get; set; }
		IndividualLayoutSetting Inspector { get; set; }
		IndividualLayoutSetting Filters { get; set; }
		IndividualLayoutSetting Presentation { get; set; }
		IndividualLayoutSetting StratFilter { get; set; }
		IndividualLayoutSetting ZoneAttribute { get; set; }
		IndividualLayoutSetting AttributeTable { get; set; }
		IndividualLayoutSetting Tags { get; set; }
	}

	/// <summary>
	/// Plain holder for the eight settings, with no change tracking.
	/// </summary>
	public class MainPanelsIndividualLayoutObject : IMainPanelsIndividualLayoutSettings
	{
		public IndividualLayoutSetting Layers { get; set;  }
		public IndividualLayoutSetting Inspector { get; set; }
		public IndividualLayoutSetting Filters { get; set; }
		public IndividualLayoutSetting Presentation { get; set; }
        public IndividualLayoutSetting StratFilter { get; set; }
		public IndividualLayoutSetting ZoneAttribute { get; set; }
		public IndividualLayoutSetting AttributeTable { get; set; }
		public IndividualLayoutSetting Tags { get; set; }
	}

	/// <summary>
	/// Each property reads and writes the Value of its own Watchable field, so the slots are stored
	/// independently.
	/// </summary>
	public class MainPanelsIndividualLayoutSettings : IMainPanelsIndividualLayoutSettings
	{
		private readonly Watchable<IndividualLayoutSetting> _wLayers               = new Watchable<IndividualLayoutSetting>();
		private readonly Watchable<IndividualLayoutSetting> _wInspector            = new Watchable<IndividualLayoutSetting>();
		private readonly Watchable<IndividualLayoutSetting> _wFilters              = new Watchable<IndividualLayoutSetting>();
		private readonly Watchable<IndividualLayoutSetting> _wAttributeTable       = new Watchable<IndividualLayoutSetting>();
		private readonly Watchable<IndividualLayoutSetting> _wPresentation         = new Watchable<IndividualLayoutSetting>();
		private readonly Watchable<IndividualLayoutSetting> _wStratFilter          = new Watchable<IndividualLayoutSetting>();
		private readonly Watchable<IndividualLayoutSetting> _wZoneAttribute            = new Watchable<IndividualLayoutSetting>();
		private readonly Watchable<IndividualLayoutSetting> _wTags                 = new Watchable<IndividualLayoutSetting>();

		public IndividualLayoutSetting Layers { get => _wLayers.Value; set => _wLayers.Value = value; }
		public IndividualLayoutSetting Inspector { get => _wInspector.Value; set => _wInspector.Value = value; }
		public IndividualLayoutSetting Filters { get => _wFilters.Value; set => _wFilters.Value = value; }
		public IndividualLayoutSetting AttributeTable { get => _wAttributeTable.Value; set => _wAttributeTable.Value = value; }
		public IndividualLayoutSetting Presentation { get => _wPresentation.Value; set => _wPresentation.Value = value; }
        public IndividualLayoutSetting StratFilter { get => _wStratFilter.Value; set => _wStratFilter.Value = value; }
		public IndividualLayoutSetting ZoneAttribute { get => _wZoneAttribute.Value; set => _wZoneAttribute.Value = value; }
		public IndividualLayoutSetting Tags { get => _wTags.Value; set => _wTags.Value = value; }

		public Action OnValueChanged { get; set; }

		/// <summary>
		/// Leaves every Watchable with whatever Value it starts with.
		/// </summary>
		public MainPanelsIndividualLayoutSettings() { }
		/// <summary>
		/// A null source makes each `?.` yield null, so all eight slots are assigned null. The
		/// arguments follow the parameter order of the eight-argument constructor (stratFilter,
		/// zoneAttribute, presentation, …), which differs from the property declaration order, so
		/// reordering either side must keep them matched.
		/// </summary>
		public MainPanelsIndividualLayoutSettings(IMainPanelsIndividualLayoutSettings source) : 
			this(source?.Layers, source?.Inspector, source?.Filters, source?.StratFilter, source?.ZoneAttribute, source?.Presentation, source?.AttributeTable, source?.Tags) { }

		public MainPanelsIndividualLayoutSettings(IndividualLayoutSetting layers, IndividualLayoutSetting inspector, IndividualLayoutSetting filters, IndividualLayoutSetting stratFilter, IndividualLayoutSetting zoneAttribute, IndividualLayoutSetting presentation, IndividualLayoutSetting attributeTable, IndividualLayoutSetting tags)
		{
			Layers        = layers;
			Inspector     = inspector;
			Filters       = filters;
			Presentation  = presentation;
			StratFilter   = stratFilter;
			ZoneAttribute = zoneAttribute;
			AttributeTable = attributeTable;
			Tags = tags;
			
			// Runs only after all eight slots are assigned, so each Watchable's OnValueChanged is
			// invoked once, in this fixed order, with the full set already in place. A slot whose
			// callback is null is skipped.
			foreach (var wItem in new IWatchable[] {_wLayers, _wInspector, _wFilters, _wPresentation, _wStratFilter, _wZoneAttribute, _wAttributeTable, _wTags})
			{
				wItem.OnValueChanged?.Invoke();
			}
		}
	}
}
