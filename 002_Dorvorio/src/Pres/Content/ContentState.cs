/*
 * Holds the observable state of one content: HasContent, IsBusy, Loading and DownloadProgress.
 * Changes to the first three raise both OnAnyChange and OnStateChange, while DownloadProgress
 * raises only OnAnyChange. A change to Loading also raises the static OnAnyContentLoaded or
 * OnAnyContentUnloaded events.
 */
using System;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;

namespace Dorvorio.Pres.Content
{
    public class ContentState
    {
        public readonly BoolWatchable HasContent = new BoolWatchable();
        public readonly BoolWatchable IsBusy = new BoolWatchable();
        public readonly SWatchable<ContentLoadingState> Loading = new SWatchable<ContentLoadingState>();
        public readonly SWatchable<LoadingProgress> DownloadProgress = new SWatchable<LoadingProgress>();

        public Action<ContentState> OnAnyChange;
        public Action<ContentState> OnStateChange;
        /// <summary>
        /// These events are static, so subscribers hear from every ContentState instance.
        /// </summary>
        public static Action OnAnyContentLoaded;
        public static Action OnAnyContentUnloaded;





        public ContentState()
        {
            var watchables = new IWatchable[] { HasContent, IsBusy, Loading };
            foreach (var watchable in watchables)
            {


                watchable.OnValueChanged += () => { OnAnyChange?.Invoke(this); };
                watchable.OnValueChanged += () => { OnStateChange?.Invoke(this); };
            }

            DownloadProgress.OnValueChanged += () => { OnAnyChange?.Invoke(this); };
            // Loading ends up with three handlers here, the two from the loop and this one.
            Loading.OnValueChanged += () => { CheckForAnyChanges(this); };
        }



        /// <summary>
        /// Only the Unloaded and Loaded states raise a static event; any other loading state raises
        /// nothing.
        /// </summary>
        private static void CheckForAnyChanges(ContentState state)
        {
            switch (state.Loading.Value)
            {
                case ContentLoadingState.Unloaded:
                {
                    OnAnyContentUnloaded?.Invoke();
                    break;
                }
                case ContentLoadingState.Loaded:
                {
                    OnAnyContentLoaded?.Invoke();
                    break;
                }}

        }

        public override string ToString()
        {
            return $"{Loading}, \n" +
                $"download percent: {DownloadProgress.Value.Percent}, \n" +
                $"has content: {HasContent}, \n" +
                $"is busy: {IsBusy}";
        }
    }
}
