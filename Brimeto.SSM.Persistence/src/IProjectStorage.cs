using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.SSM.Contracts;

namespace Brimeto.SSM.Persistence
{
	/// <summary>
	/// Describes the interface between the persistence engine of the SSM and a persistence provider.
	/// </summary>
	/// <remarks>
	/// This interface is a "one layer up" abstraction over SQL queries. The "obvious" abstraction level of
	/// SQL queries has been passed due to the need to create persistence services on storage engines that
	/// do not support SQL.
	/// </remarks>
	public interface IProjectStorage : IDisposable
	{
		/// <summary>
		/// The logical clock of the rooted graph.
		/// </summary>
		/// <remarks>
		/// Reading the sequence does not increase its value.
		/// </remarks>
		long CurrentSequence
		{
			// Reading never advances the clock; only update and delete calls do.
			get;
		}

		/// <summary>
		/// Update the persistent graph at the native root replacing an existing entiy.
		/// </summary>
		/// <param name="entity">The updated entity</param>
		/// <param name="publisherId"></param>
		/// <returns>The new value for the logical clock</returns>
		/// <remarks>
		/// The logical clock is modified by this call and reflects the order in the keyspace where the
		/// update occurred.
		/// </remarks>
		long UpdateEntity(Entity entity, Guid publisherId);

		/// <summary>
		/// Update the persistent graph at the native root under a native identifier replacing an existing entiy.
		/// </summary>
		/// <param name="nativeId">The native identifier under which to find and replace the entity</param>
		/// <param name="entity">The updated entity</param>
		/// <param name="publisherId"></param>
		/// <returns>The new value for the logical clock</returns>
		/// <remarks>
		/// The logical clock is modified by this call and reflects the order in the keyspace where the
		/// update occurred.
		/// </remarks>
		long UpdateEntity(NativeIdentifier nativeId, Entity entity, Guid publisherId);

		/// <summary>
		/// Deletes the given entity from the graph.
		/// </summary>
		/// <param name="entityId">The entity to delete</param>
		/// <param name="publisherId"></param>
		/// <returns>The new value for the logical clock</returns>
		/// <remarks>
		/// The logical clock is modified by this call and reflects the order in the keyspace where the
		/// deletion occurred.
		/// </remarks>
		long DeleteEntity(Guid entityId, Guid publisherId);

		/// <summary>
		/// Deletes the given entity from the graph.
		/// </summary>
		/// <param name="nativeEntityId">The entity to delete in native space</param>
		/// <returns>The new value for the logical clock</returns>
		/// <remarks>
		/// The logical clock is modified by this call and reflects the order in the keyspace where the
		/// deletion occurred.
		/// </remarks>
		long DeleteEntity(NativeIdentifier nativeEntityId);

		/// <summary>
		/// Looks up the entity by global id
		/// </summary>
		/// <param name="entityId">Globally valid unique identifier for a persisted entity</param>
		/// <returns>A persisted entity</returns>
		/// <remarks>
		/// If the entityId is not know the call throws.
		/// </remarks>
		Entity LookupEntity(Guid entityId);

		/// <summary>
		/// Looks up the entity by native id
		/// </summary>
		/// <param name="nativeEntityId">Native application unique identifier</param>
		/// <returns>A persisted entity</returns>
		/// <remarks>
		/// If the native entityId is not known the call throws.
		/// </remarks>
		Entity LookupEntity(NativeIdentifier nativeEntityId);

		/// <summary>
		/// Looks up the id of of application that last published the entity having the given id
		/// </summary>
		/// <param name="entityId">Globally valid unique identifier for a persisted entity</param>
		/// <returns>The globally valid unique identifier for the publishing application</returns>
		/// <remarks>
		/// Used to identify the application that holds the canonical native id for an entity
		/// </remarks>
		Guid LookupPublisher(Guid entityId);

		/// <summary>
		/// Looks up the id of of application that last published the entity having the given native id
		/// </summary>
		/// <param name="nativeEntityId">Native application unique identifier</param>
		/// <returns>The globally valid unique identifier for the publishing application</returns>
		/// <remarks>
		/// Used to identify the application that holds the canonical native id for an entity
		/// </remarks>
		Guid LookupPublisher(NativeIdentifier nativeEntityId);

		/// <summary>
		/// Retrieves a collection of all the updates in which the entity clock is greater than
		/// the input sequence
		/// </summary>
		/// <param name="highestSeenSequence">Lower bound for the result set</param>
		/// <returns>A collection of the updates without the updated entities</returns>
		IList<UpdateResult> GetUpdates(long highestSeenSequence);

		/// <summary>
		/// Retrieves a collection of all the updates in which the entity clock is greater than
		/// the input sequence that were not published by the given application.
		/// </summary>
		/// <param name="highestSeenSequence">Lower bound for the result set</param>
		/// <param name="applicationIdentifier">Only entities from a different application will be returned</param>
		/// <returns>A collection of the updates without the updated entities</returns>
		IList<UpdateResult> GetUpdates(long highestSeenSequence, Guid applicationIdentifier);

		/// <summary>
		/// Retrieves a collection of all the updates in which the entity clock is greater than
		/// the input sequence AND the entity signature matches some criteria
		/// </summary>
		/// <param name="highestSeenSequence">Lower bound for the result set</param>
		/// <param name="entitySignature">Entities of the specified type will be returned</param>
		/// <returns>A collection of the updates without the updated entities</returns>
		/// <remarks>
		/// The code implementing this call might read the entity to get the signature, or may have some
		/// fast-lookup strategy.
		/// </remarks>
		IList<UpdateResult> GetUpdatesToType(long highestSeenSequence, string entitySignature);

		/// <summary>
		/// Retrieves a collection of all the updates in which the entity clock is greater than
		/// the input sequence AND
		/// the entity signature matches some criteria AND
		/// the publisher was not the input application
		/// </summary>
		/// <param name="highestSeenSequence">Lower bound for the result set</param>
		/// <param name="entitySignature">Entities of the specified type will be returned</param>
		/// <returns>A collection of the updates without the updated entities</returns>
		/// <remarks>
		/// The code implementing this call might read the entity to get the signature, or may have some
		/// fast-lookup strategy.
		/// </remarks>
		IList<UpdateResult> GetUpdatesToType(long highestSeenSequence, string entitySignature, Guid applicationIdentifier);
		
		/// <summary>
		/// Publishes am airport code to a global Id mapping in the computed entity table
		/// </summary>
		/// <param name="importId">The native identifier of the entity that caused the creation of the target entity</param>
		/// <returns>The entity id for the calculated entity </returns>
		Guid FindImportEntityId(string importId);

		/// <summary>
		/// Puts the maping of airport code to global id in the computed entity table
		/// </summary>
		/// <param name="importId">The key in the mapping</param>
		/// <param name="entityId">The calculated id</param>
		void PublishImportedEntityId(string importId, Guid entityId);

		/// <summary>
		/// Applies the storage internal policies to validate the internal consistency of the store.
		/// </summary>
		bool Validate();

		/// <summary>
		/// Looks up a native identifier for a giver entity id and application id.
		/// </summary>
		/// <param name="entityId"></param>
		/// <param name="nativeApplicationId"></param>
		/// <returns></returns>
		NativeIdentifier LookupNativeId(Guid entityId, Guid nativeApplicationId);

		/// <summary>
		/// Looks up an entity id for the given native id by doing a search over all the entity maps
		/// that exist for all publishers.
		/// </summary>
		/// <param name="nativeEntityId">The identifier for an entity in native application space</param>
		/// <returns>The globally unique entity id of the entity</returns>
		Guid LookupEntityId(NativeIdentifier nativeEntityId);

		/// <summary>
		/// Adds a mapping of native entity id to globally unique entity id to the entity map
		/// for the publishing application.
		/// </summary>
		/// <param name="nativeId">The native id of the entity being published</param>
		/// <param name="entityId">The globally valid entity id of the entity being published</param>
		void PublishNativeIdMapping(NativeIdentifier nativeId, Guid entityId);

		/// <summary>
		/// Retrieves a page of all id mappings for the given publisher id.
		/// </summary>
		/// <param name="nativeApplicationId">The id of the publisher we are interest in seeing the id map of</param>
		/// <param name="skip">How many results to skip in the query</param>
		/// <param name="take">How many results to return</param>
		/// <returns>The list of mappings in this page</returns>
		IList<IdMappingTuple> RetrieveApplicationMappingPage(Guid nativeApplicationId, int skip, int take);	


		/// <summary>
		/// Records that an application is operating on (observing) a set of entities
		/// </summary>
		/// <param name="observer">The observing application's unique identifier</param>
		/// <param name="observed">A set of entities that the application is operating on</param>
		void AddObservedEntities(Guid observer, IList<Guid> observed);

		/// <summary>
		/// Empties the observation log for an application. This should be called when an application begins
		/// a synchronization relationship with the store.
		/// </summary>
		/// <param name="observer">The application id of the observer</param>
		void ClearObserved(Guid observer);

		/// <summary>
		/// Paged retrieval of observee entity ids for a given observer id
		/// </summary>
		/// <param name="observer">The application id of the observer</param>
		/// <param name="skip">The number of rows to skip in the result</param>
		/// <param name="take">The number of rows to take in the result</param>
		/// <returns>A set of entity ids</returns>
		IList<Guid> GetObservedEntities(Guid observer, int skip, int take);

		/// <summary>
		/// Adds an observee relationship using mapped entities
		/// </summary>
		/// <param name="observer">The native identifier of the observing entity</param>
		/// <param name="observed">The native identifiers of the observed entities</param>
		/// <returns>The native identifiers of the locally unmapped observees</returns>
		IList<NativeIdentifier> AddObservedMapped(NativeIdentifier observer, IList<NativeIdentifier> observed);

		/// <summary>
		/// Checks to see if any edges in the entity digraph have unmapped vertices at the source,
		/// and if so pulls on-demand kerfuffle
		/// </summary>
		/// <param name="observer">The native identifier of the entity being observed</param>
		/// <param name="skip">A low watermark used to page the effective observee collection</param>
		/// <param name="take">The total number of observees to page at a time</param>
		/// <returns></returns>
		IList<IdMappingTuple> GetObservedMapped(NativeIdentifier observer, int skip, int take, Guid applicationIdentifier);
	}
}
