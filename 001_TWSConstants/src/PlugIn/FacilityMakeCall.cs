/*
 * Command for the SIP module whose only added payload is the Facility string, serialized fourth
 * under the contract name ModuleCommand.
 */
using System.Runtime.Serialization;

namespace PlugIn
{
    [DataContract(Name = "ModuleCommand")]
    public class FacilityMakeCall : ModuleCommand
    {
        [DataMember(Order = 4)]
        public string Facility;

        public FacilityMakeCall()
            : base()
        {
            Module = "SIP";
            Command = "FacilityMakeCall";
        }
    }
}
