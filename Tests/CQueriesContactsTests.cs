/*
 * Tests CQueriesContacts on contacts stored in the shared stub server. They cover bulk updates by
 * directory, setting presences offline, enabling users by domain, lookups by email or phone,
 * appending custom values, presences per type, and group membership queries and removals. Each
 * test instance draws a fresh random domain GUID, and add stamps it on contacts that have none, so
 * domain-filtered queries do not see the contacts of other tests; get rereads a contact by Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using DorsaLix;
using SELDAREX_Constants;
using Xunit;

namespace Tests
{
    public class CQueriesContactsTests : IClassFixture<CMongoFixture>
    {
        private readonly CDatabaseMongo _db;
        private readonly CQueriesContacts _queries;
        private readonly string _domain = Guid.NewGuid().ToString();

        public CQueriesContactsTests(CMongoFixture fixture)
        {
            _db = fixture.Database;
            _queries = new CQueriesContacts(_db);
        }

        private CContact add(CContact contact)
        {
            // An explicit domain such as "other" is kept, which the domain filtering checks rely
            // on.
            contact.DomainGuid = contact.DomainGuid ?? _domain;
            Assert.True(_db.Save(contact).Ok);
            return contact;
        }

        private CContact get(CContact contact)
        {
            return _db.Queryable<CContact>().Single(u => u.Guid == contact.Guid);
        }

        private static CPresenceInfo presence(string statusBusy, string summary)
        {
            return new CPresenceInfo { Type = EPresenceType.User, Status = "SET", StatusBusy = statusBusy, Summary = summary };
        }

        [Fact]
        public void SetContactsPriorityAndDirectoryGuidChangeOnlyThatDirectory()
        {
            var inDir = add(new CContact { DirectoryInfos = new CDirectoryInfos { DirectoryGuid = "dirA", Priority = 1 } });
            var other = add(new CContact { DirectoryInfos = new CDirectoryInfos { DirectoryGuid = "dirB", Priority = 1 } });

            // The priority is set before the rename, since dirA matches nothing afterwards; only
            // the dirA contact goes from 1 to 5 and to dirC, while the dirB contact keeps 1 and
            // dirB.
            Assert.True(_queries.SetContactsPriority("dirA", 5).Ok);
            Assert.True(_queries.SetContactsDirectoryGuid("dirA", "dirC").Ok);

            Assert.Equal(5, get(inDir).DirectoryInfos.Priority);
            Assert.Equal("dirC", get(inDir).DirectoryInfos.DirectoryGuid);
            Assert.Equal(1, get(other).DirectoryInfos.Priority);
            Assert.Equal("dirB", get(other).DirectoryInfos.DirectoryGuid);
        }

        [Fact]
        public async Task SetAllContactsOfflineKeepsThePreviousStateAcrossBatches()
        {
            // 150 contacts are inserted in one call with preset Guids, each with a type 1 presence
            // and a User presence that has its own summary.
            var contacts = Enumerable.Range(0, 150).Select(i => new CContact
            {
                Guid = Guid.NewGuid().ToString(),
                DomainGuid = _domain,
                Presences = new List<CPresenceInfo> { new CPresenceInfo { Type = (EPresenceType)1, StatusBusy = "AWAY" }, presence("BUSY", "meeting " + i) }
            }).ToList();
            _db.getCollection<CContact>().InsertMany(contacts);

            Assert.True((await _queries.SetAllContactsOffline()).Ok);

            foreach (var contact in contacts.Select(get))
            {
                // In the User presence, BUSY moves to LastStatusBusy and the summary to
                // LastSummary, StatusBusy becomes OFFLINE and Status becomes EVENTSVCUPDATE; the
                // type 1 presence keeps AWAY.
                var user = contact.Presences[1];
                Assert.Equal(new[] { "OFFLINE", "EVENTSVCUPDATE", "BUSY" }, new[] { user.StatusBusy, user.Status, user.LastStatusBusy });
                Assert.StartsWith("meeting ", user.LastSummary);
                Assert.Equal("AWAY", contact.Presences[0].StatusBusy);
            }
        }

        [Fact]
        public void SetEnableUsersByDomainChangesOnlyTheUsersOfThatDomain()
        {
            var user = add(new CContact { IsUser = true, UserInfos = new CUserInfos { Enabled = true } });
            var notUser = add(new CContact { UserInfos = new CUserInfos { Enabled = true } });
            var otherDomain = add(new CContact { DomainGuid = "other", IsUser = true, UserInfos = new CUserInfos { Enabled = true } });

            // Only the user of this domain is disabled; the non-user and the user of the other
            // domain stay enabled, and passing true enables the user again.
            Assert.True(_queries.SetEnableUsersByDomain(_domain, false).Ok);
            Assert.False(get(user).UserInfos.Enabled);
            Assert.True(get(notUser).UserInfos.Enabled);
            Assert.True(get(otherDomain).UserInfos.Enabled);

            Assert.True(_queries.SetEnableUsersByDomain(_domain, true).Ok);
            Assert.True(get(user).UserInfos.Enabled);
        }

        [Fact]
        public void GetUserByEmailOrPhoneNumberFindsAnyOfThemInTheDomain()
        {
            var contact = add(new CContact
            {
                Emails = new List<CContactInfo> { new CContactInfo { Value = "a@x.fr" }, new CContactInfo { Value = "b@x.fr" } },
                Devices = new List<CDevice> { new CDevice { Number = "100" }, new CDevice { Number = "200" } }
            });
            add(new CContact { DomainGuid = "other", Emails = new List<CContactInfo> { new CContactInfo { Value = "c@x.fr" } } });

            Assert.Equal(contact.Guid, _queries.GetUserByEmail(_domain, "b@x.fr").Result.Guid);
            Assert.Equal(contact.Guid, _queries.GetUserByPhoneNumber(_domain, "200").Result.Guid);

            // An email that exists only in another domain gives Ok with a null Result, not an
            // error.
            var none = _queries.GetUserByEmail(_domain, "c@x.fr");
            Assert.True(none.Ok);
            Assert.Null(none.Result);
            Assert.Null(_queries.GetUserByPhoneNumber(_domain, "300").Result);
        }

        [Fact]
        public void SetCustomAppendsAlsoWhenCustomsIsNull()
        {
            var contact = add(new CContact());

            // The contact was saved with Customs null, so the first call must create the list, and
            // both values end up in call order.
            Assert.True(_queries.SetCustom(contact.Guid, new CContactInfo { Value = "one" }).Ok);
            Assert.True(_queries.SetCustom(contact.Guid, new CContactInfo { Value = "two" }).Ok);

            Assert.Equal(new[] { "one", "two" }, get(contact).Customs.Select(u => u.Value));
        }

        [Fact]
        public void SetPresenceContactAddsUpdatesAndDeletesThePresenceOfAType()
        {
            var contact = add(new CContact());

            // Presences are keyed by Type: a new type is appended, the same type replaces its
            // entry in place (BUSY becomes FREE at index 0), and true as the third argument
            // removes that type's entry, leaving only AWAY.
            Assert.True(_queries.SetPresenceContact(contact.Guid, presence("BUSY", "first")).Ok);
            Assert.True(_queries.SetPresenceContact(contact.Guid, new CPresenceInfo { Type = (EPresenceType)1, StatusBusy = "AWAY" }).Ok);
            Assert.Equal(new[] { "BUSY", "AWAY" }, get(contact).Presences.Select(u => u.StatusBusy));

            Assert.True(_queries.SetPresenceContact(contact.Guid, presence("FREE", "second")).Ok);
            Assert.Equal(new[] { "FREE", "AWAY" }, get(contact).Presences.Select(u => u.StatusBusy));
            Assert.Equal("second", get(contact).Presences[0].Summary);

            Assert.True(_queries.SetPresenceContact(contact.Guid, presence(null, null), true).Ok);
            Assert.Equal(new[] { "AWAY" }, get(contact).Presences.Select(u => u.StatusBusy));
        }

        private CContact group(ETypeContact type, string name, string[] owners, string[] users)
        {
            return add(new CContact { Type = (int)type, Firstname = name, GroupCollab = new CGroupCollab { Ownerguids = owners.ToList(), Userguids = users.ToList() } });
        }

        [Fact]
        public void GroupCollabQueriesFindTheGroupsOfTheirUsers()
        {
            var collab = group(ETypeContact.GroupCollab, "Team", new[] { "o1" }, new[] { "u1", "u2" });
            var duo = group(ETypeContact.GroupDuo, "Duo", new[] { "o1" }, new[] { "u1" });
            var plain = add(new CContact { Firstname = "Plain" });

            Assert.Equal("Team", _queries.GetGroupCollab(collab.Guid).Result.Firstname);
            // A plain contact of Type 0 or an unknown Guid gives an error message.
            Assert.NotNull(_queries.GetGroupCollab(plain.Guid).ErrorMessage);
            Assert.NotNull(_queries.GetGroupCollab("unknown").ErrorMessage);

            int collabType = (int)ETypeContact.GroupCollab;
            // Here the domain, the type and the owners must match and the given users must be in
            // the group: u2 alone finds Team, u3 finds nothing, and a given name must also match,
            // so Other finds nothing.
            Assert.Equal(collab.Guid, _queries.GetContactGroupCollab(_domain, null, new[] { "o1" }, new[] { "u2" }, collabType).Result.Guid);
            Assert.Equal(collab.Guid, _queries.GetContactGroupCollab(_domain, "Team", new[] { "o1" }, new[] { "u1" }, collabType).Result.Guid);
            Assert.Null(_queries.GetContactGroupCollab(_domain, "Other", new[] { "o1" }, new[] { "u1" }, collabType).Result);
            Assert.Null(_queries.GetContactGroupCollab(_domain, null, new[] { "o1" }, new[] { "u3" }, collabType).Result);

            // Only Userguids count: u1 is in both groups, the type argument narrows the result to
            // the duo, and o1, only an owner, finds none.
            var all = _queries.GetAllGroupCollab("u1").Result.Select(u => u.Guid);
            Assert.Equal(new[] { collab.Guid, duo.Guid }.OrderBy(u => u), all.OrderBy(u => u));
            Assert.Equal(duo.Guid, Assert.Single(_queries.GetAllGroupCollab("u1", (int)ETypeContact.GroupDuo).Result).Guid);
            Assert.Empty(_queries.GetAllGroupCollab("o1").Result);
        }

        [Fact]
        public void DeleteUsersTakesTheGuidsOutOfTheGroups()
        {
            // o1 and u1 are put both in the owners and in the users, which shows which lists each
            // removal touches.
            var collab = group(ETypeContact.GroupCollab, "Team", new[] { "o1", "o2" }, new[] { "o1", "u1", "u2" });
            var duo = group(ETypeContact.GroupDuo, "Duo", new[] { "o1", "u1" }, new[] { "o1", "u1" });

            // Removes o1 and u1 from both lists of Team but leaves the duo's owners unchanged.
            Assert.Null(_queries.DeleteUsersFromGroups(new[] { "o1", "u1" }).ErrorMessage);
            Assert.Equal(new[] { "o2" }, get(collab).GroupCollab.Ownerguids);
            Assert.Equal(new[] { "u2" }, get(collab).GroupCollab.Userguids);
            Assert.Equal(new[] { "o1", "u1" }, get(duo).GroupCollab.Ownerguids);

            // Takes o1 out of the duo's owners only; its users still hold o1.
            Assert.Null(_queries.DeleteUsersFromDuoGroups(new[] { "o1" }).ErrorMessage);
            Assert.Equal(new[] { "u1" }, get(duo).GroupCollab.Ownerguids);
            Assert.Equal(new[] { "o1", "u1" }, get(duo).GroupCollab.Userguids);

            Assert.Null(_queries.DeleteUsersFromAllGroups(new[] { "u1", "u2", "o2" }).ErrorMessage);
            Assert.Empty(get(collab).GroupCollab.Userguids.Concat(get(collab).GroupCollab.Ownerguids));
            Assert.Empty(get(duo).GroupCollab.Ownerguids);
        }

        [Fact]
        public void ToBsonDocumentArrayGivesOneBinaryValuePerItem()
        {
            // Each item is serialized to BSON and wrapped as binary data; deserializing the bytes
            // of the second element gives back b.
            var array = CQueriesContacts.ToBsonDocumentArray(new[] { new CContactInfo { Value = "a" }, new CContactInfo { Value = "b" } });

            Assert.Equal(2, array.Count);
            var bytes = array[1].AsBsonBinaryData.Bytes;
            Assert.Equal("b", MongoDB.Bson.Serialization.BsonSerializer.Deserialize<CContactInfo>(bytes).Value);
        }
    }
}
