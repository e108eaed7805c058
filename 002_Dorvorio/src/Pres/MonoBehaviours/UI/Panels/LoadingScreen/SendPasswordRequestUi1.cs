namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LoadingScreen
{
    /// <summary>
    /// The login canvas's reset-password page. It is the same page as SendPasswordRequestUi (tenant
    /// lookup from the e-mail, then the web-based admin page); only the component name differs.
    /// </summary>
    public class SendPasswordRequestUi1 : SendPasswordRequestUi
    {
    }
}
