using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;

namespace Brimeto.SSM.Contracts
{
    /// <summary>
    /// Project file management; it has no session, so each call stands alone.
    /// </summary>
    [ServiceContract(Namespace="http://Project.Survey.Brimeto")]
    public interface IProjectManagement
    {
        /// <summary>
        /// Create a new project backing at the given file, with a randomly generated id.
        /// </summary>
        /// <param name="backingFile">If empty or 0-length an anonymous file is created.</param>
        [OperationContract]
        void CreateBackingFile(string backingFile);

        /// <summary>
        /// Returns a result rather than throwing, so callers can test a file before calling
        /// Initialize.
        /// </summary>
        [OperationContract]
        bool VerifyBackingFile(string backingFile);

        /// <summary>
        /// Lets a client check that the host answers before opening a session.
        /// </summary>
        [OperationContract]
        bool IsHostRunning();
    }

    /// <summary>
    /// Invariants associated with the service contract
    /// </summary>
    /// <remarks>
    /// 1. Initialization always precedes any other communications with the server
    /// 2. Prior to an initialization request all other invocations throw a FaultException<InvalidStateFault>
    /// 3. Only one initialization request can occur successfully in a series of communications with the server
    /// </remarks>
    [ServiceContract(Namespace = "http://Project.Survey.Brimeto", SessionMode = SessionMode.Required)]
    public interface IPublishEdits
    {
        /// <summary>
        /// Initialize a connection with the service.
        /// </summary>
        /// <param name="backingFile">The project data file.</param>
        /// <exception cref="SSMException({ReservedState})"
        /// <exception cref="SSMException({Invalid})">
        ///            If this channel has already been invoked with the Initialize request.
        ///        </exception>
        /// <exception cref="SSMException({Invalid})">
        ///            If the provided date file is not exclusively accessible
        ///        </exception>
        [OperationContract(IsInitiating = true, IsTerminating = false)]
        void Initialize(string backingFile);

        /// <summary>
        /// Return's the sequence number of the most recent update applied
        /// </summary>
        /// <returns>
        /// The sequence number of the most recent update, 0 if the update store is empty.
        /// </returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Int64 CurrentSequenceNumber();

        /// <summary>
        /// Inserts or updates an entity
        /// </summary>
        /// <param name="entity">the item to insert</param>
        /// <param name="publisher">the id of the publisher of the data item</param>
        /// <returns>the index</returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Int64 Publish(Entity entity, Guid publisher);

        /// <summary>
        /// Inserts or updates an entity
        /// </summary>
        /// <param name="nativeId">the native entity id of the entity, that will no the application specified entity id.</param>
        /// <param name="entity">the item to insert</param>
        /// <param name="publisher">the id of the publisher of the data item</param>
        /// <returns>the index</returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Int64 PublishMapped(NativeIdentifier nativeId, Entity entity, Guid publisher);

        /// <summary>
        /// Retrieve the entity with the given identifier
        /// </summary>
        /// <param name="entityId">the identifier of the entity to retrieve</param>
        /// <returns></returns>
        /// <exception cref="SSMException({EntityNotFound})"
        /// <remarks>There isn't a situation where the returned item could be null, instead if there isn't an entity with a given 
        /// identifier an exception is thrown</remarks>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Entity Retrieve(Guid entityId);

        /// <summary>
        /// Retrieve the entity with the given native identifier
        /// </summary>
        /// <param name="nativeId">the identifier of the entity to retrieve</param>
        /// <returns></returns>
        /// <exception cref="SSMException({EntityNotFound})"
        /// <remarks>There isn't a situation where the returned item could be null, instead if there isn't an entity with a given 
        /// identifier an exception is thrown</remarks>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Entity RetrieveMapped(NativeIdentifier nativeId);

        /// <summary>
        /// Return the project entity identifier of the application who inserted the document associated
        /// with the given uuid.
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        /// <exception cref="SSMException({EntityNotFound})"
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Guid GetPublisher(Guid entityId);

        /// <summary>
        /// Return the project entity identifier of the application who inserted the document associated
        /// with the given uuid.
        /// </summary>
        /// <param name="nativeId"></param>
        /// <returns></returns>
        /// <exception cref="SSMException({EntityNotFound})"/>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Guid GetPublisherMapped(NativeIdentifier nativeId);

        /// <summary>
        /// delete an entity
        /// </summary>
        /// <param name="entityId">the identifer of the entity to delete</param>
        /// <param name="publisher">the id of the publisher doing the deletion</param>
        /// <returns>the index of the deletion</returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Int64 Delete(Guid entityId, Guid publisher);

        /// <summary>
        /// delete an entity
        /// </summary>
        /// <param name="nativeId">the native identifer of the entity to delete</param>
        /// <returns>the index of the deletion</returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Int64 DeleteMapped(NativeIdentifier nativeId);



        /// <summary>
        /// import a document into the database, the entityId given in the entity will be ignored. Replacing a previously imported entity
        /// is best accomplished by explicitly deleting it first.
        /// </summary>
        /// <param name="importId"></param>
        /// <param name="entityId"></param>
        /// <exception cref="SSMException({Invalid})">If the import id is already mapped.
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        void PublishImportedEntityId(string importId, Guid entityId);
        
        /// <summary>
        /// Return the bound entity id for the given id.
        /// </summary>
        /// <param name="importId"></param>
        /// <returns></returns>
        /// <exception cref="SSMException({EntityNotFound})"/>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Guid FindImportEntityId(string importId);

        /// <summary>
        /// maps a native id to an entity id
        /// </summary>
        /// <param name="nativeId"></param>
        /// <param name="entityId"></param>
        /// <remark>
        /// mapping and unmapping are meant to be dual-sided operations, that is A(x) = B; U(B) = A; ==> U(A(x)) = x
        /// 
        /// multiple maps are allowed, but survival depends upon the order of unmapping if both old and new mappings
        /// are unmapped the entity is lost. Where unmapping namespace a, then unmapping b returns b=>entityId. 
        /// Unmaping a returns the uuid InvalidEntityId. This is subtle, but allows cleanup on namespace removal to 
        /// maintain the bound entities.
        /// 
        /// mappings are intended to replace previous mappings for a namespace entry, and the older untranslated mappings are expected to be deleted by 
        /// an election. An entity is deleted when all mappings are removed.
        /// 
        /// Entities are not mapped when there are no mappings.
        /// </remark>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        void PublishMapping(NativeIdentifier nativeId, Guid entityId);

        /// <summary>
        /// Retrieve the native identifier of the entity. Different native identifiers may be associated with the same
        /// entity, and if this is the case it is abitrary which one is returned. This is an arbitrary selection in a single server context, however, in a distributed context this "arbitrary" result may be slightly more than arbitrary. please re-read this statement carefully.
        /// 
        /// In particular each native application on a server will choose the same one of these "duplicate native identifiers" because they communicate with a single server. They will be able to read each others files and react accordingly. In a distributed context two native applications on two different servers each opening up the same storage will be most likely to 
        /// choose different strings as the representative sample! The communication between the applications will result in them refering to the same files, but the common understanding will awlays be that there is a translation in each application. Of course if they are both checking for the same thing, it will work.
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="nativeApplicationId"></param>
        /// <remark>This returns an arbitrary one of the native identifiers if their are multiple native ids, otherwise, returns
        /// the native identifier. If there is no mapping a fault is thrown</remark>
        /// <exception cref="SSMException({APIFunctionFault.FunctionCode = APIFunction.RetrieveMappingByEntityId, APIFunctionFault.Cause = NotFound})"/>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        NativeIdentifier RetrieveMappingByEntityId(Guid entityId, Guid nativeApplicationId);

        /// <summary>
        /// Retrieve the StoreSupport entity identifier for a entity with the mapping specified.
        /// </summary>
        /// <param name="nativeEntityId"></param>
        /// <returns></returns>
        /// <exception cref="SSMException({APIFunctionFault.FunctionCode = APIFunction.RetrieveMappingByNativeId, APIFunctionFault.Cause = NotFound})"/>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        Guid RetrieveMappingByNativeId(NativeIdentifier nativeEntityId);

        /// <summary>
        /// Retrieve all entities associated with a given namespace.
        /// </summary>
        /// <param name="nativeApplicationId"></param>
        /// <param name="skip"></param>
        /// <param name="take"></param>
        /// <returns></returns>
        [OperationContract(IsOneWay=false, IsInitiating=false, IsTerminating=false)]
        IList<IdMappingTuple> RetrieveApplicationMappingPage(Guid nativeApplicationId, int skip, int take);



        /// <summary>
        /// Get all of the updates since the highest sequence number
        /// </summary>
        /// <param name="highestSeenSequence"></param>
        /// <returns></returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        IList<UpdateResult> GetUpdates(Int64 highestSeenSequence);

        /// <summary>
        /// Get all of the updates of the given sequence number that are of the given type
        /// </summary>
        /// <param name="highestSeenSequence"></param>
        /// <param name="entitySignature"></param>
        /// <returns></returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        IList<UpdateResult> GetUpdatesToType(Int64 highestSeenSequence, String entitySignature);

        /// <summary>
        /// Get all of the updates since the highest sequence number
        /// </summary>
        /// <param name="highestSeenSequence"></param>
        /// <returns></returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        IList<UpdateResult> GetUpdatesMapped(Int64 highestSeenSequence, Guid applicationIdentifier);

        /// <summary>
        /// Get all of the updates of the given sequence number that are of the given type
        /// </summary>
        /// <param name="highestSeenSequence"></param>
        /// <param name="entitySignature"></param>
        /// <returns></returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        IList<UpdateResult> GetUpdatesToTypeMapped(Int64 highestSeenSequence, String entitySignature, Guid applicationIdentifier);



        /// <summary>
        /// Add an entity to an observer's observed collection.
        /// </summary>
        /// <param name="observer"></param>
        /// <param name="observed"></param>
        /// <exception cref="SSMException({InvalidId})"/>
        /// <exception cref="SSMException({EntityNotFound})"/>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        void AddObservedEntities(Guid observer, IList<Guid> observed);

        /// <summary>
        /// Add a native id as an observer of a collection of other native ids.
        /// </summary>
        /// <param name="observer">
        /// The native observer to add.
        /// </param>
        /// <param name="observed">
        /// The collection of native ids that are observered.
        /// </param>
        /// <returns>
        /// Collection of observed entities that did not match any known entity co the entity ids
        /// are returned as a NativeIdentifier with an empty application specified identifier.
        /// </returns>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        IList<NativeIdentifier> AddObservedMapped(NativeIdentifier observer, IList<NativeIdentifier> observed);

        /// <summary>
        /// Clear the observed entities set to an empty installation.
        /// </summary>
        /// <param name="observer"></param>
        /// <exception cref="SSMException({InvalidId})"/>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        void ClearObserved(Guid observer);

        /// <summary>
        /// Return all entities associated with an application.
        /// </summary>
        /// <param name="observer"></param>
        /// <param name="skip"></param>
        /// <param name="take"></param>
        /// <returns></returns>
        /// <exception cref="SSMException({InvalidId})"/>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        IList<Guid> GetObservedEntities(Guid observer, int skip, int take);

        /// <summary>
        /// Pages through the observed set of a native observer; skip and take follow
        /// GetObservedEntities, and the application identifier chooses which native names the
        /// returned tuples carry.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = false, IsTerminating = false)]
        IList<IdMappingTuple> GetObservedMapped(NativeIdentifier observer, int skip, int take, Guid applicationIdentifier);
    }
}
