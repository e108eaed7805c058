/*
 * Root of the tab views; it holds the view model passed at construction so subclasses can read it.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public abstract class View<TViewModel>
    {
        protected TViewModel ViewModel { get; }

        protected View(TViewModel viewModel)
        {
            ViewModel = viewModel;
        }
    }
}
