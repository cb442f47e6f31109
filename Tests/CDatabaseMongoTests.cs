/*
 * Runs xUnit tests of CDatabaseMongo against the stub server that CMongoFixture starts. They cover
 * insert and replace through Save, lowercase GUIDs, a failed write reported in the result, the
 * stored shape of the admin models and an integer id generator. Each read goes back through the
 * typed collection and also, through a second raw client on the Admin database, as plain BSON to
 * see which elements were written. The fixture is shared by the class, so all these tests write to
 * one server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using DorsaLix;
using TWS_Constants;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Test model with an integer id, stored in Admin.CCounter; CIntIdGenerator supplies the id
    /// when it is left unset.
    /// </summary>
    [CTargetDatabase(EDorsaLix.Admin)]
    public class CCounter
    {
        [BsonId(IdGenerator = typeof(CIntIdGenerator<CCounter>))]
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class CDatabaseMongoTests : IClassFixture<CMongoFixture>
    {
        private readonly CDatabaseMongo _db;
        private readonly IMongoDatabase _raw;

        public CDatabaseMongoTests(CMongoFixture fixture)
        {
            _db = fixture.Database;
            _raw = new MongoClient("mongodb://" + fixture.Servername).GetDatabase("Admin");
        }

        /// <summary>
        /// Saves the model, then finds it by the id the selector gives, typed into stored and raw
        /// as the return value; Single fails the test if the document is missing or found twice.
        /// </summary>
        private BsonDocument roundTrip<T>(T model, Func<T, string> id, out T stored)
        {
            Assert.True(_db.Save(model).Ok);
            var filter = new BsonDocument("_id", id(model));
            stored = _db.getCollection<T>().Find(filter).Single();
            return _raw.GetCollection<BsonDocument>(typeof(T).Name).Find(filter).Single();
        }

        [Fact]
        public void SaveInsertsReplacesAndQueryableRunsOnTheServer()
        {
            var company = new CCompany { Name = "Alpha" };
            Assert.True(_db.Save(company).Ok);
            // The Guid was empty, so Save let the generator set it on the object, and the result
            // must be lowercase and parse as a GUID.
            Assert.Equal(company.Guid.ToLower(), company.Guid);
            Assert.True(Guid.TryParse(company.Guid, out _));

            company.Name = "Beta";
            Assert.True(_db.Save(company).Ok);

            // The second Save replaced by _id instead of inserting, so exactly one document holds
            // the new name.
            var stored = _db.Queryable<CCompany>().Where(u => u.Guid == company.Guid).ToList();
            Assert.Equal("Beta", Assert.Single(stored).Name);
            Assert.Equal("Admin", _db.getCollection<CCompany>().Database.DatabaseNamespace.DatabaseName);
            Assert.Equal("CCompany", _db.getCollection<CCompany>().CollectionNamespace.CollectionName);
        }

        [Fact]
        public void SaveKeepsAGivenGuidInLowerCase()
        {
            string guid = Guid.NewGuid().ToString().ToUpper();
            var container = new CContainer { Guid = guid, Name = "C1" };
            // The GUID is given in upper case but looked up lowered, so the find succeeds only if
            // Save stored it lowered.
            roundTrip(container, u => guid.ToLower(), out var stored);
            Assert.Equal("C1", stored.Name);
        }

        [Fact]
        public void SaveReportsAFailedWrite()
        {
            // Port 1 with a 200 ms server selection timeout makes the write fail quickly; Save
            // catches the exception and puts its message in ErrorMessage.
            var result = new CDatabaseMongo("127.0.0.1:1/?serverSelectionTimeoutMS=200").Save(new CCompany());
            Assert.False(result.Ok);
            Assert.NotEmpty(result.ErrorMessage);
        }

        [Fact]
        public void AdminModelsAreStoredWithTheirBsonAttributes()
        {
            var role = new CAdminRole { Name = "R", Roles = new List<CRole> { new CRole { Name = "r1", Read = true } } };
            var user = new CAdminUser { Username = "u", CompaniesGuids = new List<string> { "c1" }, Role = role, CompaniesList = new List<CMiniData>() };

            var raw = roundTrip(user, u => u.Guid, out var storedUser);
            // Role and CompaniesList were set but are absent from the raw document, and Role and
            // ContainersGuids read back null.
            Assert.False(raw.Contains("Role") || raw.Contains("CompaniesList") || raw.Contains("ContainersGuids"));
            Assert.Equal(new[] { "c1" }, storedUser.CompaniesGuids);
            Assert.Null(storedUser.Role);
            Assert.Null(storedUser.ContainersGuids);

            roundTrip(role, u => u.Guid, out var storedRole);
            Assert.True(Assert.Single(storedRole.Roles).Read);

            var session = new CAdminSession { AdminUser = user, Start = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc) };
            roundTrip(session, u => u.Token, out var storedSession);
            Assert.Equal("u", storedSession.AdminUser.Username);

            var bots = new CBotsGroup { ApplicationGuid = "app" };
            // A null Devices list is not written at all, while an empty list is stored as an empty
            // array.
            Assert.False(roundTrip(bots, u => u.Guid, out _).Contains("Devices"));
            bots.Devices = new List<CDevice>();
            Assert.Empty(roundTrip(bots, u => u.Guid, out _)["Devices"].AsBsonArray);

            var plan = new CDialingPlan { ExternalPrefix = "0" };
            Assert.False(roundTrip(plan, u => u.Guid, out var storedPlan).Contains("DialingPlanRules"));
            Assert.Equal("0", storedPlan.ExternalPrefix);

            var authorization = new CAuthorization { GuidWho = "who", GuidWhat = "what" };
            Assert.Equal("what", roundTrip(authorization, u => u.Guid, out _)["GuidWhat"]);

            var rule = new CCallbackGroupRule { AuthorizedNumbers = "100;101", Priority = 2 };
            roundTrip(rule, u => u.Guid, out var storedRule);
            Assert.Equal("100;101", storedRule.AuthorizedNumbers);

            var container = new CContainer { Name = "Ct", CompaniesGuid = new List<string> { "c1" } };
            roundTrip(container, u => u.Guid, out var storedContainer);
            Assert.Equal(new[] { "c1" }, storedContainer.CompaniesGuid);
        }

        [Fact]
        public void IntIdGeneratorGivesOneThenTheHighestIdPlusOne()
        {
            var first = new CCounter { Name = "a" };
            Assert.True(_db.Save(first).Ok);
            Assert.Equal(1, first.ID);

            Assert.True(_db.Save(new CCounter { ID = 41, Name = "b" }).Ok);
            var next = new CCounter { Name = "c" };
            Assert.True(_db.Save(next).Ok);
            Assert.Equal(42, next.ID);
            Assert.Equal(3, _db.Queryable<CCounter>().Count());
        }
    }
}
