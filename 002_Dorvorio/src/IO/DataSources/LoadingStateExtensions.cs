/*
 * Converts between the ContentLoadingState and LoadingState enums in both directions. Each switch
 * lists its known members and throws ArgumentOutOfRangeException for any other value.
 */
using System;


namespace Dorvorio.IO.DataSources
{
   
    public static class LoadingStateExtensions
    {
        /// <summary>
        /// Queued and Loading both map to Loading, so Queued cannot be recovered. For example,
        /// Queued becomes Loading, which converts back as Loading.
        /// </summary>
        public static LoadingState LoadingState(this ContentLoadingState state)
        {
            switch (state)
            {
                case ContentLoadingState.NotInitialized:
                    return IO.DataSources.LoadingState.NotInitialized;
                case ContentLoadingState.Queued:
                case ContentLoadingState.Loading:
                    return IO.DataSources.LoadingState.Loading;
                case ContentLoadingState.Loaded:
                    return IO.DataSources.LoadingState.Loaded;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
        
        /// <summary>
        /// Loading always maps back to ContentLoadingState.Loading, never to Queued.
        /// </summary>
        public static ContentLoadingState GetContentLoadingState(this IO.DataSources.LoadingState state)
        {
            switch (state)
            {
                case IO.DataSources.LoadingState.NotInitialized:
                    return ContentLoadingState.NotInitialized;
                case IO.DataSources.LoadingState.Loading:
                    return ContentLoadingState.Loading;
                case IO.DataSources.LoadingState.Loaded:
                    return ContentLoadingState.Loaded;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
