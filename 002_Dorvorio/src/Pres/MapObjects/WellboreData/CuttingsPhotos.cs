/*
 * Fetches and caches the cuttings image strip of one wellbore through the well log manager.
 * GetPhotoStrip answers at once from the cache; otherwise it queues the caller on a private event,
 * subscribes to the manager's broadcast and also requests the strip directly. FilterCallback
 * ignores results for other wellbores, stores the strip, runs the queued callbacks once and clears
 * them.
 */
#region

using System;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.ContentManagers;

#endregion

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// Contains an easier way to expose meta data about the current wellbore's Cuttings Photos.
    /// </summary>
    public class CuttingsPhotos
    {
        private readonly IWellLogManager _logMan;

        public readonly Wellbore Wellbore;
        public CuttingsImageStrip CuttingsImageStrip { get; private set; }
        public bool HasCuttingsPhotos => CuttingsImageStrip != null;

        public CuttingsPhotos(Wellbore wellbore)
        {
            Wellbore = wellbore;
            _logMan = DataManagerFactory.GetWellLogManager();
        }

        public void GetPhotoStrip(Action<CuttingsImageStrip> onDataLoaded)
        {
            // A null strip is stored like any other result but fails this check, so a later call
            // requests it again.
            if (CuttingsImageStrip != null)
            {
                onDataLoaded(CuttingsImageStrip);
                return;
            }

            // Several callers can queue while a request is pending; each call also subscribes and
            // requests again.
            OnImageStripUpdated += onDataLoaded;

            UpdatePhotoStrip();

            void UpdatePhotoStrip()
            {
                _logMan.OnGotCuttingsImageStrip += FilterCallback;
                _logMan.GetCuttingsImageStripFromCloud(Wellbore.ContentId, (CuttingsImageStrip strip) => FilterCallback(Wellbore.ContentId, strip));
            }
        }
        
        private void FilterCallback(Guid id, CuttingsImageStrip strip)
        {
            if (!Wellbore.ContentId.Equals(id))
                return;

            // Removed before invoking so the manager's broadcast stops reaching this object once
            // it has its strip.
            _logMan.OnGotCuttingsImageStrip -= FilterCallback;

            CuttingsImageStrip = strip;
            OnImageStripUpdated?.Invoke(strip);
            // Clearing the event makes each queued callback run only once.
            OnImageStripUpdated = null;
        }

        private event Action<CuttingsImageStrip> OnImageStripUpdated;
    }
}
