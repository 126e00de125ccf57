/*
 * Exposes the publish-edits contract as a per-session service that forwards each call to one
 * storage object opened from a backing file. A session must call Initialize once before anything
 * else. Every other public operation first checks that storage is open and then delegates to the
 * matching storage method, returning its result unchanged. The operations cover entities addressed
 * by Guid or by native identifier, import-id and native-id mappings, sequence-based update queries
 * and observer lists. Disposing the instance closes the storage, after which any operation throws.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Diagnostics;
using Brimeto.SSM.Contracts;
using Brimeto.SSM.Persistence;

namespace Brimeto.Survey.Project.SyncService {
    /// <summary>
    /// PerSession gives each client session its own instance, so m_Storage belongs to one session
    /// and Initialize is needed once per session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class PublishEdits : ServiceLifetimeNotificationBase, IPublishEdits {
        private static TraceSwitch SyncServiceUsageSwitch
            = new TraceSwitch("SyncServiceUsage", "Log the usage of service instances.");

        /// <summary>
        /// Null until Initialize succeeds and null again after Dispose; ThrowIfNotInitialized
        /// treats null as the only sign of either state.
        /// </summary>
        private IProjectStorage m_Storage;

        public void Initialize(string backingFile) {
            // A second Initialize in the same session throws rather than replacing the storage
            // that is already open.
            if (m_Storage != null) { throw new InvalidOperationException("The service is already initialized."); }
            // If Open throws, m_Storage stays null, so the session stays uninitialized and
            // Initialize can be called again.
            m_Storage = StorageEngineFactory.Open(backingFile);
        }

        public long CurrentSequenceNumber() {
            ThrowIfNotInitialized();
            return m_Storage.CurrentSequence;
        }

        /// <summary>
        /// The long returned is whatever the storage update returns, passed back unchanged.
        /// </summary>
        public long Publish(Entity entity, Guid publisher) {
            ThrowIfNotInitialized();
            return m_Storage.UpdateEntity(entity, publisher);
        }

        /// <summary>
        /// Same as Publish, but the native identifier is also handed to the storage overload.
        /// </summary>
        public long PublishMapped(NativeIdentifier nativeId, Entity entity, Guid publisher) {
            ThrowIfNotInitialized();
            return m_Storage.UpdateEntity(nativeId, entity, publisher);
        }

        public Entity Retrieve(Guid entityId) {
            ThrowIfNotInitialized();
            return m_Storage.LookupEntity(entityId);
        }

        public Entity RetrieveMapped(NativeIdentifier nativeId) {
            ThrowIfNotInitialized();
            return m_Storage.LookupEntity(nativeId);
        }

        public Guid GetPublisher(Guid entityId) {
            ThrowIfNotInitialized();
            return m_Storage.LookupPublisher(entityId);
        }

        public Guid GetPublisherMapped(NativeIdentifier nativeId) {
            ThrowIfNotInitialized();
            return m_Storage.LookupPublisher(nativeId);
        }

        public long Delete(Guid entityId, Guid publisher) {
            ThrowIfNotInitialized();
            return m_Storage.DeleteEntity(entityId, publisher);
        }

        /// <summary>
        /// Unlike Delete, no publisher is taken here; the storage overload receives only the native
        /// identifier.
        /// </summary>
        public long DeleteMapped(NativeIdentifier nativeId) {
            ThrowIfNotInitialized();
            return m_Storage.DeleteEntity(nativeId);
        }

        public void PublishImportedEntityId(String importId, Guid entityId) {
            ThrowIfNotInitialized();
            m_Storage.PublishImportedEntityId(importId, entityId);
        }

        public Guid FindImportEntityId(String importId) {
            ThrowIfNotInitialized();
            return m_Storage.FindImportEntityId(importId);
        }

        public void PublishMapping(NativeIdentifier nativeId, Guid entityId) {
            ThrowIfNotInitialized();
            m_Storage.PublishNativeIdMapping(nativeId, entityId);
        }

        public NativeIdentifier RetrieveMappingByEntityId(Guid entityId, Guid nativeApplicationId) {
            ThrowIfNotInitialized();
            return m_Storage.LookupNativeId(entityId, nativeApplicationId);
        }

        public Guid RetrieveMappingByNativeId(NativeIdentifier nativeEntityId) {
            ThrowIfNotInitialized();
            return m_Storage.LookupEntityId(nativeEntityId);
        }

        /// <summary>
        /// skip and take are passed through with no range check here, so any limits are those the
        /// storage applies.
        /// </summary>
        public IList<IdMappingTuple> RetrieveApplicationMappingPage(Guid nativeApplicationId, int skip, int take) {
            ThrowIfNotInitialized();
            return m_Storage.RetrieveApplicationMappingPage(nativeApplicationId, skip, take);
        }

        /// <summary>
        /// highestSeenSequence goes to storage unchanged; the ToType and Mapped variants below add
        /// an entity signature and an application id as extra filter arguments.
        /// </summary>
        public IList<UpdateResult> GetUpdates(long highestSeenSequence) {
            ThrowIfNotInitialized();
            return m_Storage.GetUpdates(highestSeenSequence);
        }

        public IList<UpdateResult> GetUpdatesToType(long highestSeenSequence, String entitySignature) {
            ThrowIfNotInitialized();
            return m_Storage.GetUpdatesToType(highestSeenSequence, entitySignature);
        }

        public IList<UpdateResult> GetUpdatesMapped(long highestSeenSequence, Guid applicationIdentifier) {
            ThrowIfNotInitialized();
            return m_Storage.GetUpdates(highestSeenSequence, applicationIdentifier);
        }

        public IList<UpdateResult> GetUpdatesToTypeMapped(long highestSeenSequence, String entitySignature, Guid applicationIdentifier) {
            ThrowIfNotInitialized();
            return m_Storage.GetUpdatesToType(highestSeenSequence, entitySignature, applicationIdentifier);
        }

        public void AddObservedEntities(Guid observer, IList<Guid> observed) {
            ThrowIfNotInitialized();
            m_Storage.AddObservedEntities(observer, observed);
        }

        public IList<NativeIdentifier> AddObservedMapped(NativeIdentifier observer, IList<NativeIdentifier> observed) {
            ThrowIfNotInitialized();
            return m_Storage.AddObservedMapped(observer, observed);
        }

        public void ClearObserved(Guid observer) {
            ThrowIfNotInitialized();
            m_Storage.ClearObserved(observer);
        }

        public IList<Guid> GetObservedEntities(Guid observer, int skip, int take) {
            ThrowIfNotInitialized();
            return m_Storage.GetObservedEntities(observer, skip, take);
        }

        public IList<IdMappingTuple> GetObservedMapped(NativeIdentifier observer, int skip, int take, Guid applicationIdentifier) {
            ThrowIfNotInitialized();
            return m_Storage.GetObservedMapped(observer, skip, take, applicationIdentifier);
        }

        protected override void Dispose(bool disposing) {
            // The base dispose runs first. The storage is then detached before it is disposed, so
            // any call that comes later sees null and throws.
            base.Dispose(disposing);
            if (disposing) {
                IDisposable doDispose = m_Storage;
                m_Storage = null;
                // The null check covers a session that never initialized and a repeated Dispose.
                if (doDispose != null) { doDispose.Dispose(); }
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException even when Initialize was never called, because both
        /// states leave m_Storage null.
        /// </summary>
        private void ThrowIfNotInitialized() {
            if (m_Storage == null) {
                throw new ObjectDisposedException("PublishEdits", "Initialize has never been called or Dispose has been called.");
            }
        }
    }
}
