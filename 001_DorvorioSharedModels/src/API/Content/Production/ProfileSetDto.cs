/*
 * Serializable header of a profile set: name, description, id, data provider and audit info. When
 * built from an IMetaDataSet that lacks a data provider or audit info, it fills in empty ones.
 * ToNiceObject builds a ProfileSet and again falls back to the empty values for any null part.
 */
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Generic.DataSource;
using Dorvorio.Shared.Models.ProductionProfiles;
using Newtonsoft.Json;
using System;

namespace Dorvorio.Shared.Models.API.Content.Production
{
	public class ProfileSetDto
	{
		#region Properties

		public string Name { get; }
		public string Description { get; }
		public Guid ContentId { get; }
		public string Source { get; }
		public DataProviderDto DataProvider { get; }

		public AuditInfoDto AuditInfo { get; }

		#endregion Properties

		#region Constructors

		[JsonConstructor]
		public ProfileSetDto(string name, string description, Guid contentId, string source, DataProviderDto dataProvider, AuditInfoDto auditInfo)
		{
			Name = name;
			Description = description;
			ContentId = contentId;
			Source = source;
			DataProvider = dataProvider;
			AuditInfo = auditInfo;
		}

		public ProfileSetDto(IMetaDataSet set)
		{
			Name = set.Name;
			Description = set.Description;
			ContentId = set.ContentId;

			// Source is copied from the set only when it has a data provider. Otherwise it is
			// taken from the name of the empty provider's DTO, so Source and DataProvider agree.
			if (set.DataProvider != null)
			{
				Source = set.Source;
				DataProvider = new DataProviderDto(set.DataProvider);
			}
			else
			{
				var defaultDataProvider = Dorvorio.Shared.Models.Generic.DataSource.DataProvider.Empty;
				DataProvider = new DataProviderDto(defaultDataProvider);
				Source = DataProvider.Name;
			}

			if (set.AuditInfo != null)
            {
				AuditInfo = new AuditInfoDto(set.AuditInfo);
			}
			else
            {
				AuditInfo = new AuditInfoDto(Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo.Empty);
			}
		}

		/// <summary>
		/// Source is not passed to the ProfileSet constructor, so the result carries only name,
		/// description, id, provider and audit info.
		/// </summary>
		public ProfileSet ToNiceObject()
		{
			DataProvider dataProvider = Dorvorio.Shared.Models.Generic.DataSource.DataProvider.Empty;
			if (DataProvider != null)
			{
				dataProvider = DataProvider.ToNiceObject();
			}

			AuditInfo auditInfo = Dorvorio.Shared.Models.Generic.AuditInfo.AuditInfo.Empty;
			if (AuditInfo != null)
			{
				auditInfo = AuditInfo.ToNiceObject();
			}

			return new ProfileSet(Name, Description, ContentId, dataProvider, auditInfo);
		}

		#endregion Constructors
	}
}
