namespace Dorvorio.Shared.Models.Generic.Assets.Ownership
{
    /// <summary>
    /// An asset's ownership (licensees and shares). Only the type name is here, so the API
    /// client's ownership calls compile; the full model (constructor, licensees, parent set) is
    /// the shared models' to write, and this file is to be folded into it.
    /// </summary>
    public partial class AssetOwnership
    {
    }
}
