/*
 * MongoDB id generator that produces lowercase Guid strings; IsEmpty tells the driver which ids
 * still need one.
 */
using MongoDB.Bson.Serialization;
using System;

namespace DorsaLix
{
    public class CGuidGenerator : IIdGenerator
    {
        /// <summary>
        /// Reuses the document's Guid property when it is non-empty, parsing it (which throws on
        /// text that is not a Guid); otherwise it creates a new Guid. Either way the result is
        /// returned in lowercase hyphenated form.
        /// </summary>
        public object GenerateId(object container, object document)
        {
            Guid tmp = Guid.NewGuid();
            if (document != null)
            {
                System.Reflection.PropertyInfo prop = document.GetType().GetProperty("Guid");
                if (prop != null)
                {
                    object obj = prop.GetValue(document, null);
                    if (!this.IsEmpty(obj))
                    {
                        tmp = new Guid(obj.ToString());
                    }
                }
            }
            return tmp.ToString().ToLower();
        }

        public bool IsEmpty(object id)
        {
            return id == null || id.ToString() == string.Empty || id.ToString() == Guid.Empty.ToString();
        }
    }
}
