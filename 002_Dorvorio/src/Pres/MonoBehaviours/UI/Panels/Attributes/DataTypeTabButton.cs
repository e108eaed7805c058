using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Attributes
{
    /// <summary>
    /// The tab button of one data type's tab in the attribute table; each tab's data keeps its
    /// button.
    /// </summary>
    public class DataTypeTabButton : MonoBehaviour
    {
    }
}
