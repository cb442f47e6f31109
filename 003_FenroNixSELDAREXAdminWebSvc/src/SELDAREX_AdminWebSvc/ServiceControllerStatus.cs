/*
 * Declares a serializable enum of Windows service states for exchange over a data contract, with
 * the contract name and namespace set to match System.ServiceProcess.ServiceControllerStatus.
 */
namespace FenroNix.SELDAREX_AdminWebSvc {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="ServiceControllerStatus", Namespace="http://schemas.datacontract.org/2004/07/System.ServiceProcess")]
    public enum ServiceControllerStatus : int {
        /// <summary>
        /// EnumMember with no Value serializes each member by its name, so renaming a member
        /// changes the contract. Listing order doesn't matter, because each member has an explicit
        /// value from 1 to 7.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ContinuePending = 5,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Paused = 7,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PausePending = 6,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Running = 4,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        StartPending = 2,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Stopped = 1,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        StopPending = 3,
    }
}
