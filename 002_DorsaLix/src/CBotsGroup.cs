/*
 * Groups CDevice entries under an application guid and a domain guid with one ECodec setting,
 * keyed by a generated string Guid.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using TWS_Constants;

namespace DorsaLix
{
	[CTargetDatabase(TWS_Constants.EDorsaLix.Admin)]
    [BsonIgnoreExtraElements()]
    public class CBotsGroup
    {
        private string _guid;
        private string _applicationGuid;
        private List<CDevice> _devices;
        private ECodec _codec;
        private string _domainGuid;
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid { get { return _guid; } set { _guid = value; } }
        public string ApplicationGuid { get { return _applicationGuid; } set { _applicationGuid = value; } }
        /// <summary>
        /// When Devices is null the element is left out of the stored document, so a missing field
        /// reads back as null; an empty list is still written.
        /// </summary>
        [BsonIgnoreIfNull()]
        public List<CDevice> Devices { get { return _devices; } set { _devices = value; } }
        public ECodec Codec { get { return _codec; } set { _codec = value; } }
        public string DomainGuid { get { return _domainGuid; } set { _domainGuid = value; } }
    }
}
