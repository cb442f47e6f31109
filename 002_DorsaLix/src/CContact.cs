/*
 * Holds the MongoDB model of a contact, stored in the Admin database. A contact carries nested
 * lists of emails, custom values, devices and presences, plus directory data, user data and group
 * membership lists. Elements in stored documents that the classes lack are ignored when read.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using SELDAREX_Constants;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.Admin)]
    [BsonIgnoreExtraElements()]
    public class CContact
    {
        /// <summary>
        /// Guid is the _id; Save inserts when it is empty and lets CGuidGenerator set it, and
        /// otherwise passes the given value through the generator before replacing.
        /// </summary>
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid { get; set; }
        /// <summary>
        /// The Guid of the contact this one is merged into; its own Guid when it stands alone.
        /// </summary>
        public string PersonGuid { get; set; }
        public string DomainGuid { get; set; }
        /// <summary>
        /// Type is 0 for a plain contact; the group types are compared with it as an ETypeContact
        /// cast to int.
        /// </summary>
        public int Type { get; set; }
        public string Firstname { get; set; }
        public bool IsUser { get; set; }
        public List<CContactInfo> Emails { get; set; }
        public List<CContactInfo> Customs { get; set; }
        public List<CDevice> Devices { get; set; }
        public CDirectoryInfos DirectoryInfos { get; set; }
        public CUserInfos UserInfos { get; set; }
        public List<CPresenceInfo> Presences { get; set; }
        public CGroupCollab GroupCollab { get; set; }
    }

    public class CContactInfo
    {
        public string Value { get; set; }
    }

    public class CDevice
    {
        public string Number { get; set; }
    }

    public class CDirectoryInfos
    {
        public string DirectoryGuid { get; set; }
        public int Priority { get; set; }
        public List<string> InternalKeys { get; set; }
    }

    public class CUserInfos
    {
        public string Username { get; set; }
        public bool Enabled { get; set; }
    }

    public class CPresenceInfo
    {
        public EPresenceType Type { get; set; }
        public string Status { get; set; }
        public string StatusBusy { get; set; }
        /// <summary>
        /// The Last fields keep earlier values; the offline update in the tests moves StatusBusy
        /// and Summary into LastStatusBusy and LastSummary.
        /// </summary>
        public string LastStatusBusy { get; set; }
        public string Summary { get; set; }
        public string LastSummary { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsPrivate { get; set; }
        public string UserPresenceGuid { get; set; }
        public string LastUserPresenceGuid { get; set; }
    }

    public class CGroupCollab
    {
        /// <summary>
        /// Owner and user GUIDs of a group contact; the DeleteUsers queries in the tests pull GUIDs
        /// out of these two lists.
        /// </summary>
        public List<string> Ownerguids { get; set; }
        public List<string> Userguids { get; set; }
    }
}
