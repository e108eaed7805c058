namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// A user setting as kept in the content store: a content item of the UserSetting content
    /// type, found by the name of the setting it holds; the values live in the item's file.
    /// </summary>
    public class DorvorioUserSettingContent
    {
        public string SettingName { get; set; }
    }
}
