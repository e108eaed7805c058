using Dorvorio.Pres.Theme;
using Tacticsoft;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// Cell base class. InitBase runs once when a cell is created, and Init runs every time it is
    /// bound to a row.
    /// </summary>
    public abstract class TableViewRow<TItem> : TableViewCell 
    {
        /// <summary>
        /// The cell's rect transform.
        /// </summary>
        public RectTransform RectTr => (RectTransform)transform;

        public virtual void InitBase()
        {
        }

        /// <summary>
        /// Clears the cell when it goes back to its pool.
        /// </summary>
        public virtual void OnPooled()
        {
        }
        
        public abstract void Init(TItem data);
        public abstract void SetTheme(IUiStyle style);
    }
}
