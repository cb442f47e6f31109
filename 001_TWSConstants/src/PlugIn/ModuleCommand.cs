/*
 * Data contract that pairs a module name with a command, serialized in that order.
 */
using System.Runtime.Serialization;

namespace PlugIn
{
    [DataContract]
    public class ModuleCommand
    {
        [DataMember(Order = 1)]
        public string Module;

        [DataMember(Order = 2)]
        public string Command;
    }
}
