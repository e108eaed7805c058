/*
 * Captures, builds and compares whole-screen UI layouts. A layout is a tree of docked sections
 * (UiSectionRef, rooted at RootGroup) plus a flat array of free-moving panels (UiFreeMovingRef)
 * that each carry a size and position. Current snapshots the main canvas, Default and Empty build
 * fixed trees, and ShortSummary counts panels. Equality walks the tree recursively, including
 * sizes, then compares the free-moving entries pairwise by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables {
	public class UiLayoutSettings : IEquatable<UiLayoutSettings> {
		public readonly UiSectionRef       RootGroup;
		public readonly UiFreeMovingRef[] FreeMovingPanels;

		public UiLayoutSettings(UiSectionRef rootSetting, params UiFreeMovingRef[] freeMovingPanels) {
			RootGroup        = rootSetting;
			FreeMovingPanels = freeMovingPanels;
		}

		private static MainCanvas MainCanvas => UiManager.Instance.Canvases.MainCanvas;

		/// <summary>
		/// Builds a new snapshot on every read, so two reads taken at different times may differ.
		/// The free-panel iterator is enumerated once, by ToArray.
		/// </summary>
		public static UiLayoutSettings Current =>
												new UiLayoutSettings(
																	 MainCanvas.DockedPanelsRoot.SectionSetting(true),
																	 GetFreeMovingPanels().Select(p => p.GetFreeMovingSetting()).ToArray()
																	);

		/// <summary>
		/// A lazy iterator: the child panels are collected only when enumeration starts.
		/// </summary>
		private static IEnumerable<UiPanel> GetFreeMovingPanels() {
			UiPanel[] panels = MainCanvas.FreePanelsRoot.GetComponentsInChildren<UiPanel>();
			foreach (UiPanel p in panels) {
				// don't save compare panels they are too complex to deal with.
				switch (p) {
					// Panels that are not skipped are yielded in GetComponentsInChildren order.
					// That order matters because SameFreeMoving compares entries by index.
					case InfoPanel infoPanel when infoPanel.IsInCompare:
						continue;
					default:
						yield return p;
						break;
				}
			}
		}

		/// <summary>
		/// A group of size 1 holding a Layers section of size 0 next to an Empty section of size 1.
		/// </summary>
		public static UiLayoutSettings Default
			=> new UiLayoutSettings(
									new UiSectionRef(
													  UiManager.UiSectionRef.Group, 1f,
													  new[] {
														  new UiSectionRef(UiManager.UiSectionRef.Layers, 0),
														  new UiSectionRef(UiManager.UiSectionRef.Empty, 1)
													  }
													 )
								   );

		/// <summary>
		/// A group of size 1 holding only an Empty section.
		/// </summary>
		public static UiLayoutSettings Empty
			=> new UiLayoutSettings(new UiSectionRef(UiManager.UiSectionRef.Group, 1, new[] { new UiSectionRef(UiManager.UiSectionRef.Empty, 1) }));

		/// <summary>
		/// Enum.Parse is case-sensitive and throws ArgumentException for an unknown name.
		/// </summary>
		public static UiManager.UiSectionRef Parse(string serialized) => (UiManager.UiSectionRef)Enum.Parse(typeof(UiManager.UiSectionRef), serialized);

		/// <summary>
		/// Adds the free-moving entries whose SectionRef is a UiPanel to the docked tree's count.
		/// For example, 1 + 1 gives "2 windows are open", 1 gives "1 window is open", and 0 gives
		/// "No windows are open". A null FreeMovingPanels counts as 0.
		/// </summary>
		public string ShortSummary() {
			int windowCount = (FreeMovingPanels?.Count(p => p.SectionRef.IsUiPanel()) ?? 0) +
							  RootGroup.CountWindows();
			string sufix = windowCount > 1 ? "windows are" : "window is";
			return windowCount != 0 ? $"{windowCount} {sufix} open" : "No windows are open";
		}

		public bool Equals(UiLayoutSettings other) {
			if (other is null) {
				return false;
			}

			if (ReferenceEquals(this, other)) {
				return true;
			}

			// Two null roots are equal; a null root never equals a non-null one.
			bool sameRoot = RootGroup == null
								? other.RootGroup == null
								: other.RootGroup != null && SameSection(RootGroup, other.RootGroup);
			return sameRoot && SameFreeMoving(FreeMovingPanels, other.FreeMovingPanels);
		}

		/// <summary>
		/// Like EqualByHierarchy, but sizes count too, so a resized docked panel changes the layout.
		/// </summary>
		private static bool SameSection(UiSectionRef a, UiSectionRef b) {
			// Children are matched by position, so the same children in a different order are
			// unequal. A null Children array equals an empty one, since both count as 0.
			if (!a.EqualByReference(b) || !a.Size.Equals(b.Size)) return false;
			int count = a.Children?.Length ?? 0;
			if (count != (b.Children?.Length ?? 0)) return false;
			for (int i = 0; i < count; i++) {
				if (!SameSection(a.Children[i], b.Children[i])) return false;
			}

			return true;
		}

		private static bool SameFreeMoving(UiFreeMovingRef[] a, UiFreeMovingRef[] b) {
			// Both null are equal; exactly one null is not.
			if (a == null || b == null) return a == b;
			if (a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; i++) {
				// The static Equals handles null LayoutSettings on either side before calling
				// Settings.Equals.
				if (!a[i].SectionRef.Equals(b[i].SectionRef) ||
					!a[i].Params.EqualsCollection(b[i].Params) ||
					!Equals(a[i].LayoutSettings, b[i].LayoutSettings))
					return false;
			}

			return true;
		}

		public override bool Equals(object obj) {
			if (obj is null) {
				return false;
			}

			if (ReferenceEquals(this, obj)) {
				return true;
			}

			// Requires the exact runtime type, so an instance of a subclass never equals a base
			// instance.
			if (obj.GetType() != GetType()) {
				return false;
			}

			return Equals((UiLayoutSettings)obj);
		}

		public override int GetHashCode() {
			unchecked {
				// Uses only the root's enum value and the free-panel count. Both are equal
				// whenever Equals returns true, so equal layouts always hash alike.
				return ((RootGroup != null ? RootGroup.SectionRef.GetHashCode() : 0) * 397) ^
					   (FreeMovingPanels != null ? FreeMovingPanels.Length : 0);
			}
		}
	}

	/// <summary>
	/// A node in the docked tree: a section kind, optional parameters, a size and optional child
	/// nodes.
	/// </summary>
	public class UiSectionRef {
		public UiManager.UiSectionRef  SectionRef;
					  public string[]     Params;
					  public float             Size;
					  public UiSectionRef[] Children;

		/// <summary>
		/// Every shorter constructor chains to the four-argument one, leaving Params and Children
		/// null when they are not given.
		/// </summary>
		public UiSectionRef(UiManager.UiSectionRef sectionRef, float size) : this(sectionRef, null, size) { }
		public UiSectionRef(UiManager.UiSectionRef sectionRef, string[] sectionParams, float size) : this(sectionRef, sectionParams, size, null) { }
		public UiSectionRef(UiManager.UiSectionRef sectionRef, float size, UiSectionRef[] children) : this(
																										   sectionRef, null, size, children) { }

		public UiSectionRef(UiManager.UiSectionRef sectionRef,
							string[]      sectionParams, float size, UiSectionRef[] children) {
			SectionRef = sectionRef;
			Params     = sectionParams;
			Size       = size;
			Children   = children;
		}

		/// <summary>
		/// Null Params prints as an empty list, so the text ends in a space after the section name.
		/// </summary>
		public override string ToString() => $"{SectionRef} {string.Join(", ", Params ?? new string[0])}";

		/// <summary>
		/// Like SameSection, but sizes are ignored, so two trees with the same shape and different
		/// sizes compare equal.
		/// </summary>
		public bool EqualByHierarchy(UiSectionRef other) {
			if (!EqualByReference(other)) return false;

			int count      = Children?.Length ?? 0;
			int otherCount = other.Children?.Length ?? 0;

			if (count != otherCount)
				return false;

			if (count == 0)
				return true;

			for (int i = 0; i < count; i++) {
				UiSectionRef c      = Children[i];
				UiSectionRef otherC = other.Children[i];

				if (!c.EqualByHierarchy(otherC))
					return false;
			}

			return true;
		}

		public bool EqualByReference(UiSectionRef other) =>
			SectionRef.Equals(other.SectionRef) &&
			Params.EqualsCollection(other.Params);

		/// <summary>
		/// Recursively counts this node, if its SectionRef is a UiPanel, plus all of its
		/// descendants. For example, a group with two panel children gives 0 + 1 + 1 = 2.
		/// </summary>
		public int CountWindows() {
			int self = SectionRef.IsUiPanel() ? 1 : 0;
			int children = Children?.Select(c => c.CountWindows()).Sum() ?? 0;

			return self + children;
		}
	}

	/// <summary>
	/// A floating panel: its section kind, its parameters, and its size and position wrapped in
	/// Settings.
	/// </summary>
	public class UiFreeMovingRef {
		public UiManager.UiSectionRef SectionRef;
		public           string[]   Params;
		public           Settings   LayoutSettings;

		public UiFreeMovingRef(UiManager.UiSectionRef sectionRef, string[] sectionParams, Vector2 size, Vector2 position) {
			SectionRef = sectionRef;
			Params     = sectionParams;

			LayoutSettings = new Settings {
				Size     = size,
				Position = position
			};
		}

		public override string ToString() => $"{SectionRef} {string.Join(", ", Params ?? new string[0])}";

		/// <summary>
		/// Matches against a docked UiSectionRef using the same rule as
		/// UiSectionRef.EqualByReference, ignoring layout.
		/// </summary>
		public bool EqualsReference(UiSectionRef other) =>
			SectionRef.Equals(other.SectionRef) &&
			Params.EqualsCollection(other.Params);

		public class Settings : IEquatable<Settings> {
			public Vector2 Size;
			public Vector2 Position;

			/// <summary>
			/// Only an exactly zero Size makes the settings invalid; Position is not checked.
			/// </summary>
			public bool IsValid => Size != Vector2.zero;

			/// <summary>
			/// Vector2.Equals compares components exactly, so any float difference in size or
			/// position makes the settings unequal.
			/// </summary>
			public bool Equals(Settings other) => Size.Equals(other.Size) && Position.Equals(other.Position);

			public override bool Equals(object obj) => obj is Settings other && Equals(other);

			public override int GetHashCode()
			{
				unchecked
				{
					// Combines the size and position hashes in the same way the outer GetHashCode
					// combines its parts.
					return (Size.GetHashCode() * 397) ^ Position.GetHashCode();
				}
			}
		}
	}
}
