/*
 * Enumerates resource classes. Each member carries its serialized name through EnumMember and its
 * class label, such as 0+1 or 4-7, through Description.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dorvorio.Shared.Models.ProductionProfiles;

public enum ResourceClass
{
    /// <summary>
    /// Unknown is 0, the default of an unset field, and Zero is 1, so a default value never reads
    /// as class 0.
    /// </summary>
    [EnumMember(Value = "Unknown"), Description("Unknown resource class")]
    Unknown = 0,

    [EnumMember(Value = "Zero"), Description("0")]
    Zero = 1,

    /// <summary>
    /// Each single class is stored as its number times ten, and combined ranges sit between them:
    /// 0+1 is 5, 0-3 is 6, 4-5 is 45 and 4-7 is 47. Sorting by these integers therefore puts
    /// FourToSeven (47) between Four (40) and Five (50).
    /// </summary>
    [EnumMember(Value = "ZeroPlusOne"), Description("0+1")]
    ZeroPlusOne = 5,

    [EnumMember(Value = "ZeroToThree"), Description("0-3")]
    ZeroToThree = 6,

    [EnumMember(Value = "One"), Description("1")]
    One = 10,

    [EnumMember(Value = "Two"), Description("2")]
    Two = 20,

    [EnumMember(Value = "Three"), Description("3")]
    Three = 30,

    [EnumMember(Value = "Four"), Description("4")]
    Four = 40,

    [EnumMember(Value = "FourToFive"), Description("4-5")]
    FourToFive = 45,

    [EnumMember(Value = "FourToSeven"), Description("4-7")]
    FourToSeven = 47,

    [EnumMember(Value = "Five"), Description("5")]
    Five = 50,

    [EnumMember(Value = "Six"), Description("6")]
    Six = 60,

    [EnumMember(Value = "Seven"), Description("7")]
    Seven = 70,

    [EnumMember(Value = "Eight"), Description("8")]
    Eight = 80,

    [EnumMember(Value = "Nine"), Description("9")]
    Nine = 90,
}
