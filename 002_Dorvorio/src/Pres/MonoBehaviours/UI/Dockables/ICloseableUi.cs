/*
 * A panel with a settable closed flag and a call to open or close it.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    public interface ICloseableUi
    {
        bool IsClosed { get; set; }

        void SetPanelOpen(bool open);
    }
}
