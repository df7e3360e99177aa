/*
 * Exception subtype that only forwards its message, so callers can catch it separately.
 */
using System;

namespace cysafen
{
    public class ODataUnsupportedFilterException : Exception
    {
        public ODataUnsupportedFilterException(string message) : base(message) { }
    }
}
