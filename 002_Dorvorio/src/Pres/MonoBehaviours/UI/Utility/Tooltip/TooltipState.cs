/*
 * Describes what a tooltip shows and what it points at. A static factory picks the target type.
 * The chained private constructors always start in text mode, and SetRows or SetGetRows then
 * switch the drawing mode and return the same instance for chaining. Tooltip reads this object at
 * each refresh and again every frame.
 */
using System;
using Dorvorio.Core.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip
{
	public class TooltipState
	{
		[CanBeNull]
		public string Text { get; set; }
		[CanBeNull]
		public ILabelPair[] TooltipRows { get; private set; }
		[CanBeNull]
		public Func<ILabelPair[]> GetTooltipRows { get; private set; }
		/// <summary>
		/// Public and mutable. LateUpdate reads it every frame for positioning, while the arrow and
		/// pivot only follow it at the next refresh.
		/// </summary>
		public Alignment Alignment;
		public readonly TooltipTargetType TargetType;
		public readonly RectTransform ArrowTarget;
		public readonly Func<Vector2> GetScreenPosition;
		public readonly Func<Vector3> GetWorldPosition;
		public TooltipDrawingType DrawingType { get; private set; }
		/// <summary>
		/// Read only in RefreshCurrentTooltip, so a change takes effect at the next push or
		/// removal.
		/// </summary>
		public bool HideArrow { [UsedImplicitly] get; set; }

		public static TooltipState FollowPointer(string text, Alignment alignment = Alignment.None) 
			=> new(text, alignment);

		public static TooltipState PointToRectTransform(string text, RectTransform arrowTarget, Alignment alignment = Alignment.Top) 
			=> new(text, arrowTarget, alignment);
		
		public static TooltipState PointToScreenPosition(string text, Func<Vector2> getScreenPosition, Alignment alignment = Alignment.Top)
			=> new(text, getScreenPosition, alignment);
		
		public static TooltipState PointToWortldPosition(string text, Func<Vector3> getWorldPosition, Alignment alignment = Alignment.Top)
			=> new(text, getWorldPosition, alignment);

		/// <summary>
		/// The text constructor runs first, so every target-specific constructor starts in text
		/// mode.
		/// </summary>
		private TooltipState(string text, Func<Vector2> screenPosition, Alignment alignment) : this(text, alignment)
		{
			TargetType = TooltipTargetType.ScreenPosition;
			GetScreenPosition = screenPosition;
		}

		private TooltipState(string text, Func<Vector3> worldPosition, Alignment alignment) : this(text, alignment)
		{
			TargetType = TooltipTargetType.WorldPosition;
			GetWorldPosition = worldPosition;
		}

		private TooltipState(string text, RectTransform arrowTarget, Alignment alignment) : this(text, alignment)
		{
			TargetType = TooltipTargetType.RectTransform;
			ArrowTarget = arrowTarget;
		}

		private TooltipState(string text, Alignment alignment)
		{
			// The text is also stored as a single icon row, so TooltipRows is never null for
			// states built by the factories.
			TooltipRows = new ILabelPair[] {new IconLabelPair(text)};
			Text = text;
			Alignment = alignment;
			DrawingType = TooltipDrawingType.Text;
		}

		/// <summary>
		/// Switches to rows mode. Text is kept but no longer drawn.
		/// </summary>
		public TooltipState SetRows(ILabelPair[] rows)
		{
			TooltipRows = rows;
			DrawingType = TooltipDrawingType.Rows;
			return this;
		}

		/// <summary>
		/// method `getRows` is called once per frame, use with care 
		/// </summary>
		public TooltipState SetGetRows(Func<ILabelPair[]> getRows)
		{
			GetTooltipRows = getRows;
			// The delegate is also called in RefreshCurrentTooltip. Returning null or an empty
			// array skips that frame's update and leaves the previous rows on screen.
			DrawingType = TooltipDrawingType.GetRows;
			return this;
		}
	}
}
