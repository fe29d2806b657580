using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GallaTix.Common;

namespace GallaTix.Domain
{
    /// <summary>
    /// A visitor's session id: 32 hexadecimal characters, carried as "si" in URLs and forms.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// The id is the MD5 hash of the seed, written as hex.
        /// </summary>
        public Session(string seed)
        {
            using (var md5 = MD5.Create())
            {
                SessionId = HexEncoding.ByteArrayToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(seed ?? string.Empty)));
            }
        }

        public string SessionId { get; private set; }

        public static string RetrieveSessionIdFromSessionState()
        {
            var session = WebUtility.Context.Session;
            var sessionId = session == null ? null : session["si"] as string;
            return ValidSessionId(sessionId) ? sessionId : null;
        }

        /// <summary>
        /// The "si" of the query string or form, when it is a valid id.
        /// </summary>
        public static string RetrieveSessionIdFromRequest()
        {
            var sessionId = WebUtility.Context.Request.Params["si"];
            return ValidSessionId(sessionId) ? sessionId : null;
        }

        public static bool ValidSessionId(string sessionId)
        {
            return sessionId != null && sessionId.Length == 32 && sessionId.All(Uri.IsHexDigit);
        }
    }
}
