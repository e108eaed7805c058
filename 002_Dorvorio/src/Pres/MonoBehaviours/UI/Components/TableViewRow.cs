using Dorvorio.Pres.Theme;
using Tacticsoft;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// Cell base class. InitBase runs once when a cell is created, and Init runs every time it is
    /// bound to a row.
    /// </summary>
    public abstract class TableViewRow<TItem> : TableViewCell 
    {
        public virtual void InitBase()
        {
        }
        
        public abstract void Init(TItem data);
        public abstract void SetTheme(IUiStyle style);

        /// <summary>
        /// Runs when the row goes back to its pool; rows reset their state here.
        /// </summary>
        public virtual void OnPooled()
        {
        }
    }
}
