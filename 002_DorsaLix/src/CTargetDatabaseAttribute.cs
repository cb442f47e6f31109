using System;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// Names the database a model type is stored in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CTargetDatabaseAttribute : Attribute
    {
        public EDorsaLix Database { get; private set; }

        public CTargetDatabaseAttribute(EDorsaLix database)
        {
            Database = database;
        }
    }
}
