using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using DaldaTor;
using DorsaLix;

namespace FenroNix
{
    public class CDbManager : CDatabaseMongo
    {
        public CDbManager(string servername)
            : base(servername)
        {
        }

        /// <summary>
        /// The distinct directories of the contacts of the domains. With excludeUserImports, the
        /// directories of user imports (contacts that are users) are left out.
        /// </summary>
        public string[] GetAllDirectoriesGuids(CDomain[] domains, bool excludeUserImports)
        {
            string[] domainGuids = domains.Select(d => d.Guid).ToArray();
            var contacts = Queryable<CContact>().Where(u => domainGuids.Contains(u.DomainGuid));
            if (excludeUserImports)
                contacts = contacts.Where(u => !u.IsUser);

            return contacts.Select(u => u.DirectoryInfos.DirectoryGuid).Distinct().ToArray();
        }

        /// <summary>
        /// Makes the contact a person of its own again: PersonGuid becomes its Guid and its
        /// internal keys are emptied. With an email, the contacts of its domain that carry that
        /// email and have it as their person get their own Guid as PersonGuid.
        /// </summary>
        public CResult UnMergeContact(string guid, string email)
        {
            CResult result = new CResult();
            try
            {
                var collection = getCollection<CContact>();
                var filterContact = Builders<CContact>.Filter.Eq("_id", guid);
                var contact = collection.Find(filterContact).FirstOrDefault();
                if (contact == null)
                    throw new Exception($"Contact {guid} introuvable");

                var update = Builders<CContact>.Update.Set("PersonGuid", guid).Set("DirectoryInfos.InternalKeys", new List<string>());
                if (!collection.UpdateOne(filterContact, update).IsAcknowledged)
                    throw new Exception("UpdateFailed");

                if (email != null)
                {
                    var filterMerged = Builders<CContact>.Filter.And(
                        Builders<CContact>.Filter.Eq("DomainGuid", contact.DomainGuid),
                        Builders<CContact>.Filter.Eq("Emails.Value", email),
                        Builders<CContact>.Filter.Eq("PersonGuid", guid),
                        Builders<CContact>.Filter.Ne("_id", guid));

                    foreach (var merged in collection.Find(filterMerged).ToList())
                    {
                        var updateMerged = Builders<CContact>.Update.Set("PersonGuid", merged.Guid);
                        if (!collection.UpdateOne(Builders<CContact>.Filter.Eq("_id", merged.Guid), updateMerged).IsAcknowledged)
                            throw new Exception("UpdateFailed");
                    }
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
