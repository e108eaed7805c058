/*
 * Holds a pie chart's type and its labelled, colored slices; HasData is true only when Items has
 * content. Slices are built either directly or from a serialized DTO through the JSON constructor,
 * which casts the value to float and converts the DTO color with ToUnityColor(1). Type and Items
 * are fixed at construction, while Name and HideLabels can be set later.
 */
using System;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using Newtonsoft.Json;
using UnityEngine;
using Dorvorio.Pres.Utils;
using Dorvorio.Core.Utils.Collections;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
	public class PieGraphModel : IGraphModel
	{
		public GraphType GraphType => GraphType.Pie;
		
		public string Name { get; set; }
		public bool HasData => Items.HasContent();

		public SerializablePieGraphModel.PieType Type { get; }
		public PieItem[] Items { get; }
		public bool HideLabels { get; set; }

		public PieGraphModel(SerializablePieGraphModel.PieType type, PieItem[] items)
		{
			Type = type;
			Items = items;
		}
		
		[Serializable]
		public struct PieItem
		{
			public string Label { get; }
			public float Value { get; }
			public Color Color { get; }

			public PieItem(string label, float value, Color color)
			{
				Label = label;
				Value = value;
				Color = color;
			}

			[JsonConstructor]
			public PieItem(SerializablePieGraphModel.PieItemDto dto)
			{
				Label = dto.Label;
				Value = (float) dto.Value;
				Color = dto.Color.ToUnityColor(1);
			}
			public override string ToString() => $"Label: {Label}, Value: {Value}, Color: {Color}";

		}
	}
}
