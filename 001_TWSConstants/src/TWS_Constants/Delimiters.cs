/*
 * Holds the message framing constants shared by the messaging code: the text encoding, a fixed
 * delimiter string and its cached byte form, zero-byte buffers, a ready-made audit event, and
 * helpers that pull values out of tag-wrapped message text. All of CDelimiter's state is static,
 * so an encoding chosen through the constructor or MsgEncoding applies process-wide, and each
 * cached byte buffer is built with whatever encoding is current on its first use. The GUID and
 * event-type extractors decode bytes with MsgEncoding, find tags in any letter case, and return an
 * empty string when a tag pair is absent. Small constant holders for user errors, message fields
 * and a placeholder user GUID follow.
 */
using System;
using System.Text;
using System.Linq;

namespace TWS_Constants
{
    public class CDelimiter
    {
        private static byte[] _oneZeroDelimiter;
        private static byte[] _zeroDelimiter;
        private static byte[] _staticDelimiter;
        private static byte[] _auditBuffer;
        private static byte[] _auditDelimiterBuffer;

        private static string _msgEncoding;

        /// <summary>
        /// Unlike the MsgEncoding setter, the constructor overwrites any encoding already set, and
        /// the change applies to every CDelimiter user.
        /// </summary>
        public CDelimiter(string msgEncoding)
        {
            _msgEncoding = msgEncoding;
        }

        /// <summary>
        /// Any failure, such as a null buffer or an encoding name the platform does not know,
        /// yields an empty string instead of an exception.
        /// </summary>
        public static string GetString(byte[] buf)
        {
            string mString = string.Empty;
            try
            {
                mString = Encoding.GetEncoding(MsgEncoding).GetString(buf, 0, buf.Length);
            }
            catch
            {
            }

            return mString;
        }

        #region buftype WaitEvent
        /// <summary>
        /// Tags are searched in an upper-cased copy of the message, so they match in any letter
        /// case; the mixed-case wait tags are upper-cased at the comparison.
        /// </summary>
        private const string STRINITB = "<TWS_WaitForGenericEvent>";
        private const string STRINITE = "</TWS_WaitForGenericEvent>";
        private const string STRTOKENB = "<TOKENGUID>";
        private const string STRTOKENE = "</TOKENGUID>";
        #endregion

        #region buftype mobile
        private const string STRMOBILEB = "<MOBILEGUID>";
        private const string STRMOBILEE = "</MOBILEGUID>";
        #endregion


        #region buftype UserExistRequest
        private const string STRUSRGUIDB = "<USERGUID>";
        private const string STRUSRGUIDE = "</USERGUID>";
        #endregion

        #region buftype GenericEvent
        private const string STROBJGUIDB = "<OBJECTGUID>";
        private const string STROBJGUIDE = "</OBJECTGUID>";
        private const string STREVENTTYPEB = "<EVENTTYPE>";
        private const string STREVENTTYPEE = "</EVENTTYPE>";
        #endregion

        /// <summary>
        /// True only when the text starts with the opening tag and the first closing tag ends
        /// exactly at the last character; trailing whitespace or text makes it false, as does any
        /// argument that is neither a byte array nor a string.
        /// </summary>
        public static bool IsStringWaitForGenericEvent(object buf){
            bool mret=false;
            object b = buf;
            if (b is Byte[]) b =  Encoding.GetEncoding(MsgEncoding).GetString((byte[])buf, 0, ((byte[])buf).Length);
            if(b is string){
                int i0 = ((string)b).ToUpper().IndexOf(STRINITB.ToUpper());
                int i1 = ((string)b).ToUpper().IndexOf(STRINITE.ToUpper());
                mret = (i0 == 0 && i1 == ((string)b).Length - STRINITE.Length);
            }
            return mret;
        }

        /// <summary>
        /// Positions come from the upper-cased copy but the substring comes from the original, so
        /// the GUID keeps its case; e.g. "&lt;TOKENGUID&gt;abc&lt;/TOKENGUID&gt;" gives i0 0, i1 14
        /// and Substring(11, 3) = "abc".
        /// </summary>
        public static string GetTokenGuid(object buf)
        {
            string mGuid = string.Empty;
            object b = buf;
            if (b is Byte[]) b =  Encoding.GetEncoding(MsgEncoding).GetString((byte[])buf, 0, ((byte[])buf).Length);
            if(b is string) {
                int i0 = ((string)b).ToUpper().IndexOf(STRTOKENB);
                int i1 = ((string)b).ToUpper().IndexOf(STRTOKENE);
                // The closing tag is expected after the opening tag; otherwise the computed length
                // is negative and Substring throws.
                if (i0 >= 0 && !(i1 < 0)) mGuid = ((string)b).Substring(i0 + STRTOKENB.Length, i1 - (i0 + STRTOKENB.Length));
            }
            return mGuid;
        }

        /// <summary>
        /// Same extraction as GetTokenGuid, for the MOBILEGUID tag pair.
        /// </summary>
        public static string GetMobileGuid(object buf)
        {
            string mGuid = string.Empty;
            object b = buf;
            if (b is Byte[]) b =  Encoding.GetEncoding(MsgEncoding).GetString((byte[])buf, 0, ((byte[])buf).Length);
            if(b is string) {
                int i0 = ((string)b).ToUpper().IndexOf(STRMOBILEB);
                int i1 = ((string)b).ToUpper().IndexOf(STRMOBILEE);
                if (i0 >= 0 && !(i1 < 0)) mGuid = ((string)b).Substring(i0 + STRMOBILEB.Length, i1 - (i0 + STRMOBILEB.Length));
            }
            return mGuid;
        }

        /// <summary>
        /// The byte overloads decode with MsgEncoding and delegate the tag search to the string
        /// overload.
        /// </summary>
        public static string GetObjectGuid(byte[] buf)
        {
            string s =  Encoding.GetEncoding(MsgEncoding).GetString(buf, 0, buf.Length);
            return GetObjectGuid(s);     
        }

        /// <summary>
        /// Unlike the object overloads, a null string here throws at ToUpper.
        /// </summary>
        public static string GetObjectGuid(string s)
        {
            string mGuid = string.Empty;
            int i0 = s.ToUpper().IndexOf(STROBJGUIDB);
            int i1 = s.ToUpper().IndexOf(STROBJGUIDE);
            if (i0 >= 0 && !(i1 < 0))
            {
                mGuid = s.Substring(i0 + STROBJGUIDB.Length, i1 - (i0 + STROBJGUIDB.Length));
            }
          
            return mGuid;
        }

        public static string GetEventType(byte[] buf)
        {
            string s =  Encoding.GetEncoding(MsgEncoding).GetString(buf, 0, buf.Length);
            return GetEventType(s);
        }

        public static string GetEventType(string s)
        {
            string mEventType = string.Empty;
            int i0 = s.ToUpper().IndexOf(STREVENTTYPEB);
            int i1 = s.ToUpper().IndexOf(STREVENTTYPEE);
            if (i0 >= 0 && !(i1 < 0))
            {
                mEventType = s.Substring(i0 + STREVENTTYPEB.Length, i1 - (i0 + STREVENTTYPEB.Length));
            }

            return mEventType;         
        }

        public static string GetUserGuid(byte[] buf)
        {
            string s =  Encoding.GetEncoding(MsgEncoding).GetString(buf, 0, buf.Length);
            return GetUserGuid(s);    
        }

        public static string GetUserGuid(string s)
        {
            string mGuid = string.Empty;
            int i0 = s.ToUpper().IndexOf(STRUSRGUIDB);
            int i1 = s.ToUpper().IndexOf(STRUSRGUIDE);
            if (i0 >= 0 && !(i1 < 0))
            {
                mGuid = s.Substring(i0 + STRUSRGUIDB.Length, i1 - (i0 + STRUSRGUIDB.Length));
            }

            return mGuid;
        }

        /// <summary>
        /// Get Static buffer for Delimiter. Created once
        /// </summary>
        public static byte[] ONEZERODELIMITER
        {
            // The same one-byte zero array is returned on every call, so writing into it changes
            // it for all later callers.
            get
            {
                if (_oneZeroDelimiter == null)
                {
                    _oneZeroDelimiter = new byte[1];
                }
                return _oneZeroDelimiter;
            }
        }

        /// <summary>
        /// Get Static buffer for Delimiter. Created once
        /// </summary>
        public static byte[] ZERODELIMITER
        {
            get
            {
                if (_zeroDelimiter == null)
                {
                    // Eight zero bytes, created on first access and then shared in the same way as
                    // ONEZERODELIMITER.
                    _zeroDelimiter = new byte[8];
                }
                return _zeroDelimiter;
            }
        }

        /// <summary>
        /// Get Static buffer for Delimiter. Created once
        /// </summary>
        public static byte[] STATICDELIMITER
        {
            get
            {
                if (_staticDelimiter == null)
                {
                    // Encoded once with the encoding current at first access, and a later encoding
                    // change does not rebuild these bytes; DELIMITER returns the same text as a
                    // string.
                    _staticDelimiter = Encoding.GetEncoding(MsgEncoding).GetBytes("82E51812-45C9-4733");
                }
                return _staticDelimiter;
            }
        }

        /// <summary>
        /// Get Delimiter string
        /// </summary>
        public static string DELIMITER
        {
            get
            {
                return "82E51812-45C9-4733";
            }
        }

        /// <summary>
        /// Get Static buffer for Audit event. Created once
        /// </summary>
        public static byte[] AUDITBUFFER
        {
            get
            {
                if (_auditBuffer == null)
                {
                    _auditBuffer = System.Text.Encoding.GetEncoding(MsgEncoding).GetBytes("<CGenericEvent><EventType>AUDIT</EventType></CGenericEvent>");
                }
                return _auditBuffer;
            }
        }

        /// <summary>
        /// Get Static buffer for Audit event followed by Delimiter. Created once
        /// </summary>
        public static byte[] AUDITANDDELIMITERBUFFER
        {
            get
            {
                if (_auditDelimiterBuffer == null)
                {
                    // Audit event bytes followed directly by the delimiter bytes; each part comes
                    // from its own cached property and keeps the encoding that was current when
                    // that part was first read.
                    _auditDelimiterBuffer = AUDITBUFFER.Concat(STATICDELIMITER.ToList()).ToArray<byte>();
                }
                return _auditDelimiterBuffer;
            }
        }

        /// <summary>
        /// Get Message encoding type
        /// </summary>
        public static string MsgEncoding
        {
            get
            {
                // An unset or empty encoding falls back to "utf-8", the web name of UTF-8.
                if (_msgEncoding == null || _msgEncoding == string.Empty)
                {
                    return Encoding.UTF8.WebName;
                }
                else
                    return _msgEncoding;
            }
            set
            {
                // The first write wins: e.g. setting "iso-8859-1" and then "utf-16" leaves
                // "iso-8859-1"; only the constructor can replace a value once it is set.
                if (_msgEncoding == null || _msgEncoding == string.Empty)
                {
                    _msgEncoding = value;
                }
            }
        }

        /// <summary>
        /// Message encoding type uft-8
        /// </summary>
        public static string MsgEncodingUTF8
        {
            get
            {
                // Always "utf-8", whatever MsgEncoding holds.
                return Encoding.UTF8.WebName;
            }
        }
    }

    public class CUserError
    {
        public const string userUnknown = "unknown user";
    }

    public class CTWSMessage
    {
        /// <summary>
        /// Plain data holder with four public string fields, no checks, and null as the only
        /// default.
        /// </summary>
        public string eventState;
        public string sender;
        public string app;
        public string message;
    }

    public class CGlobalConstante
    {
        /// <summary>
        /// faked guid for unknown user in backwards
        /// </summary>
        public const string unkownUserGuig = "98D3DCAB-2155-4ad9-88BA-97328ED70B74";
    }
}
