/*
 * Builds a client-side notification from a NotificationDataDto by copying its time, read state,
 * id, type, property bag and severity, then taking the message text either as a plain string or
 * from a client-side template. Optional map object, data source and source values are read from
 * the property bag by key. When a map object identifier results, the constructor starts an
 * asynchronous changelog request; its first entry is stored in DataChangelog and
 * OnGotDataChangelog fires, so listeners subscribed after that point miss the event and must check
 * HasDataChangelog instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.Tags;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Newtonsoft.Json;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Notification;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Sirenix.Utilities;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.Notifications
{
	public class NotificationData
	{
		/// <summary>
		/// Raised from the LoadDataChangelog response callback, and only when at least one
		/// changelog entry came back.
		/// </summary>
		public event Action OnGotDataChangelog;
		
		public string Message { get; }
		public bool IsRead { get; private set; }
		public DateTime CreationTime { get; }
		public string Source { get; }
		public Guid Id { get; }
		public NotificationSeverity Severity { get; }

		public bool HasMapObjectIdentifier => MapObjectIdentifier != null;
		public MapObjectIdentifier MapObjectIdentifier { get; }
		
		public bool HasDataSourceIdentifier => DataSourceIdentifier != Guid.Empty;
		public Guid DataSourceIdentifier { get; }
		
		public DataChangelog DataChangelog { get; set; }
		/// <summary>
		/// A changelog whose History is empty counts as no changelog.
		/// </summary>
		public bool HasDataChangelog => DataChangelog != null && DataChangelog.History.Any();
		
		private string Type { get; }
		
		private Dictionary<string, object> Properties { get; }
		
		public NotificationData(NotificationDataDto dto)
		{
			CreationTime = dto.notification.creationTime;
			// Every state other than Received counts as read.
			IsRead = dto.state != NotificationReceiverState.Received;
			Id = Guid.Parse(dto.id);
			Type = dto.notification.data.type;
			Properties = dto.notification.data.properties;
			Severity = (NotificationSeverity)dto.notification.severity;
			// Guid.Empty stands for "no data source"; HasDataSourceIdentifier tests against it,
			// and it is only replaced when a DataSourceReference property is present.
			DataSourceIdentifier = Guid.Empty;
			
			// Any non-string message, such as a JSON object, goes to ParseLocalizedMessage.
			if (dto.notification.data.message is string)
			{
				Message = dto.notification.data.message.ToString();
			}
			else
			{
				// Try client-side translation based on notification properties :)
				Message = ParseLocalizedMessage(dto.notification.data.message, Properties);
			}

			if (Properties.TryGetValue("ContentId", out object contentIdRaw))
			{
				Guid contentId = Guid.Parse(contentIdRaw.ToString());
				Debug.Log($"Got notification with ContentId in body: {contentId}!");
			}
			
			if (Properties.TryGetValue("ContentIdentifier", out object contentIdentifierRaw))
			{
				// Parsed outside the try, so an invalid value here ends the constructor with an
				// exception; inside, it serves as the fallback below.
				ContentIdentifier contentIdentifier = JsonConvert.DeserializeObject<ContentIdentifier>(contentIdentifierRaw.ToString());
				try
				{
					// The MapObjectIdentifierJson shape is tried first; any exception from
					// deserializing or converting falls back to ContentIdentifier.ToMapObjectRef.
					MapObjectIdentifier = JsonConvert.DeserializeObject<MapObjectIdentifierJson>(contentIdentifierRaw.ToString()).ToNiceObject();
				}
				catch (Exception)
				{
					MapObjectIdentifier = contentIdentifier.ToMapObjectRef();	
				}

				
				// The changelog request needs MapObjectIdentifier.ContentId, so it only starts
				// once an identifier was resolved.
				if (MapObjectIdentifier != null)
				{
					LoadDataChangelog();
				}
			}
			
			if (Properties.TryGetValue("DataSourceReference", out object dataSourceIdentifierRaw))
			{
				DataSourceIdentifier = Guid.Parse(dataSourceIdentifierRaw.ToString());
			}

			if (Properties.TryGetValue("Source", out object sourceRaw))
			{
				Source = sourceRaw.ToString();
			}
		}

		/// <summary>
		/// Ideally a localized messed would be given by BE but BE does not know the resources that FE has and therefore
		/// cannot give a localized message based on those.
		/// </summary>
		private string ParseLocalizedMessage(object msg, Dictionary<string, object> props)
		{
			try
			{
				// The message text is read as JSON carrying sourceName and name; only name selects
				// the template.
				Msg msgObj = JsonConvert.DeserializeObject<Msg>(msg.ToString());
				if (msgObj.name == "NewUserRegisteredNotificationMessage")
				{
					// A missing userName key throws and is caught below, giving an empty message.
					string userName = props["userName"].ToString();
					return $"A new user registered to your organization. Username: {userName}.";
				}

				// Message names without a template yield an empty string.
				return "";
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return "";
			}
		}

		public void MarkRead()
		{
			IsRead = true;
		}
		
		private void LoadDataChangelog()
		{
			// Failed responses and empty results leave DataChangelog unchanged and raise no event.
			SessionManager.Instance.WebClient.GetDataChangelogForAsset(MapObjectIdentifier.ContentId, (HTTPRequest req, HTTPResponse res) =>
			{
				if (res.IsNonNullAndSuccess())
				{
					GetDataChangelogsForContentModel dataChangelogsForContentModel = JsonConvert.DeserializeObject<GetDataChangelogsForContentModel>(res.DataAsText);

					if (dataChangelogsForContentModel != null && dataChangelogsForContentModel.result.Length > 0)
					{
						// Only the first returned changelog is kept.
						DataChangelogDto dto = dataChangelogsForContentModel.result.First();
						DataChangelog = new DataChangelog(dto);
						
						OnGotDataChangelog?.Invoke();
					}
				}
			});
		}

		private struct Msg
		{
			public string sourceName;
			public string name;
		}
	}
}
