// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
namespace UnityEngine.UI
{
    /// <summary>
    /// A component that gives min, preferred and flexible sizes to the layout.
    /// </summary>
    public interface ILayoutElement
    {
        /// <summary>Computes the horizontal sizes.</summary>
        void CalculateLayoutInputHorizontal();

        /// <summary>Computes the vertical sizes.</summary>
        void CalculateLayoutInputVertical();

        /// <summary>Minimum width.</summary>
        float minWidth { get; }

        /// <summary>Preferred width.</summary>
        float preferredWidth { get; }

        /// <summary>Flexible width.</summary>
        float flexibleWidth { get; }

        /// <summary>Minimum height.</summary>
        float minHeight { get; }

        /// <summary>Preferred height.</summary>
        float preferredHeight { get; }

        /// <summary>Flexible height.</summary>
        float flexibleHeight { get; }

        /// <summary>Priority among the elements of one object.</summary>
        int layoutPriority { get; }
    }

    /// <summary>
    /// A component that sets RectTransform sizes.
    /// </summary>
    public interface ILayoutController
    {
        /// <summary>Sets the horizontal layout.</summary>
        void SetLayoutHorizontal();

        /// <summary>Sets the vertical layout.</summary>
        void SetLayoutVertical();
    }

    /// <summary>
    /// A controller that lays out its children.
    /// </summary>
    public interface ILayoutGroup : ILayoutController
    {
    }

    /// <summary>
    /// A controller that sizes its own RectTransform.
    /// </summary>
    public interface ILayoutSelfController : ILayoutController
    {
    }

    /// <summary>
    /// An object the layout groups skip.
    /// </summary>
    public interface ILayoutIgnorer
    {
        /// <summary>Whether the layout skips the object.</summary>
        bool ignoreLayout { get; }
    }
}
