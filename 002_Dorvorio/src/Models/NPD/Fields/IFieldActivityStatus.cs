/*
 * One dated status period of a field; the type compares itself with others, so it can be sorted.
 */
using System;

namespace Dorvorio.Models.NPD.Fields
{
    public interface IFieldActivityStatus : IComparable<IFieldActivityStatus>
    {
        string FieldName { get; }
        DateTime FromDate { get; }
        DateTime ToDate { get; }
        string Status { get; }
        DateTime DateUpdated { get; }
        DateTime DateSyncedNpd { get; }
    }
}
