using Brimeto.SSM.Contracts;
using Brimeto.SSM.Persistence;

namespace Brimeto.Survey.Project.SyncService {
    /// <summary>
    /// The project management service provides those services needed to create a file appropriately and then
    /// configure the synchronization publication service.
    /// </summary>
    public class ProjectManagement : ServiceLifetimeNotificationBase, IProjectManagement {
        /// <summary>
        /// This method creates a storage file in the backingFile location. It will raise an error if a file
        /// already exists or if unable ot create the file.
        /// </summary>
        /// <param name="backingFile">The storage file to create.</param>
        public void CreateBackingFile(string backingFile) {
            // The store is created and disposed at once; only its side effect of writing the file
            // is wanted here.
            using (IProjectStorage store = StorageEngineFactory.Create(backingFile)) { }
        }

        /// <summary>
        /// This method validates the correctness of the given backingFile.
        /// </summary>
        /// <param name="backingFile">The storage file to validate.</param>
        public bool VerifyBackingFile(string backingFile) {
            // The file is opened only for the check and is closed again before the result reaches
            // the caller.
            using (IProjectStorage store = StorageEngineFactory.Open(backingFile)) {
                return store.Validate();
            }
        }

        /// <summary>
        /// This method just returns true if the service host is running.
        /// </summary>
        public bool IsHostRunning() { return true; }
    }
}
