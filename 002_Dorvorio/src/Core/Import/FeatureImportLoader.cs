using System;
using Dorvorio.Core.Watchables;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Core.Import
{
    /// <summary>
    /// The upload of one imported feature: the ImportLoader runs its create action when its batch
    /// comes up, and the manager's callback reports the result through OnFinished.
    /// </summary>
    public class FeatureImportLoader : IDisposable
    {
        private Action _createAction;

        /// <summary>
        /// The data type the feature is uploaded as.
        /// </summary>
        public DataType DataType { get; }

        /// <summary>
        /// The feature's name, for status messages.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The content id of the uploaded item; the import preview finds its row by it.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// True while the upload runs. Its listeners are also told when the upload ends without
        /// having started (a loader that failed before uploading).
        /// </summary>
        public BoolWatchable IsLoading { get; } = new BoolWatchable();

        /// <summary>
        /// Set when the upload failed, or before it starts when the feature could not be read.
        /// </summary>
        public BoolWatchable Failed { get; } = new BoolWatchable();

        /// <summary>
        /// Set when the upload succeeded.
        /// </summary>
        public BoolWatchable FinishedSuccessfully { get; } = new BoolWatchable();

        /// <summary>
        /// True once the upload has succeeded or failed.
        /// </summary>
        public bool Finished => FinishedSuccessfully.Value || Failed.Value;

        public FeatureImportLoader(DataType dataType, string name, Guid id)
        {
            DataType = dataType;
            Name = name;
            Id = id;
        }

        /// <summary>
        /// Sets what Create runs: the upload through the data type's manager.
        /// </summary>
        public void AssignCreateAction(Action createAction)
        {
            _createAction = createAction;
        }

        /// <summary>
        /// Starts the upload. Without a create action the loader fails at once.
        /// </summary>
        public void Create()
        {
            if (Finished || IsLoading.Value)
            {
                return;
            }
            if (_createAction == null)
            {
                OnFinished(false);
                return;
            }
            IsLoading.Value = true;
            _createAction.Invoke();
        }

        /// <summary>
        /// Records the upload's result and ends the loading state; the loading listeners are told
        /// even when the loader was not loading, so the queue moves on.
        /// </summary>
        public void OnFinished(bool success)
        {
            if (success)
            {
                FinishedSuccessfully.Value = true;
            }
            else
            {
                Failed.Value = true;
            }
            IsLoading.SetValueWithoutNotify(false);
            IsLoading.Notify();
        }

        /// <summary>
        /// Drops the create action; the result stays readable.
        /// </summary>
        public void Dispose()
        {
            _createAction = null;
        }
    }
}
