/*
 * Enumerates project categories for production profiles. EnumMember gives each member its
 * serialized text and Description gives it a readable label.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public enum ProjectCategory
{
    /// <summary>
    /// Unknown is zero, so an unset field of this type reads as Unknown.
    /// </summary>
    [EnumMember(Value = "Unknown"), Description("Unknown project category")]
    Unknown,

    [EnumMember(Value = "A"), Description("Additional (measures leading to improved recovery of petroleum from a deposit)")]
    A,

    [EnumMember(Value = "F"), Description("First (development of new discoveries and deposits)")]
    F,
}
