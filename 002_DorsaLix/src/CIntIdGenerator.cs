/*
 * MongoDB id generator for integer keys that returns the next number after the highest _id in the
 * collection.
 */
using System;
using System.Linq;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace DorsaLix
{
    public class CIntIdGenerator<T> : IIdGenerator
    {
        /// <summary>
        /// The container must be the target IMongoCollection&lt;T&gt;. An empty collection yields
        /// 1; otherwise the document with the largest _id is read and its int ID plus one is
        /// returned, so a highest ID of 41 gives 42. An ID that is not an int yields -1.
        /// </summary>
        public object GenerateId(object container, object document)
        {
            IMongoCollection<T> col = (IMongoCollection<T>)container;

            var obj = col.Find(FilterDefinition<T>.Empty).Sort(Builders<T>.Sort.Descending("_id"))
                       .Limit(1).FirstOrDefault();

            if (obj == null)
            {
                return 1; // start with 1
            }

            System.Reflection.PropertyInfo prop = obj.GetType().GetProperty("ID");

            // IF ID (PK) type is Int
            if (prop.PropertyType == typeof(int))
            {
                int intId = (int)prop.GetValue(obj, null);
                intId = (obj != null) ? intId + 1 : 1;

                return intId;
            }
            else
            {
                return -1;
            }
        }

        public bool IsEmpty(object id)
        {
            // Only an int 0 counts as empty, so any other value or type is kept as given.
            return id is int && (int)id == 0;
        }

    }
}
