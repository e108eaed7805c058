/*
 * A table view cell whose reuse identifier is the identifier string set on the component, empty by
 * default.
 */
using Tacticsoft;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public class GenericTagListContent : TableViewCell
    {
        [SerializeField]
        private string _identifier = string.Empty;
        private string Identifier => _identifier;

        public override string reuseIdentifier => Identifier;
    }
}
