namespace Dorvorio.Shared.Models.Generic.AuditInfo
{
    /// <summary>
    /// An item that keeps who created and last changed it.
    /// </summary>
    public interface IAuditable
    {
        AuditInfo AuditInfo { get; }
    }
}
