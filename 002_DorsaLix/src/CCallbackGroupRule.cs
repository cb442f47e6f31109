/*
 * Callback rule that pairs an ECallbackNumberType with an AuthorizedNumbers string and an integer
 * Priority, keyed by a generated Guid. AuthorizedNumbers is kept as one string that the class
 * never parses, and Priority is 0 when it is never set.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using TWS_Constants;

namespace DorsaLix
{
	[CTargetDatabase(TWS_Constants.EDorsaLix.Admin)]
	[BsonIgnoreExtraElements()]
    public class CCallbackGroupRule
	{
        private string _guid;
        private ECallbackNumberType _numberType;
        private string _authorizedNumbers;
        private int _priority;
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid { get { return _guid; } set { _guid = value; } }
        public ECallbackNumberType NumberType { get { return _numberType; } set { _numberType = value; } }
        public string AuthorizedNumbers { get { return _authorizedNumbers; } set { _authorizedNumbers = value; } }
        public int Priority { get { return _priority; } set { _priority = value; } }
	}
}
