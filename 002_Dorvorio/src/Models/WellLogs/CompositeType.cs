/*
 * A serializable choice of single or combo; Single is the default.
 */
using System;

namespace Dorvorio.Models.WellLogs
{
    [Serializable] 
    public enum CompositeType
    {
        Single,
        Combo
    }
}
