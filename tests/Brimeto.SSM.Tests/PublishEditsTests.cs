/*
 * Exercises the PublishEdits service on a real project file: each test creates a new backing file
 * through ProjectManagement, opens one session on it and, when done, disposes the session and
 * deletes the file. Entities are published by entity id or under an application's native
 * identifier, then checked through reads, sequence numbers, the update feed, deletes, import ids,
 * id mappings and observer lists. Round trips are compared as DataContract XML rather than by each
 * contract's own equality. The publisher and application ids are static, so every test in a run
 * uses the same two.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Transactions;
using System.Xml;
using Brimeto.SSM.Contracts;
using Brimeto.Survey.Project.SyncService;
using Xunit;

namespace Brimeto.SSM.Tests
{
    /// <summary>
    /// Each test opens a session, as the host does, on a new project file.
    /// </summary>
    public sealed class PublishEditsTests : IDisposable
    {
        /// <summary>
        /// Every publish and delete in these tests passes this id, and GetPublisher and
        /// GetPublisherMapped are expected to hand it back.
        /// </summary>
        private static readonly Guid Publisher = Guid.NewGuid();
        /// <summary>
        /// All native identifiers here belong to this application, and reverse lookups, mapped
        /// feeds and mapping pages are asked for it.
        /// </summary>
        private static readonly Guid Application = Guid.NewGuid();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own file and its own
        /// service.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
        private readonly PublishEdits service = new PublishEdits();

        /// <summary>
        /// The file must exist before Initialize, which throws FileNotFoundException on a missing
        /// file; the ProjectManagement instance is disposed before the session opens.
        /// </summary>
        public PublishEditsTests()
        {
            using (ProjectManagement management = new ProjectManagement())
            {
                management.CreateBackingFile(path);
            }
            service.Initialize(path);
        }

        public void Dispose()
        {
            service.Dispose();
            File.Delete(path);
        }

        /// <summary>
        /// Only X varies: At(2) gives (2, 2, 3), so the three vectors of an Image get distinct
        /// values.
        /// </summary>
        private static SystemAndCoordinate At(double x)
        {
            return new SystemAndCoordinate { System = "WGS84", Coordinates = new Tuple3D { X = x, Y = 2, Z = 3 } };
        }

        private static Point NewPoint()
        {
            // Each call draws a new EntityId, so points made here never collide even though all
            // share the name P and the same location.
            return new Point { EntityId = Guid.NewGuid(), Name = "P", Location = At(1) };
        }

        private static NativeIdentifier Native(string name)
        {
            // Identifiers from separate calls are compared with Assert.Equal, so the tests rely on
            // NativeIdentifier comparing by its two values.
            return new NativeIdentifier { ApplicationIdentifier = Application, ApplicationSpecifiedName = name };
        }

        private static string Xml(Entity entity)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                // The serializer is made for the base Entity type, so the XML also records the
                // concrete type and two strings match only when type and every data member agree.
                new DataContractSerializer(typeof(Entity)).WriteObject(writer, entity);
            }
            return text.ToString();
        }

        [Fact]
        public void SessionOpensOnceAndOnlyOnAnExistingFile()
        {
            // The constructor already initialized this service, so a second Initialize must throw,
            // while a service never initialized throws ObjectDisposedException when used.
            Assert.Throws<InvalidOperationException>(() => service.Initialize(path));

            using (PublishEdits fresh = new PublishEdits())
            {
                Assert.Throws<ObjectDisposedException>(() => fresh.CurrentSequenceNumber());
                Assert.Throws<FileNotFoundException>(() => fresh.Initialize(path + ".missing"));
            }
        }

        [Fact]
        public void PublishedEntitiesOfEveryContractReadBackEqual()
        {
            Guid pointId = Guid.NewGuid();
            Guid stationId = Guid.NewGuid();
            Entity[] entities =
            {
                new Point { EntityId = pointId, Name = "P1", Location = At(1) },
                new Station { EntityId = stationId, PointId = pointId, InstrumentHeight = 1.5 },
                new StationSetup { EntityId = Guid.NewGuid(), StationId = stationId, Orientation = new Orientation { Pitch = 1, Yaw = 2, Roll = 3 } },
                new RelativeFilePath { EntityId = Guid.NewGuid(), Path = "photos/1.jpg" },
                new Image
                {
                    EntityId = Guid.NewGuid(), Path = "photos/1.jpg", CameraOrigin = At(1), ViewDirection = At(2), UpDirection = At(3),
                    ImageWidth = 640, ImageHeight = 480, FocalLength = 35, OpticalCenter = new Tuple2D { X = 320, Y = 240 }
                },
            };

            // Starting from whatever the new file reports, each publish must return a strictly
            // larger number that CurrentSequenceNumber then reports.
            long last = service.CurrentSequenceNumber();
            foreach (Entity entity in entities)
            {
                long sequence = service.Publish(entity, Publisher);
                Assert.True(sequence > last);
                Assert.Equal(sequence, service.CurrentSequenceNumber());
                last = sequence;
            }

            foreach (Entity entity in entities)
            {
                Assert.Equal(Xml(entity), Xml(service.Retrieve(entity.EntityId)));
                Assert.Equal(Publisher, service.GetPublisher(entity.EntityId));
            }
            // An id that was never published reads back as null rather than throwing.
            Assert.Null(service.Retrieve(Guid.NewGuid()));
        }

        [Fact]
        public void EntityPublishedUnderANativeIdReadsBackUnderIt()
        {
            Point point = NewPoint();
            // Every Native("P1") call builds a new identifier, so the mapped reads below find the
            // entity by value, not by reference.
            service.PublishMapped(Native("P1"), point, Publisher);

            Assert.Equal(Xml(point), Xml(service.RetrieveMapped(Native("P1"))));
            Assert.Equal(Publisher, service.GetPublisherMapped(Native("P1")));
        }

        [Fact]
        public void NativeNameLongerThan384CharactersIsRefusedAndWritesNothing()
        {
            long before = service.CurrentSequenceNumber();
            Point point = NewPoint();

            // 385 is one character past the limit; the refusal must come before any write, since
            // neither the sequence number nor the entity shows a change afterwards.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.PublishMapped(Native(new string('n', 385)), point, Publisher));
            Assert.Equal(before, service.CurrentSequenceNumber());
            Assert.Null(service.Retrieve(point.EntityId));
        }

        [Fact]
        public void DeletedEntitiesReadAsNullAndShowAsDeletesInTheFeed()
        {
            Point byId = NewPoint();
            Point byName = NewPoint();
            long published = service.Publish(byId, Publisher);
            service.PublishMapped(Native("P2"), byName, Publisher);

            long deleted = service.Delete(byId.EntityId, Publisher);
            long deletedMapped = service.DeleteMapped(Native("P2"));

            // Deletes take new sequence numbers after the publish, in the order they were called.
            Assert.True(deleted > published);
            Assert.True(deletedMapped > deleted);
            Assert.Null(service.Retrieve(byId.EntityId));
            Assert.Null(service.RetrieveMapped(Native("P2")));
            // GetUpdates(n) lists sequences after n, as the paging test shows, so starting at
            // published - 1 covers the publish; Single proves the entity appears once, only as its
            // later delete with no signature.
            UpdateResult update = service.GetUpdates(published - 1).Single(u => u.EntityId == byId.EntityId);
            Assert.Equal(UpdateAction.Delete, update.UpdateAction);
            Assert.Equal(deleted, update.Sequence);
            Assert.Null(update.EntitySignature);
            // Deleting a name that was never mapped throws InvalidDataException, unlike reading an
            // unknown id, which gives null.
            Assert.Throws<InvalidDataException>(() => service.DeleteMapped(Native("never mapped")));
        }

        [Fact]
        public void ImportIdFindsItsEntityAndCanBePublishedOnce()
        {
            Guid entityId = Guid.NewGuid();
            service.PublishImportedEntityId("AB-1", entityId);

            Assert.Equal(entityId, service.FindImportEntityId("AB-1"));
            // An import id is taken once: publishing AB-1 again, even for another entity, throws,
            // while an unknown import id looks up as Guid.Empty.
            Assert.Throws<InvalidOperationException>(() => service.PublishImportedEntityId("AB-1", Guid.NewGuid()));
            Assert.Equal(Guid.Empty, service.FindImportEntityId("AB-2"));
        }

        [Fact]
        public void MappingsReadBothWaysAndANewMappingOfANameReplacesTheOld()
        {
            Guid first = Guid.NewGuid();
            Guid second = Guid.NewGuid();
            service.PublishMapping(Native("A"), first);
            Assert.Equal(first, service.RetrieveMappingByNativeId(Native("A")));
            // The reverse lookup needs the application as well as the entity id, since one entity
            // may carry names from several applications.
            Assert.Equal(Native("A"), service.RetrieveMappingByEntityId(first, Application));

            service.PublishMapping(Native("A"), second);
            Assert.Equal(second, service.RetrieveMappingByNativeId(Native("A")));
            // Remapping A to the second entity drops the first entity's mapping, so its reverse
            // lookup now gives the default identifier.
            Assert.Equal(default(NativeIdentifier), service.RetrieveMappingByEntityId(first, Application));

            // Publishing the mapping that already stands leaves the caller's transaction able to commit.
            using (TransactionScope scope = new TransactionScope())
            {
                service.PublishMapping(Native("A"), second);
                // If republishing the standing mapping threw or aborted the ambient transaction,
                // Complete or disposing the scope would throw and fail the test.
                scope.Complete();
            }

            service.PublishMapping(Native("B"), Guid.NewGuid());
            service.PublishMapping(Native("C"), Guid.NewGuid());
            // A, B and C are the application's only mappings, so a page of ten from offset 0 holds
            // all three; the page at offset 1 of size 1 must equal the second of those, so both
            // pages share one order.
            IList<IdMappingTuple> all = service.RetrieveApplicationMappingPage(Application, 0, 10);
            Assert.Equal(3, all.Count);
            Assert.Equal(all.Skip(1).Take(1), service.RetrieveApplicationMappingPage(Application, 1, 1));
        }

        [Fact]
        public void UpdateFeedPagesByHundredsAndFiltersByType()
        {
            // On a new file, 120 points and then one file take sequences 1 to 121.
            for (int i = 0; i < 120; i++)
            {
                service.Publish(NewPoint(), Publisher);
            }
            RelativeFilePath file = new RelativeFilePath { EntityId = Guid.NewGuid(), Path = "a.txt" };
            service.Publish(file, Publisher);

            IList<UpdateResult> first = service.GetUpdates(0);
            Assert.Equal(100, first.Count);
            // A page holds at most 100 updates, and the next page starts after the last sequence
            // seen, here 100, leaving 21.
            IList<UpdateResult> rest = service.GetUpdates(first.Last().Sequence);
            Assert.Equal(21, rest.Count);
            // Sequences run from 1 with no gaps and come back in ascending order across pages.
            Assert.Equal(Enumerable.Range(1, 121).Select(i => (long)i), first.Concat(rest).Select(u => u.Sequence));
            // The last update is the file's first publish, which the feed reports as Modify.
            Assert.Equal(UpdateAction.Modify, rest.Last().UpdateAction);

            // The filter takes the full contract type name; 120 points still give one page of 100.
            Assert.Equal(100, service.GetUpdatesToType(0, "Brimeto.SSM.Contracts.Point").Count);
            Assert.Equal(file.EntityId, service.GetUpdatesToType(0, "Brimeto.SSM.Contracts.RelativeFilePath").Single().EntityId);
            // An unknown type name throws InvalidOperationException rather than giving an empty
            // list.
            Assert.Throws<InvalidOperationException>(() => service.GetUpdatesToType(0, "Brimeto.SSM.Contracts.Unknown"));
        }

        [Fact]
        public void MappedUpdateFeedsCarryTheApplicationsNames()
        {
            Point named = NewPoint();
            Point unnamed = NewPoint();
            service.PublishMapped(Native("P1"), named, Publisher);
            service.Publish(unnamed, Publisher);

            // The mapped feed attaches the application's native identifier to each update; an
            // entity with no mapping gets an identifier whose name is null.
            IList<UpdateResult> updates = service.GetUpdatesMapped(0, Application);
            Assert.Equal(Native("P1"), updates.Single(u => u.EntityId == named.EntityId).CorrespondingNativeId);
            Assert.Null(updates.Single(u => u.EntityId == unnamed.EntityId).CorrespondingNativeId.ApplicationSpecifiedName);

            // First is the named point because it was published before the unnamed one and the
            // feed runs in sequence order.
            UpdateResult typed = service.GetUpdatesToTypeMapped(0, "Brimeto.SSM.Contracts.Point", Application).First();
            Assert.Equal(named.EntityId, typed.EntityId);
            Assert.Equal(Native("P1"), typed.CorrespondingNativeId);
        }

        [Fact]
        public void ObservedEntitiesPageInInsertionOrderAndClear()
        {
            Guid observer = Guid.NewGuid();
            Guid[] observed = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            service.AddObservedEntities(observer, observed);

            // Observed ids come back in the order they were added, and offset 1 with size 1 gives
            // the second.
            Assert.Equal(observed, service.GetObservedEntities(observer, 0, 10));
            Assert.Equal(observed.Skip(1).Take(1), service.GetObservedEntities(observer, 1, 1));

            // Clearing removes every entity this observer had recorded.
            service.ClearObserved(observer);
            Assert.Empty(service.GetObservedEntities(observer, 0, 10));
        }

        [Fact]
        public void MappedObservationRecordsMappedTargetsAndReturnsTheOthers()
        {
            Guid observer = Guid.NewGuid();
            Guid target = Guid.NewGuid();
            service.PublishMapping(Native("observer"), observer);
            service.PublishMapping(Native("target"), target);

            // Observer and targets are resolved through their mappings: the mapped target is
            // recorded by entity id, and the unmapped name comes back in the returned list.
            IList<NativeIdentifier> missing = service.AddObservedMapped(Native("observer"), new[] { Native("target"), Native("unknown") });

            Assert.Equal(new[] { Native("unknown") }, missing);
            // The record is kept under the observer's entity id, so the unmapped call sees it too.
            Assert.Equal(new[] { target }, service.GetObservedEntities(observer, 0, 10));
            // The mapped read turns each observed entity back into the application's native
            // identifier.
            IdMappingTuple observed = service.GetObservedMapped(Native("observer"), 0, 10, Application).Single();
            Assert.Equal(target, observed.EntityId);
            Assert.Equal(Native("target"), observed.NativeId);
        }

        [Fact]
        public void ObserverWithoutApplicationOrMappingIsRefused()
        {
            NativeIdentifier noApplication = new NativeIdentifier { ApplicationIdentifier = Guid.Empty, ApplicationSpecifiedName = "x" };
            // An identifier with an empty application throws ArgumentException, while a
            // well-formed name with no mapping throws ArgumentOutOfRangeException; empty target
            // lists show both checks come before any targets are handled.
            Assert.Throws<ArgumentException>(() => service.AddObservedMapped(noApplication, new NativeIdentifier[0]));
            Assert.Throws<ArgumentException>(() => service.GetObservedMapped(noApplication, 0, 10, Application));
            Assert.Throws<ArgumentOutOfRangeException>(() => service.AddObservedMapped(Native("unmapped"), new NativeIdentifier[0]));
            Assert.Throws<ArgumentOutOfRangeException>(() => service.GetObservedMapped(Native("unmapped"), 0, 10, Application));
        }
    }
}
