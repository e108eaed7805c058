/*
 * Wraps a boolean filter as a FilterModel whose value is a BooleanToggle pair of flags. The
 * constructor takes the starting value from the content's stored initial state and hands the
 * CloudFilterHandler to the base class for remote queries.
 */
using System;
using Dorvorio.Pres.Content;
using Dorvorio.Shared.Models.Internal.DataManagement;
using System.Linq;

namespace Dorvorio.Core.Filters
{
	public class BooleanFilterModel : FilterModel<BooleanToggle, BooleanToggle>
	{
		public readonly string TrueLabel;
		public readonly string FalseLabel;
		
		public override FilterType Type => FilterType.Boolean;

		protected override DataTypeContent Content { get; set; }

		public BooleanFilterModel(LegacyFilter filter, CloudFilterHandler<BooleanToggle> filterHandler, DataTypeContent content,  String trueLabel, String falseLabel) :
			base(BooleanToggle.On, BooleanToggle.On, GetInitial(filter.ContentId, content.Filters, BooleanToggle.On), filter, filterHandler)
		{
			TrueLabel = trueLabel;
			FalseLabel = falseLabel;
			IsInitialized.Value = true;
			Init(content);
		}

		private static BooleanToggle GetInitial(Guid id, FilterCollection filters, BooleanToggle defaultValue)
		{
			var toggleDic = filters.InitialState.BooleanSettings;
			// The caller's default, On, is used if the settings dictionary is null or empty, or
			// has no entry for this filter's ContentId.
			if (toggleDic != null && toggleDic.Any() && filters.InitialState.BooleanSettings.TryGetValue(id, out var value))
				return value.Value;

			return defaultValue;
		}

		protected override bool IsDefaultOrOffValue(BooleanToggle value)
		{
			// Both (true,true) and (false,false) count as the default or off state, because only a
			// match between the two flags is checked.
			return value.HasEqualValues;
		}
	}
}
