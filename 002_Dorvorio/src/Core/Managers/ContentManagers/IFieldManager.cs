using System.Collections.Generic;
using Dorvorio.Models.NPD.Fields;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// The fields' data.
    /// </summary>
    public interface IFieldManager
    {
        IList<IField> GetAllFields();
    }
}
