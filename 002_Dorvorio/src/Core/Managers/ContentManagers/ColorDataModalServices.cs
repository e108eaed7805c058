/*
 * Loads color definitions and color mappings from the cloud store, keeps ColorManager's preset
 * lists in step with them, and uploads, edits and deletes single colors and mappings. Construction
 * starts the chain: the ColorMap search rebuilds CustomColorMappings, then the ColorRGB search
 * merges eleven built-in colors and the cloud colors into per-type "Default" mappings, and
 * GotColorDataFromCosmos is raised after that. Every color, whether built-in, fetched or edited,
 * passes through AddColorMapping_Fallback, which creates or updates the "Default" mapping of the
 * color's Type and registers that mapping's id in ColorManager's default tables. Save, edit and
 * delete methods serialize to UTF-8 JSON and send it through the session's web client. They report
 * outcomes through the public Action fields, which are invoked null-conditionally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.Colors;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.Colors;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public class ColorDataModalServices : Singleton<ColorDataModalServices>
    {
        /// <summary>
        /// Starts both cloud searches when the instance is created and does not wait for them, so
        /// CustomColorMappings is empty and the presets lack cloud colors until the callbacks have
        /// run.
        /// </summary>
        public ColorDataModalServices()
        {
            CustomColorMappings = new();
            // Color values are fetched after the mapping search, so each color is folded into
            // mappings that already hold the cloud copies; if no mappings exist at all, the
            // search reports false and colors are still loaded.
            GetMappedColorFromCloud(onSuccess: (mapSuccess) =>
            {
                if (!mapSuccess)
                {
                    Debug.LogError("Failed to get Mapped Color from Cosmos");
                }

                GetCosmosColorData(onSuccess: (onSuccess) =>
                {
                    if (onSuccess)
                    {
                        // The preset mappings are refreshed again here, after the color search has
                        // created or updated the "Default" mappings; the earlier refresh inside
                        // GetMappedColorFromCloud runs only when mappings were found.
                        ColorManager.Instance.AddToPresetColorMapping();
                        GotColorDataFromCosmos?.Invoke();
                        Debug.Log("Color data loading process complete.");
                    }
                    else
                    {
                        Debug.LogError("Failed to get Color Data from Cosmos");
                    }
                });
            });
        }

        /// <summary>
        /// Raised only by the constructor's load chain; calling GetCosmosColorData directly does
        /// not raise it.
        /// </summary>
        public Action GotColorDataFromCosmos;
        /// <summary>
        /// Raised only when the upload succeeds; a failed save shows a popup instead.
        /// </summary>
        public Action OnColorRgbSaved;
        /// <summary>
        /// Raised after the deleted color has been dropped from PresetRGBColor and from its
        /// "Default" mapping.
        /// </summary>
        public Action OnColorRgbDeleted;
        
        /// <summary>
        /// Carries true when the upload succeeded and false otherwise; SaveColorMapping itself adds
        /// the mapping to no local list.
        /// </summary>
        public Action<bool> OnNewColorMappingAdded;
        /// <summary>
        /// Carries true when the edited mapping was written to the cloud and false otherwise.
        /// </summary>
        public Action<bool> OnColorMappingEdited;
        /// <summary>
        /// Rebuilt from the cloud by GetMappedColorFromCloud only when the search returns at least
        /// one mapping, and shrunk locally by DeleteColorMapping.
        /// </summary>
        public List<ColorMapping> CustomColorMappings { get; }

        public Dictionary<string, bool> ColorSectionOptionDrawerOpenState = new();
        /// <summary>
        /// EditColorMapping appends each mapping it sends before the request completes and whatever
        /// its result, so repeated edits of one mapping appear here more than once.
        /// </summary>
        public readonly List<ColorMapping> EditMapSectionMapping = new();

        /// <summary>
        /// On a failed or null response neither the built-in nor the cloud colors are added, and
        /// onSuccess receives false.
        /// </summary>
        public void GetCosmosColorData(Action<bool> onSuccess, bool isFromModal = false)
        {
            SearchFilterDto postBody = new SearchFilterDto(
                new QueryParameterDto[] { new QueryParameterDto("and", "ContentType", "=", "ColorRGB") }
            );

            SessionManager.Instance.WebClient.Search(postBody, (request, response) =>
            {
                if (response.IsNonNullAndSuccess())
                {
                    // The response wraps the items in a result field; that field is turned back
                    // into JSON text and parsed a second time as the color array.
                    var items = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(response.DataAsText).result;
                    var colorRGBs = JsonConvert.DeserializeObject<ColorRGB[]>(items.ToString());
                    // Built-in colors are added before the cloud colors, so for a shared Type and
                    // Name the library color is applied last and replaces the built-in entry in
                    // the "Default" mapping.
                    AddHardCodedPresetColorToMapping();
                    foreach (ColorRGB color in colorRGBs)
                    {
                        AddToColorMapping(color);
                        ColorManager.Instance.PresetRGBColor.Add(color);
                    }

                    onSuccess?.Invoke(true);
                }
                else
                {
                    Debug.LogError("GetCosmosColorData failed. " + response.FormatMessage());
                    onSuccess?.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Common entry point through which built-in colors, cloud colors and edited colors all
        /// reach the preset mappings.
        /// </summary>
        private void AddToColorMapping(ColorRGB color)
        {
            AddColorMapping_Fallback(color);
        }

        private void AddColorMapping_Fallback(ColorRGB color)
        {
            // The Type is compared ignoring case, so a color of Type "status" lands in the same
            // mapping as one of Type "Status"; the Name must equal "Default" exactly.
            ColorMapping defaultMapping =
                ColorManager.Instance.PresetColorMappings.FirstOrDefault(x =>
                    string.Equals(x.DataAttributeName, color.Type, StringComparison.OrdinalIgnoreCase) &&
                    x.Name == "Default");
            if (defaultMapping != null)
            {
                // The mapping stores only a reference to the color by its ContentId, not the RGB
                // value, under the color's Name.
                defaultMapping.AddUpdateMapping(color.Name, new ColorFromLibrary(color.ContentId));
                // Called with true for every color added, on both branches, so the attribute's
                // Default mapping setting is switched on each time.
                ColorManager.Instance.AddUpdateColorMappingSetting(defaultMapping.DataAttributeName,
                    defaultMapping.ContentId,
                    true);
                RegisterDefaultGuid(defaultMapping.DataAttributeName, defaultMapping.ContentId);
            }
            else
            {
                // First color of a Type: a fresh mapping with a new id is made, so later colors of
                // that Type take the branch above. Example: the first "Status" color creates the
                // mapping and the next "Status" color updates it.
                ColorMapping newColorMapping =
                    new ColorMapping(Guid.NewGuid(), "Default", string.Empty, color.Type);
                newColorMapping.AddUpdateMapping(color.Name, new ColorFromLibrary(color.ContentId));
                if (newColorMapping.Name == "Default")
                {
                    RegisterDefaultGuid(newColorMapping.DataAttributeName, newColorMapping.ContentId);
                }

                ColorManager.Instance.PresetColorMappings.Add(newColorMapping);
                ColorManager.Instance.AddUpdateColorMappingSetting(newColorMapping.DataAttributeName,
                    newColorMapping.ContentId, true);
            }
        }

        /// <summary>
        /// Makes the given mapping id the default for the attribute and marks that id active;
        /// calling it again with the same pair leaves both dictionaries as they were.
        /// </summary>
        private void RegisterDefaultGuid(string dataAttributeName, Guid contentId)
        {
            if (ColorManager.Instance.DefaultGuid.Keys.Contains(dataAttributeName, StringComparer.OrdinalIgnoreCase))
            {
                ColorManager.Instance.DefaultGuid[dataAttributeName] = contentId;
            }
            else
            {
                ColorManager.Instance.DefaultGuid.Add(dataAttributeName, contentId);
            }

            if (ColorManager.Instance.DefaultGuidActiveState.Keys.Contains(contentId))
            {
                ColorManager.Instance.DefaultGuidActiveState[contentId] = true;
            }
            else
            {
                ColorManager.Instance.DefaultGuidActiveState.Add(contentId, true);
            }
        }

        /// <summary>
        /// Builds the built-in colors from the three tables below, five, two and four entries,
        /// eleven in all, each under a freshly generated id, and feeds them through the same path
        /// and into the same PresetRGBColor list as cloud colors.
        /// </summary>
        private void AddHardCodedPresetColorToMapping()
        {
            List<ColorRGB> tempColorRGBs = new List<ColorRGB>();
           
            tempColorRGBs.AddRange(CurrentActivityStatusColors()
                .Select(keyVal => new ColorRGB(Guid.NewGuid(), "Status", keyVal.Key, keyVal.Value)).ToList());
            tempColorRGBs.AddRange(WellboreIsDrillingColors()
                .Select(keyVal => new ColorRGB(Guid.NewGuid(), "IsDrilling", keyVal.Key, keyVal.Value)));
            tempColorRGBs.AddRange(LicencePhase()
                .Select(keyVal => new ColorRGB(Guid.NewGuid(), "Phase", keyVal.Key, keyVal.Value)));
            foreach (ColorRGB color in tempColorRGBs)
            {
                AddToColorMapping(color);
                ColorManager.Instance.PresetRGBColor.Add(color);
            }
        }

        /// <summary>
        /// Keys are lowercase value strings; "producing" and "active" share green, while "shut
        /// down" and "inactive" share red.
        /// </summary>
        private Dictionary<string, RGB> CurrentActivityStatusColors()
        {
            return new Dictionary<string, RGB>()
            {
                { "approved for production", ColorTools.ToRbg(Color.yellow) },
                { "producing", ColorTools.ToRbg(Color.green) },
                { "shut down", ColorTools.ToRbg(Color.red) },
                { "active", ColorTools.ToRbg(Color.green) },
                { "inactive", ColorTools.ToRbg(Color.red) },
            };
        }

        /// <summary>
        /// Keys are the text forms "true" and "false"; false maps to Unity's fully transparent
        /// Color.clear.
        /// </summary>
        private Dictionary<string, RGB> WellboreIsDrillingColors()
        {
            return new Dictionary<string, RGB>()
            {
                { "true", ColorTools.ToRbg(Color.yellow) },
                { "false", ColorTools.ToRbg(Color.clear) },
            };
        }

        /// <summary>
        /// Each extended phase reuses the color of its base phase.
        /// </summary>
        private Dictionary<string, RGB> LicencePhase()
        {
            return new Dictionary<string, RGB>()
            {
                { "production", ColorTools.ToRbg(Color.green) },
                { "production extended", ColorTools.ToRbg(Color.green) },
                { "initial", ColorTools.ToRbg(Color.yellow) },
                { "initial extended", ColorTools.ToRbg(Color.yellow) },
            };
        }

        #region ColorRGB

        public void SaveColorRgb(ColorRGB newColorRgb)
        {
            // The color goes to the cloud only; this method adds it to neither PresetRGBColor nor
            // any mapping.
            string jsonString = JsonConvert.SerializeObject(newColorRgb);
            byte[] bytes = Encoding.UTF8.GetBytes(jsonString);

            SessionManager.Instance.WebClient.CreateAndAddToCosmos(newColorRgb.ContentId,
                newColorRgb.ContentType,
                bytes,
                FileNameConstants.ColorRgbFileName,
                (request, response) =>
                {
                    if (response.IsNonNullAndSuccess())
                    {
                        Debug.Log("New color Rgb saved Successfully");
                        OnColorRgbSaved?.Invoke();
                    }
                    else
                    {
                        // Every failed response, whatever its cause, shows this permission message
                        // naming the color's Type; the response's own message goes only to the
                        // log.
                        var message =
                            $"The RGB color was not saved because you do not have permission to modify this color standard ({newColorRgb.Type}).";
                        UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(message);
                        Debug.LogError("Color Rgb was not saved with error message: " +
                                       response.FormatMessage());
                    }
                });
        }

        public void EditColorRgb(ColorRGB editColorRgb)
        {
            // The local "Default" mapping is updated before the upload, so the change shows at
            // once; the upload writes the file of an existing item, and OnEditedRgb only logs the
            // result without raising any event.
            AddToColorMapping(editColorRgb);
            string jsonString = JsonConvert.SerializeObject(editColorRgb);
            byte[] bytes = Encoding.UTF8.GetBytes(jsonString);

            SessionManager.Instance.WebClient.AddToCosmos(editColorRgb.ContentId, FileNameConstants.ColorRgbFileName,
                bytes, OnEditedRgb);
        }

        private void OnEditedRgb(HTTPRequest request, HTTPResponse response)
        {
            if (response.IsNonNullAndSuccess())
            {
                Debug.Log("Color Rgb Updated Successfully");
                return;
            }

            Debug.LogError("Color Rgb was not able to update with error message: " + response.FormatMessage());
        }

        public void DeleteRgb(ColorRGB deleteColorRgb)
        {
            // Local state is changed only after the cloud delete succeeds; on failure the color
            // stays in PresetRGBColor and in its mapping.
            SessionManager.Instance.WebClient.DeleteCosmosItem(
                deleteColorRgb.ContentId,
                deleteColorRgb.ContentType,
                FileNameConstants.ColorRgbFileName,
                (request, response) =>
                {
                    if (response.IsNonNullAndSuccess())
                    {
                        // Matching entries are copied to a list first so PresetRGBColor can be
                        // modified while going through them; every entry with the id is removed,
                        // not just the first.
                        var colorSectionRgb = ColorManager.Instance.PresetRGBColor
                            .Where(item => object.Equals(item.ContentId, deleteColorRgb.ContentId))
                            .ToList();
                        foreach (var item in colorSectionRgb)
                        {
                            ColorManager.Instance.PresetRGBColor.Remove(item);
                        }

                        if (colorSectionRgb.Any())
                        {
                            // The "Default" mapping of the color's Type is looked up
                            // case-insensitively, matching how colors are filed into it.
                            var colorMapping = ColorManager.Instance.PresetColorMappings.FirstOrDefault(item =>
                                string.Equals(item.DataAttributeName, colorSectionRgb.First().Type,
                                    StringComparison.OrdinalIgnoreCase) && item.Name == "Default");
                            // The Type comes from the stored copy while the Name comes from the
                            // argument; nothing is removed when no "Default" mapping exists for
                            // that Type.
                            colorMapping?.RemoveMapping(deleteColorRgb.Name);
                        }

                        OnDeletedRgb(request, response);
                    }
                    else
                    {
                        var message =
                            $"The RGB color was not deleted because you do not have permission to modify this color standard ";
                        UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(message);
                        Debug.LogError("Color Rgb was not deleted with error message: " + response.FormatMessage());
                    }
                });
        }

        /// <summary>
        /// Shared tail of a successful delete; the null-conditional reads keep the log line from
        /// throwing if it is ever given a null response.
        /// </summary>
        private void OnDeletedRgb(HTTPRequest request, HTTPResponse response)
        {
            OnColorRgbDeleted?.Invoke();
            Debug.Log($"ColorMap Cosmos Item deleted with a result of {response?.StatusCode}: {response?.Message}");
        }

        #endregion

        #region ColorMapping

        /// <summary>
        /// This function saves a new color map to the cloud with using the webclient class
        /// </summary>
        public void SaveColorMapping(ColorMapping newColorMap)
        {
            // Listeners learn the outcome only through OnNewColorMappingAdded, raised by OnSaved.
            var jsonString = JsonConvert.SerializeObject(newColorMap);
            var bytes = Encoding.UTF8.GetBytes(jsonString);

            SessionManager.Instance.WebClient.CreateAndAddToCosmos(newColorMap.ContentId, newColorMap.ContentType, bytes,
                FileNameConstants.ColorMappingFileName, OnSaved);
        }

        private void OnSaved(HTTPRequest request, HTTPResponse response)
        {
            if (response.IsNonNullAndSuccess())
            {
                Debug.Log("New color map saved Successfully");
                OnNewColorMappingAdded?.Invoke(true);
                return;
            }

            Debug.LogError("Color map was not saved with error message: " + response.FormatMessage());
            OnNewColorMappingAdded?.Invoke(false);
        }


        /// <summary>
        /// This function takes in the color map and updates the color map in the cloud
        /// </summary>
        public void EditColorMapping(ColorMapping editColorMap)
        {
            var jsonString = JsonConvert.SerializeObject(editColorMap);
            var bytes = Encoding.UTF8.GetBytes(jsonString);
            EditMapSectionMapping.Add(editColorMap);
            SessionManager.Instance.WebClient.AddToCosmos(editColorMap.ContentId, FileNameConstants.ColorMappingFileName,
                bytes, OnEdited);
        }

        private void OnEdited(HTTPRequest request, HTTPResponse response)
        {
            if (response.IsNonNullAndSuccess())
            {
                OnColorMappingEdited?.Invoke(true);
                Debug.Log("Color map updated Successfully");
                return;
            }

            OnColorMappingEdited?.Invoke(false);
            Debug.LogError("Color map was not able to update with error message: " + response.FormatMessage());
        }

        /// <summary>
        /// Removes the mapping from local state first and only then asks the cloud to delete it;
        /// OnDeleted only logs, so the local removal stands whatever the cloud returns.
        /// </summary>
        public void DeleteColorMapping(ColorMapping deleteColorMap)
        {
            // Remove the ColorMapping from the preset and custom mappings.
            ColorManager.Instance.PresetColorMappings.Remove(deleteColorMap);
            CustomColorMappings.Remove(deleteColorMap);

            // Remove the colorMapping settings for the deleted ColorMapping.
            var localColorMapping = ColorManager.Instance.ColorMappingLocalSetting.FirstOrDefault(
                item => string.Equals(item.SectionName, deleteColorMap.DataAttributeName));

            if (localColorMapping != null && localColorMapping.ColorSectionLocalUserSetting.ContainsKey(deleteColorMap
                    .ContentId))
            {
                localColorMapping.ColorSectionLocalUserSetting.Remove(deleteColorMap.ContentId);
            }

            // Called whether or not a section setting was found and changed, passing the mapping's
            // attribute name.
            ColorManager.Instance.AddUpdateColorMappingUserSetting(deleteColorMap.DataAttributeName);

            SessionManager.Instance.WebClient.DeleteCosmosItem(
                deleteColorMap.ContentId,
                deleteColorMap.ContentType,
                FileNameConstants.ColorMappingFileName,
                OnDeleted);
        }

        private void OnDeleted(HTTPRequest req, HTTPResponse res)
        {
            Debug.Log($"ColorMap Cosmos Item deleted with a result of {res?.StatusCode}: {res?.Message}");
        }

        #endregion

        #region MappedColor

        /// <summary>
        /// Turns each stored mapping record into a ColorMapping and rebuilds CustomColorMappings;
        /// onSuccess gets false both for a failed response and for an empty result.
        /// </summary>
        public void GetMappedColorFromCloud(Action<bool> onSuccess)
        {
            SearchFilterDto postBody = new SearchFilterDto(
                new QueryParameterDto[] { new QueryParameterDto("and", "ContentType", "=", "ColorMap") }
            );

            SessionManager.Instance.WebClient.Search(postBody, (request, response) =>
            {
                if (response.IsNonNullAndSuccess())
                {
                    var dataString = JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(response.DataAsText)
                        .result.ToString();
                    var listColorMapping = JsonConvert.DeserializeObject<List<ColorMappingDto>>(dataString);
                    // An empty or null result is treated as failure; the constructor still
                    // loads colors.
                    if (listColorMapping != null && listColorMapping.Any())
                    {
                        // Cleared only once at least one mapping has arrived, so an empty result
                        // keeps the mappings already held.
                        CustomColorMappings.Clear();
                        
                        foreach (var colorMap in listColorMapping)
                        {
                            ColorMapping customMap =
                                new ColorMapping(colorMap.ContentId, colorMap.Name, colorMap.DataType,
                                    colorMap.DataAttributeName);
                            foreach (KeyValuePair<string, MappedColorDto> color in colorMap.MappedValues)
                            {
                                // A value without a color refers to a library color by ContentId;
                                // a value with a color keeps the picked color alongside its
                                // ContentId. Example: a value holding only a ContentId becomes a
                                // ColorFromLibrary.
                                if (!color.Value.Color.HasValue)
                                {
                                    customMap.MappedValues.Add(color.Key,
                                        new ColorFromLibrary(color.Value.ContentId));
                                }
                                else
                                {
                                    customMap.MappedValues.Add(color.Key, new ColorFromColorPicker(color.Value.ContentId,
                                        color.Value.Color.GetValueOrDefault()));
                                }
                            }

                            // Because the list was cleared above, this only skips a mapping equal,
                            // by ColorMapping's own equality, to one earlier in the same result.
                            if (!CustomColorMappings.Contains(customMap))
                            {
                                CustomColorMappings.Add(customMap);
                            }
                        }
                        
                        // Runs after CustomColorMappings is rebuilt, so the refresh sees the cloud
                        // mappings.
                        ColorManager.Instance.AddToPresetColorMapping();
                        onSuccess?.Invoke(true);
                    }
                    else
                    {
                        Debug.Log("No Colors available");
                        onSuccess?.Invoke(false);
                    }
                }
                else
                {
                    // This branch handles every unsuccessful response, not only a null one.
                    Debug.LogError("The response for the mapped color is null");
                    onSuccess?.Invoke(false);
                }
            });
        }

        #endregion
    }
}
