// Stand-in for SLS Widgets Table's MakeDefaults (the package's one-call setup of table defaults), written from this project's call.
namespace SLS.Widgets.Table
{
    /// <summary>Sets the package's table defaults.</summary>
    public static class MakeDefaults
    {
        /// <summary>This stand-in's tables carry their defaults in their own fields, so there is nothing left to set.</summary>
        public static void Set()
        {
        }
    }
}
