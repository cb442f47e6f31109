using System;
using System.Linq;
using System.Reflection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using DaldaTor;

namespace DorsaLix
{
    /// <summary>
    /// Access to the MongoDB server named "host" or "host:port". A type is stored in the database
    /// of its CTargetDatabase, in the collection named after the type.
    /// </summary>
    public class CDatabaseMongo
    {
        private MongoClient _client;

        public CDatabaseMongo(string servername)
        {
            _client = new MongoClient("mongodb://" + servername);
        }

        public IMongoCollection<T> getCollection<T>()
        {
            var target = typeof(T).GetCustomAttribute<CTargetDatabaseAttribute>();
            return _client.GetDatabase(target.Database.ToString()).GetCollection<T>(typeof(T).Name);
        }

        public IQueryable<T> Queryable<T>()
        {
            return getCollection<T>().AsQueryable();
        }

        /// <summary>
        /// Inserts a document whose id is empty, so its IdGenerator gives it one; otherwise
        /// replaces the stored one, inserting it when missing. A given GUID is kept, lowered.
        /// </summary>
        public CResult Save<T>(T document)
        {
            CResult result = new CResult();
            try
            {
                var collection = getCollection<T>();
                var idProvider = (IBsonIdProvider)BsonSerializer.LookupSerializer<T>();
                idProvider.GetDocumentId(document, out object id, out _, out IIdGenerator idGenerator);

                if (idGenerator != null && idGenerator.IsEmpty(id))
                    collection.InsertOne(document);
                else
                {
                    if (idGenerator is CGuidGenerator)
                        idProvider.SetDocumentId(document, id = idGenerator.GenerateId(collection, document));
                    collection.ReplaceOne(new BsonDocument("_id", BsonValue.Create(id)), document, new ReplaceOptions { IsUpsert = true });
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                result.ErrorMessage = e.Message;
            }

            return result;
        }
    }
}
