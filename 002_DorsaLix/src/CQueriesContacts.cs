/*
 * Reads and updates contact documents in a MongoDB collection through the driver's filter and
 * update builders. Most methods get the typed collection from the shared CDatabaseMongo, run one
 * query or update, and return a CResult. On failure they fill ErrorMessage instead of throwing.
 * The presence updates use the positional "$" operator, so each of those writes pairs "_id" with a
 * "Presences.Type" condition to pick the array element it changes. DeleteUsersFromAllGroups runs
 * the two group-removal methods one after the other, and no state other than the database
 * reference is kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using DaldaTor;

namespace DorsaLix
{
    /// <summary>
    /// Query helper over the contact collection. Every method runs against the database object
    /// given to the constructor.
    /// </summary>
    public class CQueriesContacts
    {
        /// <summary>
        /// Shared database access used by every query. It provides getCollection, Queryable and
        /// Save.
        /// </summary>
        private CDatabaseMongo _databaseMongo;

        public CQueriesContacts(CDatabaseMongo databaseMongo)
        {
            _databaseMongo = databaseMongo;
        }
       
        /// <summary>
        /// Sets "DirectoryInfos.Priority" on every contact whose "DirectoryInfos.DirectoryGuid"
        /// equals guidDirectory. A match count of zero is not reported as an error. Only an
        /// unacknowledged write or an exception fills ErrorMessage.
        /// </summary>
        public CResult SetContactsPriority(string guidDirectory, int newPriority)
        {
            CResult result = new CResult();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();
                var filter = Builders<CContact>.Filter.Eq("DirectoryInfos.DirectoryGuid", guidDirectory);
                var update = Builders<CContact>.Update.Set("DirectoryInfos.Priority", newPriority);
                // IsAcknowledged is false only when the write concern asks for no acknowledgement.
                // Matched and modified counts are not checked.
                var updateRes = collection.UpdateMany(filter, update);
                if (!updateRes.IsAcknowledged)
                    result.ErrorMessage = "UpdateFailed";
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                result.ErrorMessage = e.Message;
            }
           
            return result;
        }


        /// <summary>
        /// Moves every contact from one directory guid to another with a single UpdateMany. Passing
        /// the same guid twice matches the contacts but changes nothing.
        /// </summary>
        public CResult SetContactsDirectoryGuid(string oldGuidDirectory, string newGuidDirectory)
        {
            CResult result = new CResult();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();
                var filter = Builders<CContact>.Filter.Eq("DirectoryInfos.DirectoryGuid", oldGuidDirectory);
                var update = Builders<CContact>.Update.Set("DirectoryInfos.DirectoryGuid", newGuidDirectory);
                var updateRes = collection.UpdateMany(filter, update);
                if (!updateRes.IsAcknowledged)
                    result.ErrorMessage = "UpdateFailed";
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                result.ErrorMessage = e.Message;
            }

            return result;
        }
        /// <summary>
        /// Marks each user-type presence as offline and keeps the previous StatusBusy and Summary
        /// in the Last* fields. Contacts are streamed through a cursor, and one bulk write is sent
        /// per cursor batch.
        /// </summary>
        public async Task<CResult> SetAllContactsOffline()
        {
            CResult result = new CResult();
            string log = "";
            int countDoc = 0;
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();

                // Each condition is tested against the Presences array as a whole, and Ne on an
                // array matches only when no element holds the value. A contact is therefore
                // picked when it has a User presence and either no element has StatusBusy
                // "OFFLINE" or no element has Status "EVENTSVCUPDATE". Contacts already carrying
                // both values are skipped.
                var filter = Builders<CContact>.Filter.And(
                Builders<CContact>.Filter.Eq("Presences.Type", SELDAREX_Constants.EPresenceType.User),
                Builders<CContact>.Filter.Or(
                Builders<CContact>.Filter.Ne("Presences.StatusBusy", "OFFLINE"),
                Builders<CContact>.Filter.Ne("Presences.Status", "EVENTSVCUPDATE")));

                // Pending writes for the current cursor batch. The list is cleared after each bulk
                // write, so its size is bounded by the batch size.
                List<WriteModel<CContact>> listWrites = new List<WriteModel<CContact>>();

                DateTime start;
                DateTime end;
                // start times the whole run. start1 is reset per document, so each logged time
                // covers only building that document's write model, not the save itself.
                var start1 = start = DateTime.Now;

                using (var cursor = await collection.Find(filter).ToCursorAsync())
                {
                    while (await cursor.MoveNextAsync())
                    {
                        foreach (CContact doc in cursor.Current)
                        {
                            

                            string status = "";
                            string summary = "";
                            countDoc++;

                            start1 = DateTime.Now;
                           
                            // The first User element is the one whose old values are kept. If none
                            // were found, the Last* fields would be set to empty strings.
                            for (int i = 0; i < doc.Presences.Count; i++)
                            {
                                if (doc.Presences[i].Type == SELDAREX_Constants.EPresenceType.User)
                                {
                                    status = doc.Presences[i].StatusBusy;
                                    summary = doc.Presences[i].Summary;
                                    break;
                                }
                            }
                           
                            // The update copies the captured values into LastStatusBusy and
                            // LastSummary before StatusBusy is overwritten. Start is set to the
                            // current local time.
                            var update = Builders<CContact>.Update.Set("Presences.$.StatusBusy", "OFFLINE").Set("Presences.$.Status", "EVENTSVCUPDATE").Set("Presences.$.LastStatusBusy", status).Set("Presences.$.LastSummary", summary).Set("Presences.$.Start", BsonDateTime.Create(DateTime.Now));
                            // The "$" in the update resolves to the first Presences element
                            // matched by the "Presences.Type" condition here. Without that
                            // condition the positional update would have no element to target.
                            var filterId = Builders<CContact>.Filter.And(Builders<CContact>.Filter.Eq("_id", doc.Guid),Builders<CContact>.Filter.Eq("Presences.Type", SELDAREX_Constants.EPresenceType.User));

                            listWrites.Add(new UpdateOneModel<CContact>(filterId, update));

                            end = DateTime.Now;
                            // The log string grows by one line per document and is written only
                            // once, after all batches.
                            log += $"{countDoc} Save doc {doc.Guid} takes {(end-start1).TotalMilliseconds}ms \r\n";
                        }

                        if (listWrites.Count > 0)
                        {
                            // If a bulk write throws, the batches already sent stay written and
                            // the catch block reports only the exception message.
                            await collection.BulkWriteAsync(listWrites);
                            listWrites.Clear();
                        }

                    }
                }

             
                end = DateTime.Now;

                CLogger.Debug(log);
                CLogger.Debug($"All {countDoc} docs takes { (end - start).TotalMilliseconds}ms");
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                result.ErrorMessage = e.Message;
            }

            return result;
        }


        /// <summary>
        /// Sets UserInfos.Enabled for all users of a domain. Only users whose flag holds the
        /// opposite value are matched, so with enable=true just the disabled users are touched.
        /// Users with no Enabled field are not matched either way.
        /// </summary>
        public CResult SetEnableUsersByDomain(string guidDomain, bool enable)
        {
            CResult result = new CResult();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();

                var filter = Builders<CContact>.Filter.And(
                        Builders<CContact>.Filter.Eq("IsUser", true),
                        Builders<CContact>.Filter.Eq("DomainGuid", guidDomain),
                        Builders<CContact>.Filter.Eq("UserInfos.Enabled", !enable));

                var update = Builders<CContact>.Update.Set("UserInfos.Enabled", enable);

                var updateRes = collection.UpdateMany(filter, update);
                if (!updateRes.IsAcknowledged)
                    result.ErrorMessage = "UpdateFailed";
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                result.ErrorMessage = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Serializes each item with its runtime type. The resulting bytes go through the implicit
        /// byte[] to BsonValue conversion, so the array holds binary values, not embedded
        /// documents. An empty list gives an empty array, and a null item throws on GetType.
        /// </summary>
        public static  BsonArray ToBsonDocumentArray(IEnumerable list)
        {
            BsonArray result = new BsonArray();
            foreach (var item in list)
            {
                result.Add(item.ToBson(item.GetType()));
            }
            
            return result;
        }

        /// <summary>
        /// Finds the first contact in the domain that has any Emails element whose Value equals
        /// email exactly. When nothing matches, Result is null and ErrorMessage stays unset, so
        /// callers must check Result.
        /// </summary>
        public CResult<CContact> GetUserByEmail(string domainGuid, string email)
        {
            CResult<CContact> result = new CResult<CContact>();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();

                var filter = Builders<CContact>.Filter.And(
                                Builders<CContact>.Filter.Eq("DomainGuid", domainGuid),
                                Builders<CContact>.Filter.Eq("Emails.Value", email));


                result.Result = collection.Find(filter).FirstOrDefault();
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                result.ErrorMessage = e.Message;
            }

            return result;
        }
        
        /// <summary>
        /// Same lookup as by email, matched exactly against any Devices element's Number. For
        /// example, "0612" and "06 12" are different values.
        /// </summary>
        public CResult<CContact> GetUserByPhoneNumber(string domainGuid,string phoneNumber)
        {
            CResult<CContact> result = new CResult<CContact>();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();

                var filter = Builders<CContact>.Filter.And(
                                Builders<CContact>.Filter.Eq("DomainGuid", domainGuid),
                                Builders<CContact>.Filter.Eq("Devices.Number", phoneNumber));

                result.Result = collection.Find(filter).FirstOrDefault();
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                result.ErrorMessage = e.Message;
            }

            return result;
        }



        /// <summary>
        /// Appends a custom entry to a contact's Customs list. An existing list gets a $push. A
        /// missing or null list is created in memory and the whole contact is written back through
        /// Save.
        /// </summary>
        public CResult SetCustom(string guidUser, CContactInfo custom)
        {
            CResult result = new CResult();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();

                var filterUser = Builders<CContact>.Filter.Eq("_id", guidUser);
                // Eq with null matches documents where the field is null or absent, so the
                // negation keeps only contacts that already have a non-null Customs value.
                var filterHasCustom = Builders<CContact>.Filter.Not(Builders<CContact>.Filter.Eq("Customs", BsonNull.Value));
                var filter = Builders<CContact>.Filter.And(filterUser, filterHasCustom);

                var docCustom = collection.Find(filter).Limit(1).FirstOrDefault();
                if (docCustom != null)
                {
                    var update = Builders<CContact>.Update.Push(u => u.Customs,custom);
                    var updateRes = collection.UpdateOne(filterUser, update);
                    if (!updateRes.IsAcknowledged)
                        throw new Exception("UpdateFailed");

                }
                else
                {
                    // This reaches the same contact only if it lacks Customs. If no contact has
                    // guidUser, contact is null and the next line throws, which ends up in
                    // ErrorMessage.
                    var contact = _databaseMongo.Queryable<CContact>().FirstOrDefault(u => u.Customs == null && u.Guid == guidUser);
                    contact.Customs = new  List<CContactInfo>();
                    contact.Customs.Add(custom);

                    _databaseMongo.Save(contact);
                }
              
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                CLogger.Error(e);

            }

            return result;
        }

        /// <summary>
        /// Adds, replaces or removes the presence entry of presenceInfo.Type on one contact. No
        /// matching entry and delete=false pushes a new one. delete=true pulls entries of that
        /// type. Otherwise the fields of the first matching entry are overwritten.
        /// </summary>
        public CResult SetPresenceContact(string guidUser, CPresenceInfo presenceInfo, bool delete=false)
        {
            CResult result = new CResult();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();

                var filterUser = Builders<CContact>.Filter.Eq("_id", guidUser);
                var filterPresences = Builders<CContact>.Filter.Eq("Presences.Type", presenceInfo.Type);
                var filter = Builders<CContact>.Filter.And(filterUser, filterPresences);

                UpdateResult updateRes;

                var docPresence = collection.Find(filter).Limit(1).FirstOrDefault();
                // When delete is true and no entry of that type exists, the else branch runs a
                // pull whose filter matches nothing. That call is acknowledged, so no error is
                // returned.
                if (docPresence == null && !delete)
                {
                    var userContact = collection.Find(filterUser).Limit(1).FirstOrDefault();
                    // $push fails on a field that is null, so a contact with null Presences is
                    // first saved with an empty list. A contact missing from the collection skips
                    // this step, and the push below then matches nothing.
                    if (userContact != null && userContact.Presences == null)
                    {
                        userContact.Presences = new List<CPresenceInfo>(0);

                        var resSave = _databaseMongo.Save(userContact);
                        // The log line shows the save's ErrorMessage and the username when there
                        // is one, otherwise an empty name.
                        CLogger.Info("New save done={0} - contact={1}", resSave.ErrorMessage,
                            userContact.UserInfos != null && !string.IsNullOrEmpty(userContact.UserInfos.Username) ? userContact.UserInfos.Username : "");
                    }

                    var update = Builders<CContact>.Update.Push(u => u.Presences, presenceInfo);
                    updateRes = collection.UpdateOne(filterUser, update);
                }
                else
                {
                    if (delete)
                    {
                        // PullFilter removes every element of the given Type, not only the first.
                        var update = Builders<CContact>.Update.PullFilter(u => u.Presences, (Builders<CPresenceInfo>.Filter.Eq(u => u.Type, presenceInfo.Type)));
                        updateRes = collection.UpdateOne(filter, update);
                    }

                    else
                    {
                        // Type itself is not rewritten, so the entry stays matched by the same
                        // filter. Start and End are stored as BSON dates.
                        var update = Builders<CContact>.Update
                                                        .Set("Presences.$.Status", presenceInfo.Status)
                                                        .Set("Presences.$.StatusBusy", presenceInfo.StatusBusy)
                                                        .Set("Presences.$.LastStatusBusy", presenceInfo.LastStatusBusy)
                                                        .Set("Presences.$.Summary", presenceInfo.Summary)
                                                        .Set("Presences.$.LastSummary", presenceInfo.LastSummary)
                                                        .Set("Presences.$.Start", BsonDateTime.Create(presenceInfo.Start))
                                                        .Set("Presences.$.End", BsonDateTime.Create(presenceInfo.End))
                                                        .Set("Presences.$.IsPrivate", presenceInfo.IsPrivate)
                                                        .Set("Presences.$.UserPresenceGuid", presenceInfo.UserPresenceGuid)
                                                        .Set("Presences.$.LastUserPresenceGuid", presenceInfo.LastUserPresenceGuid);
                        updateRes = collection.UpdateOne(filter, update);
                    }
                }
                
                // Each of the three branches assigns updateRes, so this check covers adds,
                // removals and replacements alike.
                if (!updateRes.IsAcknowledged)
                    throw new Exception("UpdateFailed");
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                result.ErrorMessage = e.Message;

            }

            return result;
        }

        /// <summary>
        /// Loads a contact by _id and returns it only if it carries GroupCollab data. A missing
        /// contact and a plain contact both produce the same error message containing the guid.
        /// </summary>
        public CResult<CContact> GetGroupCollab(string groupCollabGuid)
        {
            CResult<CContact> result = new CResult<CContact>();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();
                var filterGroup = Builders<CContact>.Filter.Eq("_id", groupCollabGuid);
                var group = collection.Find(filterGroup).FirstOrDefault();
                // A contact counts as a collaboration group only when it exists and GroupCollab is set.
                if (group?.GroupCollab == null)
                    throw new Exception($"{groupCollabGuid} No a collaboration group");
                result.Result = group;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                CLogger.Error(e);
            }
            
            return result;

        }


        /// <summary>
        /// Finds one group in the domain with the given Type and, when name is not null, the given
        /// Firstname. $all requires the group's Ownerguids and Userguids to contain every guid
        /// passed, and extra members are allowed. For example, userguids ["a","b"] matches
        /// Userguids ["a","b","c"], while an empty array makes $all match no document.
        /// </summary>
        public CResult<CContact> GetContactGroupCollab(string domainGuid, string name, string[] ownerguids, string[] userguids, int type)
        {
            CResult<CContact> result = new CResult<CContact>();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();
                var filter = Builders<CContact>.Filter.And(
                    Builders<CContact>.Filter.Eq("DomainGuid", domainGuid),
                    Builders<CContact>.Filter.Eq("Type", type));

                if (name != null)
                    filter = Builders<CContact>.Filter.And(filter,Builders<CContact>.Filter.Eq("Firstname", name));
                         
                filter = Builders<CContact>.Filter.And(filter,
                                 Builders<CContact>.Filter.All("GroupCollab.Ownerguids", ownerguids),
                                 Builders<CContact>.Filter.All("GroupCollab.Userguids", userguids));

                result.Result = collection.Find(filter).Limit(1).FirstOrDefault();
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                CLogger.Error(e);
            }

            return result;
        }

        /// <summary>
        /// Lists groups whose Userguids contain userguid. Groups that list the user only in
        /// Ownerguids are not returned. type=-1 selects both GroupDuo and GroupCollab, and any
        /// other value is matched against Type as given.
        /// </summary>
        public CResult<CContact[]> GetAllGroupCollab(string userguid, int type=-1)
        {
            CResult<CContact[]> result = new CResult<CContact[]>();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();
                var filter = Builders<CContact>.Filter.Eq("GroupCollab.Userguids", userguid);
                if (type == -1)
                    filter = Builders<CContact>.Filter.And(filter, Builders<CContact>.Filter.Or(
                                                        Builders<CContact>.Filter.Eq("Type", (int)SELDAREX_Constants.ETypeContact.GroupDuo),
                                                        Builders<CContact>.Filter.Eq("Type", (int)SELDAREX_Constants.ETypeContact.GroupCollab)));
                else
                    filter = Builders<CContact>.Filter.And(filter, Builders<CContact>.Filter.Eq("Type", type));

                // The full result is loaded into memory. No match gives an empty array, not null.
                result.Result = collection.Find(filter).ToList().ToArray();
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                CLogger.Error(e);
            }

            return result;

        }

        /// <summary>
        /// Removes every occurrence of the given guids from both member arrays of all GroupCollab
        /// contacts. The filter is not narrowed to groups holding those guids, so MatchedCount
        /// equals the number of such groups. Exceptions are turned into ErrorMessage without being
        /// logged.
        /// </summary>
        public CResult DeleteUsersFromGroups(string[] userguids)
        {
            CResult result = new CResult();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();


                
                var update = Builders<CContact>.Update
                    .PullAll("GroupCollab.Userguids", userguids)
                    .PullAll("GroupCollab.Ownerguids", userguids);


                var updateRes= collection.UpdateMany(Builders<CContact>.Filter.Eq("Type", (int)SELDAREX_Constants.ETypeContact.GroupCollab), update);
                if (!updateRes.IsAcknowledged)
                    throw new Exception("UpdateFailed");

                // ModifiedCount counts only groups that actually lost a member. MatchedCount is
                // logged instead when the server does not report it.
                CLogger.Debug("count users={0} del={1}", userguids != null ? userguids.Length:0, updateRes.IsModifiedCountAvailable ? updateRes.ModifiedCount : updateRes.MatchedCount);

            }
            catch (Exception e)
            {
                result.ErrorMessage =e.Message;
            }
           

            return result;
        }

        /// <summary>
        /// For GroupDuo contacts, only Ownerguids are pulled and Userguids are left as they are.
        /// Errors are returned without logging.
        /// </summary>
        public CResult DeleteUsersFromDuoGroups(string[] userguids)
        {
            CResult result = new CResult();
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();
               
                var filter = Builders<CContact>.Filter.Eq("Type", (int)SELDAREX_Constants.ETypeContact.GroupDuo);
                var update = Builders<CContact>.Update.PullAll("GroupCollab.Ownerguids", userguids);
                var updateRes = collection.UpdateMany(filter, update);
                if (!updateRes.IsAcknowledged)
                    throw new Exception("UpdateFailed");


                // The filter for duo groups whose owner list is now empty is only rendered as text
                // for the debug line.
                var query = Builders<CContact>.Filter.And(filter, Builders<CContact>.Filter.Size(u => u.GroupCollab.Ownerguids, 0));
                CLogger.Debug("count users={0} query={1}", userguids != null ? userguids.Length : 0, query.ToString());
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
            }


            return result;
        }


        /// <summary>
        /// Runs both removals even when the first fails. Each one catches its own exceptions, so
        /// both results are non-null.
        /// </summary>
        public CResult DeleteUsersFromAllGroups(string[] userguids)
        {
            // This null is replaced by the first call's result before use.
            CResult result = null;
            CLogger.Debug("count users={0}", userguids != null ? userguids.Length : 0);

            result=DeleteUsersFromGroups(userguids);
            CResult resultDuo=DeleteUsersFromDuoGroups(userguids);
            // The first error is the one returned.
            if (result.Ok)
                result=resultDuo;
            
            return result;
        }



        /// <summary>
        /// Turns null, empty or whitespace-only text into BSON null and keeps any other text as a
        /// BSON string. For example, "  " gives BsonNull, and " x " is kept with its spaces.
        /// </summary>
        BsonValue bsonStringCreate(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return BsonNull.Value;
            else
                return BsonString.Create(value);
        }
    }
}
