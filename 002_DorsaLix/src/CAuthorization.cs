/*
 * Links a subject (GuidWho) to a target (GuidWhat), recording for each side its EGuidType and
 * owning domain guid, with its own Guid as the BSON id. Each public property just reads or writes
 * its private backing field. The BSON mapper and the data-contract serializer both work through
 * these properties, and [DataContract] limits data-contract output to the members marked
 * DataMember.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using TWS_Constants;
using System.Runtime.Serialization;

namespace DorsaLix
{
	[CTargetDatabase(TWS_Constants.EDorsaLix.Admin)]
    [BsonIgnoreExtraElements()]
    [DataContract]
    public class CAuthorization
    {
        /// <summary>
        /// These are backing fields only; no property adds checks or conversion.
        /// </summary>
        private string _guid;
        private string _guidWho;
        private EGuidType _guidWhoType;
        private string _guidWhoDomainGuid;
        private string _guidWhat;
        private EGuidType _guidWhatType;
        private string _guidWhatDomainGuid;

        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get { return _guid; } set { _guid = value; } }
        [DataMember]
        public string GuidWho { get { return _guidWho; } set { _guidWho = value; } }
        [DataMember]
        public EGuidType GuidWhoType { get { return _guidWhoType; } set { _guidWhoType = value; } }
        [DataMember]
        public string GuidWhoDomainGuid { get { return _guidWhoDomainGuid; } set { _guidWhoDomainGuid = value; } }
        [DataMember]
        public string GuidWhat { get { return _guidWhat; } set { _guidWhat = value; } }
        [DataMember]
        public EGuidType GuidWhatType { get { return _guidWhatType; } set { _guidWhatType = value; } }
        [DataMember]
        public string GuidWhatDomainGuid { get { return _guidWhatDomainGuid; } set { _guidWhatDomainGuid = value; } }
    }
}
