/*
 * At start, sends an int through a new Manager, which calls back into this component's OnMessage,
 * which logs a warning. The second method only spells out concrete generic calls of OnMessage and
 * SendMessage for int and the axis-graph series and point types.
 */
using UnityEngine;

namespace Dorvorio.Utils
{
    public class AOTResolver : MonoBehaviour, IReceiver
    {
        void Start()
        {
            var manager = new Manager();
            // Manager calls OnMessage<int> on this component, so Start logs exactly one warning.
            manager.SendMessage(this, 0);
        }
        
        public void OnMessage<T>(T value)
        {
            Debug.LogWarning(string.Format("AOTResolver initialized", value));
        }
        
        /// <summary>
        /// Exists to name these concrete type arguments and is not meant to run, as its final throw
        /// states.
        /// </summary>
        public void UsedOnlyForAOTCodeGeneration()
        {
            OnMessage<int>(0);
            OnMessage(new Dorvorio.Shared.Models.Internal.InfoPanels.SerializableAxisGraphModel.SeriesModelJson("", new Shared.Models.Internal.Colors.RGB(), new Shared.Models.Internal.InfoPanels.SerializableAxisGraphModel.PointJson[0]));
            OnMessage(new Dorvorio.Shared.Models.Internal.InfoPanels.SerializableAxisGraphModel.PointJson(new Shared.Models.Internal.InfoPanels.Vector2Json(0, 0), "", new Shared.Models.Internal.Colors.RGB()));
            
            new Manager().SendMessage(null, 0);
            new Manager().SendMessage(null, new Dorvorio.Shared.Models.Internal.InfoPanels.SerializableAxisGraphModel.SeriesModelJson("", new Shared.Models.Internal.Colors.RGB(), new Shared.Models.Internal.InfoPanels.SerializableAxisGraphModel.PointJson[0]));
            new Manager().SendMessage(null, new Dorvorio.Shared.Models.Internal.InfoPanels.SerializableAxisGraphModel.PointJson(new Shared.Models.Internal.InfoPanels.Vector2Json(0, 0), "", new Shared.Models.Internal.Colors.RGB()));

            throw new System.InvalidOperationException("This method is used for AOT code generation only. Do not call it at runtime.");
        }
    }
}
