/*
 * Base class for tags that move the map camera. Adding the tag makes it active and removing it
 * makes it inactive. Each change works out the view again from all active navigation tags in the
 * search's active tag list: if none are left, the map navigation handler resets the camera;
 * otherwise the camera zooms to their combined bounding box.
 */
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.Utils;
using System.Linq;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search
{
    public abstract class NavigationTag : SearchTag
    {
        protected abstract Rect BoundingBox { get; }


        private CameraManager CameraManager => CameraManager.Instance;

        /// <summary>
        /// Starts inactive, and OnTagAdded makes it active.
        /// </summary>
        protected NavigationTag(string name) : base(name, false)
        {
        }

        protected override void Activate()
        {
            UpdateZoom();
        }

        protected override void Deactivate()
        {
            UpdateZoom();
        }

        private void UpdateZoom()
        {
            // Reads the shared search state instead of only this tag, so the view covers the
            // active navigation tags of every instance in that list.
            var navigationTags = ToggleTag.TagAssistedSearch.ActiveTags.Select(x => x.Tag).OfType<NavigationTag>().Where(x => x.IsActive).ToArray();

            // When the last active one is deactivated, the camera goes back to its reset position.
            if(navigationTags.Length == 0)
            {
                //why? temporary solution bc reload does not reset the camera position - need to find a way to not
                //hardcode it like this
                var handler = Object.FindObjectOfType<MapNavigationHandler>();
                handler.ResetCamera();
            }
            else
            {
                // The bounding boxes are combined into one rect. A result equal to Rect.zero
                // leaves the camera where it is.
                var rect = navigationTags.Select(x => x.BoundingBox).DefaultIfEmpty(Rect.zero).Combine();

                if (rect != Rect.zero)
                {
                    // The map camera is activated before its animated zoom starts.
                    CameraManager.ActivateCamera(CameraManager.MapCamera, true);
                    CameraManager.MapCamera.ZoomToRectAnimated(rect);
                }
            }
        }

        protected override void OnTagAdded()
        {
            IsActive = true;
        }

        protected override void OnTagRemoved()
        {
            IsActive = false;
        }

        /// <summary>
        /// Replaces the base hook with an empty one.
        /// </summary>
        public override void OnHighlighted()
        {
            
        }
    }
}
