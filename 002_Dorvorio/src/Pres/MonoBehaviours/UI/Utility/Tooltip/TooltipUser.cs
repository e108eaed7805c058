/*
 * Acts as a handle to one pushed tooltip state, and Kill removes that state from the shared
 * tooltip stack.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip
{
	public class TooltipUser
	{
		public readonly TooltipState State;

		public TooltipUser(TooltipState state)
		{
			State = state;
		}

		public void Kill() => Tooltip.KillState(this);
	}
}
