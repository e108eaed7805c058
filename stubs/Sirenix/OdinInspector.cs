// Stand-in for Odin Inspector and Serializer (Sirenix.OdinInspector, Sirenix.Utilities), written from this project's calls.
using System;

namespace Sirenix.OdinInspector
{
    /// <summary>Shows a title above the member in the inspector.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TitleAttribute : Attribute
    {
        /// <summary>The title.</summary>
        public string Title { get; }

        /// <summary>Creates the attribute.</summary>
        public TitleAttribute(string title)
        {
            Title = title;
        }
    }

    /// <summary>Shows a member in the inspector that Unity does not serialize.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute
    {
    }
}
