/*
 * Base for view models tied to one map object; Name and DataType read that object on every access,
 * so they follow its current values and throw NullReferenceException if it was null.
 */
using Dorvorio.Pres.MapObjects;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public abstract class InfoPanelViewModel<TMapObject> where TMapObject : MapObject
    {
        public readonly TMapObject MapObject;
        public string Name => MapObject.Name;

        public DataType DataType => MapObject.DataType;


        protected InfoPanelViewModel(TMapObject mapObject)
        {
            MapObject = mapObject;
        }
    }
}
