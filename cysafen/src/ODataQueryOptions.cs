/*
 * Holds parsed OData query options together with parse-error details. As a struct, a default value
 * has all numbers 0, flags false and strings null.
 */
namespace cysafen
{
    public struct ODataQueryOptions
    {
        public int Top;
        public int Skip;
        public string Filter;
        public string Select;
        public string OrderBy;
        public bool Count;
        public bool IsTopClientSupplied;
        public bool HasParseError;
        public string ParseErrorMessage;
        public int ParseErrorStatusCode;
    }
}
