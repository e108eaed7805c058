/*
 * Runs a document-import modal. A file source is loaded as attachments and its features appear in
 * a preview list. The user then picks an asset, and every included document is uploaded to it one
 * at a time. Init wires the list, search, file, create and home controls and the ImportState
 * watcher into the base flow. ImportState then decides which tabs are interactive, whether the
 * create button shows and how large the preview is. SaveAndDrawContent seeds a queue that
 * ProcessQueue drains through chained callbacks, counting failures in a shared field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Import;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.DocumentImport
{
	public class DocumentImportUi : BaseImportUi
	{
		protected override float FeaturePreviewSmallSize => 200;
		protected override float FeaturePreviewEditableSize => 200;

		protected override DataType[] AvailableDataTypes
		{
			get
			{
				return new[]
				{
					DataType.Document
				};
			}
		}

		/// <summary>
		/// Indices are positions in Tabs: 0 import, 1 assign-to-asset, 2 summary. The value -1
		/// marks a step this import has no tab for.
		/// </summary>
		protected override int FileTabIndex => 0;
		protected override int AttributesTabIndex => -1;
		protected override int ProfileTabIndex => -1;
		protected override int AssignAssetTabIndex => 1;
		protected override int LayerTabIndex => -1;
		protected override int UploadTabIndex => 2;

		/// <summary>
		/// Counts failed uploads in the current run. SaveAndDrawContent zeroes it before the queue
		/// starts, and ProcessQueue reads it once the queue is empty.
		/// </summary>
		private int _failedUploadCount;

		public override string DocumentationUrl
		{
			get { return "https://docs.example/wiki/spaces/ESD/pages/183336963/How+to+import+documents"; }
		}

		/// <summary>
		/// A new dictionary is built on each access. Its entry order lines up with the tab index
		/// properties above.
		/// </summary>
		protected override Dictionary<Button, RectTransform> Tabs
		{
			get
			{
				return new Dictionary<Button, RectTransform>()
				{
					{ _importModalContent.ImportTabButton, _importModalContent.ImportContent },
					{ _importModalContent.AssignToAssetTabButton, _importModalContent.AssignAssetContent },
					{ _importModalContent.SummaryTabButton, _importModalContent.SummaryContent },
				};
			}
		}

		/// <summary>
		/// ClearAndReset runs last, after every handler is attached, so the modal opens from a
		/// cleared state. The search field searches when editing ends rather than on every
		/// keystroke.
		/// </summary>
		public void Init()
		{
			_importModalContent.ImportFileButton.interactable = true;
			_importModalContent.UtmInputFader.HiddenAlpha = 0.5f;
			BaseInit();
			InitializeMapObjectList();

			_importModalContent.MapObjectList.OnSelectionChanged += MapObjectListAssetSelected;

			_importModalContent.ClearSearchButton.onClick.AddListener(ClearSearchForAsset);
			ImportState.OnValueChanged += SyncState;
			_importModalContent.ImportFileButton.onClick.AddListener(ImportFile);
			_importModalContent.CreateButton.onClick.AddListener(SaveAndDrawContent);
			_importModalContent.GeometryTypeText.gameObject.SetActive(false);
			_importModalContent.ItemInputFieldSearch.onEndEdit.AddListener(text => SearchForAsset(text, true, null));
			_importModalContent.HomeButton.onClick.AddListener(ImportModal.SetStartPage);
			FeatureImportModel.OnAnyIncludeChanged += RefreshObjectCountVisuals;
			ClearAndReset();
		}

		protected override void ImportFile()
		{
			base.ImportFile();
			// Only file sources are imported here, as attachments; other sources get just the base
			// behaviour.
			if (ImportSource is ImportFileSource source)
			{
				source.Import(ImportFileType.Attachment);
			}
		}

		protected override void ChangeTextImportFileButton()
		{
			_importModalContent.ImportFileButton.GetComponentInChildren<TMPro.TMP_Text>().text =
				"Import file(s)\n(documents, data, images)";
		}

		protected override void InitImportObject()
		{
			if (ImportSource is ImportFileSource source)
			{
				source.InitializeDocumentDefaultData();
				// An unreadable file shows an error and returns before any model is built, so no
				// preview is drawn.
				if (!source.FileValidity.IsValid)
				{
					ShowErrorMessage("Failed to open the file. Please make sure the file contains data and is not open in another program.");
					source.FileValidity.IsValid = false;
					return;
				}
			}

			_importModel = new FeatureCollectionImportModel(ImportSource.Data);

			DrawObjectPreview(false);
		}

		public override void OpenAndInitFileImport(MapObject mapObject = null)
		{
			ImportType = ImportType.File;
			// The mapObject argument is not forwarded; the base always receives null.
			base.OpenAndInitFileImport(null);
			_importModalContent.ImportFileButton.interactable = true;
			_importModalContent.LoadingBar.gameObject.SetActive(false);
			_importModalContent.ErrorTextTmp.gameObject.SetActive(false);
		}

		public override void Reset()
		{
			ClearAndReset();
		}

		protected override void ValidateTabs()
		{
			var assignValid = ValidateFileImport();
			// This relies on State being ordered, so every state from Uploading onward unlocks the
			// upload tab.
			var uploadValid = ImportState.Value >= State.Uploading;
			_tabIndexValidationPairs = new List<(int, bool)>
			{
				(FileTabIndex, true),
				(AssignAssetTabIndex, assignValid),
				(UploadTabIndex, uploadValid)
			};
			// Entries with index -1 are skipped, because those steps have no tab.
			foreach (var pair in _tabIndexValidationPairs)
			{
				if (pair.Item1 != -1)
				{
					SetTabInteractive(pair.Item1, pair.Item2);
				}
			}
			// Re-applies the active tab after interactivity changes.
			SetTab(ActiveTabIndex);
		}

		protected override void RefreshCreateButtonEnabled()
		{
			_importModalContent.SidePanel.gameObject.SetActive(ImportState.Value >= State.ImportDataValid);
			// With three tabs, Length - 2 is 1, the assign tab. Create shows only there, and only
			// while the state is AssetValid.
			_importModalContent.CreateButton.gameObject.SetActive(
				ActiveTabIndex == TabButtons.Length - 2 && ImportState.Value == State.AssetValid);
		}

		public override void SetTheme(IUiStyle style)
		{
			base.SetTheme(style);
			_importModalContent.ListBackground.color = style.UiLight;
			_importModalContent.ItemInputFieldSearch.StyleInputField(style, false);
		}

		protected override void ApplyAttributesMapping()
		{
			// Do nothing
		}

		protected override void DrawAttributeMap(FeatureCollectionImportModel importObject, List<GeoJSON.Net.Feature.Feature> features,
			string[] importedKeys, string[] availableKeys)
		{
			// Each imported key found among the available keys is mapped to itself. For example,
			// imported [Path, Name, X] with available [Name, Path] maps Path and Name; X is
			// dropped.
			var validImportedKeys = importedKeys.Where(x => KeyExists(x, availableKeys)).ToList();
			var unmatchedKeys = availableKeys.ToList();
			foreach (var key in validImportedKeys)
			{
				importObject.MapAttributes(key, key);
				if (unmatchedKeys.Contains(key))
				{
					unmatchedKeys.Remove(key);
				}
			}
		}

		protected override void SaveAndDrawContent()
		{
			InitializeLayerInputButton();
			SetTab(UploadTabIndex);
			ImportState.Value = State.Uploading;
			DrawObjectPreview(true);
			// Only features whose Include flag is set are uploaded.
			var documents = _importModalContent.FeaturePreviewLayout.GetFeatureImportModels().Where(x => x.Include)
				.ToList();
			_importModalContent.SuccessCountText.transform.parent.gameObject.SetActive(true);
			_importModalContent.DataSourceIcon.gameObject.SetActive(false);
			_importModalContent.SuccessCountText.text = $"Uploading {documents.Count} documents";
			_importModalContent.ProfileInfoHeader.gameObject.SetActive(false);
			// Each upload callback dequeues the next item, so exactly one upload is in flight at a
			// time.
			var queue = new Queue<FeatureImportModel>(documents);
			_failedUploadCount = 0;
			ProcessQueue(queue);
		}

		private void ProcessQueue(Queue<FeatureImportModel> queue)
		{
			if (queue.Count > 0)
			{
				var documentFeature = queue.Dequeue();
				// The file path comes from the feature's "Path" property. If that property is
				// missing, an empty string is passed to the upload.
				var filePath = documentFeature.Feature.Properties.TryGetValue("Path", out var path)
					? path.ToString()
					: string.Empty;
				Singleton<ContentManager>.Instance.UploadFileViaImportModal(filePath, AssetSelected,
					(req, res) =>
					{
						if (res.IsSuccess)
						{
							// Both branches mark the feature loaded, so the preview shows it
							// finished whatever the outcome; only failures are counted.
							documentFeature.FeatureLoaded.Set(true);
							Debug.Log("Successfully uploaded the file " + Path.GetFileName(filePath));
						}
						else
						{
							documentFeature.FeatureLoaded.Set(true);
							_failedUploadCount++;
							Debug.LogError("Failed to upload the file " + Path.GetFileName(filePath) + " " + res.FormatMessage());
						}

						ProcessQueue(queue);
					});
				return;
			}

			// The state becomes UploadSuccessful even when some uploads failed. With zero
			// documents, this is reached at once and reports full success.
			ImportState.Value = State.UploadSuccessful;
			ValidateTabs();
			// The text reports how many uploads failed, if any.
			_importModalContent.SuccessCountText.text = _failedUploadCount > 0
				? $"Failed to upload {_failedUploadCount} document(s)."
				: $"Successfully uploaded all the documents.";
			UpdateAssetSummaryUi(AssetSelected);
			// This is the index of the last key, Count - 1, which is the summary tab (2).
			var lastTabIndex = Tabs.Keys.ToList().IndexOf(Tabs.Keys.Last());
			SetTab(lastTabIndex);
		}

		protected override void ClearAttributeMap()
		{
			// Do nothing
		}

		/// <summary>
		/// Uploading and every later state map to Uploading, AssetValid maps to Editable, and all
		/// other states map to None.
		/// </summary>
		protected override PreviewState GetState()
		{
			if (ImportState.Value >= State.Uploading)
				return PreviewState.Uploading;
			if (ImportState.Value == State.AssetValid)
				return PreviewState.Editable;

			return PreviewState.None;
		}

		/// <summary>
		/// The checks run in order. Below ImportDataValid the preview is hidden. Because
		/// AvailableDataTypes always holds Document, ImportDataValid and AssetValid both return
		/// 200. Next, the summary tab gives full size, and only then does the state decide. For
		/// example, Uploading on tab 1 falls through to the state switch and gets full size.
		/// </summary>
		protected override float GetSize(PreviewState state)
		{
			// Hidden
			if (ImportState.Value < State.ImportDataValid)
				return 0;

			// Editable
			if (AvailableDataTypes.Contains(DataType.Document))
			{
				switch (ImportState.Value)
				{

					case State.ImportDataValid:
					case State.AssetValid:
						return FeaturePreviewEditableSize;
				}
			}

			// Full
			if (ActiveTabIndex == 2)
			{
				return FeaturePreviewFullSize;
			}

			switch (state)
			{
				case PreviewState.None:
					return 0;
				case PreviewState.Small:
					return FeaturePreviewSmallSize;
				case PreviewState.Editable:
					return FeaturePreviewEditableSize;
				case PreviewState.Uploading:
					return FeaturePreviewFullSize;
				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}
	}
}
