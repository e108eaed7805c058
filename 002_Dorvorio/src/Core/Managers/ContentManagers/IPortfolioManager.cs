/*
 * Declares the portfolio data operations that UI code calls to look up, create, rename, move,
 * upload and delete production profiles, profile sets, ownership sets, asset ownership and
 * scenarios, and to import profiles from a file or export a scenario to Excel. Most operations
 * report back through a callback instead of a return value. CreateNewProfileSet returns its result
 * directly, and LoadProductionProfileFromPath returns a task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorvorio.Core.ExceptionHandling;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.ProductionProfiles;

namespace Dorvorio.Core.Managers.ContentManagers
{
    public interface IPortfolioManager
    {
        Scenario[] LoadedScenarios { get; }
        /// <summary>
        /// Assignable rather than an event, so setting it replaces any handler already stored. The
        /// implementation in this document invokes it with true as profile and set requests start,
        /// and with false in one success path.
        /// </summary>
        Action<bool> OnProfileAndSetLoading { get; set; }

        BoolWatchable IsLoadingProfilesSets { get; }
        void CheckForExistingProductionProfiles(ProductionProfile profile, MapObject mapObject, Action<bool> onFinished);
        void CheckIfOwnershipSetExists(string newName, Action<bool> onFinished);
        void CheckIfProfileSetExists(string newName, Action<bool> onFinished);
        void DeleteOwnershipSet(OwnershipSet ownershipSet, Action<bool, string> onFinished);
        void DeleteProductionProfile(IProductionProfile profile, Action<bool, string> onFinished);
        void DeleteProfileSet(IMetaDataSet profileSet, Action<bool, string> onFinished);
        void DeleteScenario(Scenario scenario, Action<bool> success);
        void ExportScenarioToExcel(AssetData[] dataToExport, FloatRange yearRange, JallatorProperties jallatorProperties,
            double npvDiscountRate, Action<bool, string> onFinished);
        void GetAssetOwnershipInOwnershipSet(OwnershipSet profileSet, Action<AssetOwnership[], bool> onFinished);
        void GetAvailableOwnershipSets(Action<OwnershipSet[], bool> onFinished);
        void GetAvailableProfileSets(Action<ProfileSet[], bool> onFinished);
        /// <summary>
        /// Both overloads give the same result: the MapObject form passes mapObject.ContentId to
        /// the Guid form. The dictionary maps each profile set to the profiles under it that
        /// reference that id.
        /// </summary>
        void GetProductionProfileAndSetForMapObject(Guid contentId, Action<Dictionary<ProfileSet, ProductionProfile[]>> onComplete);
        void GetProductionProfileAndSetForMapObject(MapObject mapObject, Action<Dictionary<ProfileSet, ProductionProfile[]>> onComplete);
        void GetProductionProfilesForMapObject(MapObject mapObject, Action<ProductionProfile[], bool> onFinished);
        void GetProductionProfilesInProfileSet(IMetaDataSet profileSet, Action<ProductionProfile[], bool> onFinished);
        void GetProfileSetNameFromId(Guid id, Action<string, bool> onFinished);
        void GetScenarios(Action<Scenario[], bool> onFinished);
        IMetaDataSet CreateNewProfileSet(string setName, string description);
        /// <summary>
        /// Returns the profiles read from the file paired with the import errors met while reading;
        /// the implementation runs the read on a worker thread.
        /// </summary>
        Task<(List<IProductionProfile>, List<ImportError>)> LoadProductionProfileFromPath(string filePath);
        /// <summary>
        /// Reassigns the profile to newSet and uploads it. The callback receives the profile and
        /// whether the upload succeeded.
        /// </summary>
        void MoveProfileToNewSetAndUpload(IProductionProfile profileToMove, IMetaDataSet newSet, Action<ProductionProfile, bool> onFinished);
        void ProfileExistInProfileSet(ProductionProfile profile, ProfileSet set, Action<bool> exists);
        void ProfileNameExistInProfileSet(string profileName, ProfileSet set, Action<bool> exists);
        void RenameOwnershipSetAndUpload(OwnershipSet ownershipSet, string newName, Action<OwnershipSet, bool, string> onFinished);
        void RenameProductionProfileAndUpload(IProductionProfile profile, string newName, Action<IProductionProfile, bool, string> onFinished);
        void RenameProfileSetAndUpload(IMetaDataSet profileSet, string newName, Action<ProfileSet, bool, string> onFinished);
        void RenameScenario(Scenario scenario, string newName, Action<bool> success);
        void SaveScenario(string name, string description, PortfolioViewSettings settings, Action<bool> success);
        void UpdateDescription(Scenario scenario, string newDescription, Action<bool> success);
        void UploadAssetOwnership(AssetOwnership ownership, Action<Guid, bool, string> onFinished);
        void UploadOwnershipSet(OwnershipSet ownershipSet, Action<Guid, bool, string> onFinished);
        void UploadProductionProfile(IProductionProfile profile, Action<Guid, bool, string> onFinished);
        void UploadProfileSet(IMetaDataSet profileSet, Action<Guid, bool, string> onFinished);
    }
}
