/*
 * Response types for SIP module commands: a base that adds Message, Result and cid after the
 * inherited command members, and two subclasses that carry a volume number or a mute flag.
 */
using System.Runtime.Serialization;

namespace PlugIn
{
    public class ModuleCommandResp:ModuleCommand
    {

        [DataMember(Order = 4)]
        public string Message;

        [DataMember(Order = 5)]
        public string Result;
        
        [DataMember(Order = 6)]
        public string cid;

        public ModuleCommandResp():base(){
            Module = "SIP";
        }
    }
   
    public class GetAudioVolResp : ModuleCommandResp
    {
        /// <summary>
        /// Vol here, and Mute below, use serialization order 6, the same order as cid in the base
        /// class.
        /// </summary>
        [DataMember(Order = 6)]
        public int Vol;

        public GetAudioVolResp()
            : base()
        {
            Module = "SIP";
        }

    }

    public class GetAudioMuteResp : ModuleCommandResp
    {
        [DataMember(Order = 6)]
        public bool Mute;

        public GetAudioMuteResp()
            : base()
        {
            Module = "SIP";
        }
    }
}
