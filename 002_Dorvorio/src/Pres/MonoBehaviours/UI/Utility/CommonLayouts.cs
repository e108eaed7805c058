/*
 * Holds three read-only settings objects that group layout-group, grid and text parameters so they
 * can be passed around as one value. Each constructor fills every property once, and no setter
 * exists afterwards. A null padding is replaced by an empty RectOffset, so Padding is never null
 * after construction.
 */
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
	/// <summary>
	/// Settings for a horizontal or vertical layout group. The nullable members keep null when the
	/// caller gave no value, so a reader can tell an omitted option from an explicit false or zero.
	/// </summary>
	public class LayoutSettings
	{
		public RectOffset Padding { get; }
		[CanBeNull]
		public float? Spacing { get; }
		[CanBeNull]
		public bool? ChildControlsWidth { get; }
		[CanBeNull]
		public bool? ChildControlsHeight { get; }
		[CanBeNull]
		public bool? ChildForceWidth { get; }
		[CanBeNull]
		public bool? ChildForceHeight { get; }
		public TextAnchor ChildAlignment { get; }

		public LayoutSettings(
			RectOffset padding, 
			float? spacing = null,
			bool? childControlsWidth = null,
			bool? childControlsHeight = null,
			bool? childForceWidth = null,
			bool? childForceHeight = null,
			TextAnchor childAlignment = TextAnchor.UpperLeft)
		{
			// An empty RectOffset here means callers can read Padding.left and the other sides
			// without a null check.
			Padding = padding ?? new RectOffset();
			Spacing = spacing;
			ChildControlsWidth = childControlsWidth;
			ChildControlsHeight = childControlsHeight;
			ChildForceWidth = childForceWidth;
			ChildForceHeight = childForceHeight;
			ChildAlignment = childAlignment;
		}
	}

	/// <summary>
	/// Grid layout parameters. Cell size and spacing are required, and the other values default to
	/// a flexible, upper-left, row-first grid.
	/// </summary>
	public class GridLayoutSettings
	{
		public RectOffset Padding { get; }
		public Vector2 CellSize { get; }
		public Vector2 Spacing { get; }
		public GridLayoutGroup.Corner StartCorner { get; }
		public GridLayoutGroup.Axis StartAxis { get; }
		public TextAnchor ChildAlignment { get; }
		public GridLayoutGroup.Constraint Constraint { get; }
		public int ConstraintCount { get; }

		public GridLayoutSettings(
			RectOffset padding, 
			Vector2 cellSize, 
			Vector2 spacing, 
			GridLayoutGroup.Constraint constraint = GridLayoutGroup.Constraint.Flexible,
			int constraintCount = 1,
			GridLayoutGroup.Corner startCorner = GridLayoutGroup.Corner.UpperLeft,
			GridLayoutGroup.Axis startAxis = GridLayoutGroup.Axis.Horizontal,
			TextAnchor childAlignment = TextAnchor.UpperLeft)
		{
			Padding = padding ?? new RectOffset();
			CellSize = cellSize;
			Spacing = spacing;
			StartCorner = startCorner;
			StartAxis = startAxis;
			ChildAlignment = childAlignment;
			Constraint = constraint;
			ConstraintCount = constraintCount;
		}
	}

	public class TextSettings
	{
		public int FontSize { get; }
		public TextAnchor TextAlignment { get; }
		public Font Font { get; }

		public TextSettings(int fontSize, TextAnchor textAlignment = TextAnchor.UpperLeft, Font font = null)
		{
			FontSize = fontSize;
			TextAlignment = textAlignment;
			// This uses the Unity object truth test, so both a null font and a destroyed font fall
			// back to the theme's regular UI font.
			Font = font ? font : ApplicationSettings.Theme.UiStyle.RegularUiFont;
		}
	}
}
