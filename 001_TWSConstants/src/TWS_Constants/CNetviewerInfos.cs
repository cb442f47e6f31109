namespace TWS_Constants
{
    /// <summary>
    /// This class is the client-side net viewer object
    /// </summary> 
    public class CNetviewerInfos
    {
        /// <summary>
        /// Leaves the strings null and ResultCode zero until the caller sets them, so an unfilled
        /// object reads as result code 0.
        /// </summary>
        public CNetviewerInfos()
        {
        }

        /// <summary>
        /// Moderator Id in the Netviewer session.
        /// </summary>
        public string ModeratorId { get; set; }
        /// <summary>
        /// Moderator Token in the Netviewer session.
        /// </summary>
        public string ModeratorToken { get; set; }
        /// <summary>
        /// Web Service resultcode.
        /// </summary>
        public int ResultCode { get; set; }
        /// <summary>
        /// Web Service resultmessage.
        /// </summary>
        public string ResultMessage { get; set; }
        /// <summary>
        /// Id of the opened Netviewer session.
        /// </summary>
        public string SessionId { get; set; }
        /// <summary>
        /// number of the opened Netviewer session.
        /// </summary>
        public string SessionNo { get; set; }  
    }
}
