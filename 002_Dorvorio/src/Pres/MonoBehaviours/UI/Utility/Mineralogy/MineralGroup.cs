using System.Linq;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy
{
    /// <summary>
    /// A mineral standing for several minerals. Its children get this group as their Parent.
    /// </summary>
    public class MineralGroup : Mineral
    {
        /// <summary>The minerals of the group, in the given order.</summary>
        public Mineral[] Children { get; }

        /// <summary>Always true.</summary>
        public override bool IsGroup => true;

        /// <summary>
        /// A group named and coloured after its leading mineral; the members list the contents
        /// (the leading mineral is listed again there when it belongs to the group).
        /// </summary>
        public MineralGroup(Mineral main, params Mineral[] children)
            : this(main.Symbol, main.Name, children, main.Color)
        {
        }

        /// <summary>A named group with its own colour.</summary>
        public MineralGroup(string name, Mineral[] children, Color color)
            : this(string.Empty, name, children, color)
        {
        }

        private MineralGroup(string symbol, string name, Mineral[] children, Color color)
            : base(symbol, name, color)
        {
            Children = children?.Where(c => c != null).ToArray() ?? new Mineral[0];
            foreach (var child in Children)
            {
                child.Parent = this;
            }
        }
    }
}
