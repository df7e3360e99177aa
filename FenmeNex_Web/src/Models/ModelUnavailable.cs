/*
 * Passes an unavailable message and a stack trace to a view, and reports whether the current
 * session is still alive.
 */
using SessionData = cysafen.SessionData;
using System.Web;

namespace FenmeNex_Web.Models
{
    public class ModelUnavailable
    {
        public string Unavailable { get; set; }

        public string StackTrace { get; set; }

        public bool IsSessionAlive
        {
            get
            {
                return SessionData.IsSessionAlive();
            }
        }
    }
}
