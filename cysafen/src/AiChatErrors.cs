/*
 * Holds the user-facing error messages for AI chat and maps raw provider or exception text to one
 * of them. Classify walks ErrorPatterns in array order and returns the message of the first
 * pattern found anywhere in the raw text, ignoring case. The order of that array therefore decides
 * which message wins when several patterns occur. AiFailover.Classify also returns these constants
 * and later compares them by string equality, so each message text must stay distinct from the
 * others.
 */
namespace cysafen
{
    public static class AiChatErrors
    {
        /// <summary>
        /// These are returned to callers word for word. Editing the wording changes what users see,
        /// not how errors are matched.
        /// </summary>
        public const string NoAiModelConfigured = "No AI model is configured. Open AI Models in the administration panel and add a model before using chat.";
        public const string ApiKeyNotSet = "The API key is not set on this model or its provider. Enter the key in the AI Model or AI Provider properties and try again.";
        public const string ProviderNotLinked = "No AI provider is linked to this model. Open the AI Model properties and select a provider.";
        public const string ProviderNotFound = "The AI provider linked to this model could not be found. It may have been deleted. Open the AI Model properties and select a valid provider.";
        public const string ProviderTypeNotSet = "The provider type is not set. Open the AI Provider properties and choose Anthropic, OpenAI, Azure, or another supported type.";
        public const string ModelNameNotSet = "The model name (the API identifier such as gpt-4o or claude-3-5-sonnet) is not set. Open the AI Model properties and enter the model name.";
        public const string BaseUrlInvalid = "The base URL is not a valid web address. Open the AI Model or AI Provider properties and correct the Base URL field.";
        public const string NoProjectSelected = "No project is selected. Select a project before starting an AI chat session.";
        public const string NoRecordsSelected = "No records are selected. Select one or more records before starting an AI chat session.";
        public const string ApiKeyRejectedByProvider = "The AI provider rejected the API key. Verify that the key is correct, has not expired, and belongs to the right account.";
        public const string InsufficientPermissionsOrBillingIssue = "The AI provider denied the request due to insufficient permissions or a billing problem. Check that the account has an active subscription and that the API key has the required access.";
        public const string RateLimitExceeded = "The AI provider's rate limit was reached. Wait a moment and try again, or reduce how often requests are sent.";
        public const string QuotaExhausted = "The AI account has run out of available tokens or credits for this billing period. Add credits or wait for the quota to reset before continuing.";
        public const string ModelNotFoundAtProvider = "The AI provider could not find the requested model. Check that the model name in the AI Model properties is spelled correctly and that the account has access to it.";
        public const string ContextWindowExceeded = "The conversation or project data is too long for the AI model to process in one request. Try reducing the amount of data sent by enabling exclusion flags on the AI Model, or start a new chat session.";
        public const string InvalidRequestSentToProvider = "The request sent to the AI provider was invalid. This may indicate a configuration problem with the model settings or an unsupported parameter value.";
        public const string NetworkRequestTimedOut = "The request to the AI provider timed out. Check your internet connection and try again. If the problem persists the provider may be experiencing high load.";
        public const string NetworkConnectionFailed = "A network error prevented the request from reaching the AI provider. Check your internet connection and firewall settings, then try again.";
        public const string ProviderServerError = "The AI provider returned a server error. This is usually a temporary condition. Wait a few minutes and try again.";
        public const string ProviderServiceUnavailable = "The AI provider is temporarily unavailable or overloaded. Wait a few minutes and try again.";
        public const string AiResponseWasEmpty = "The AI returned an empty response. This can happen when the model is overloaded or when the conversation context is too large. Try again or start a new chat session.";
        public const string AiResponseNotValidJson = "The AI response could not be read because it was not valid JSON. Try sending the message again. If the problem persists, consider adjusting the system prompt.";
        public const string UnexpectedError = "An unexpected error occurred while communicating with the AI provider. See the error details below for more information.";

        /// <summary>
        /// Returns UnexpectedError for null, empty or unmatched text. For example, "HTTP 429
        /// rate_limit_exceeded" gives RateLimitExceeded. "Status: 500, context_length_exceeded"
        /// gives ContextWindowExceeded, because the named codes come before the status digits.
        /// </summary>
        public static string Classify(string sRawError)
        {
            if (string.IsNullOrEmpty(sRawError))
                return UnexpectedError;

            foreach ((string sPattern, string sFriendly) in ErrorPatterns)
            {
                // OrdinalIgnoreCase gives a case-insensitive, culture-independent substring
                // search.
                if (sRawError.IndexOf(sPattern, System.StringComparison.OrdinalIgnoreCase) >= 0)
                    return sFriendly;
            }

            return UnexpectedError;
        }

        /// <summary>
        /// Status codes are matched as bare digit substrings anywhere in the text, not as parsed
        /// statuses, which is why they come last. Exception class names precede them, so
        /// "TaskCanceledException" wins over "HttpRequestException" when both appear. As a static
        /// readonly field, it is initialized before Classify first runs, even though it is declared
        /// after it.
        /// </summary>
        private static readonly (string sPattern, string sFriendly)[] ErrorPatterns =
        {
            // specific error codes returned as strings inside the response JSON by OpenAI-compatible APIs
            ("context_length_exceeded",     ContextWindowExceeded),
            ("maximum context length",      ContextWindowExceeded),
            ("rate_limit_exceeded",         RateLimitExceeded),
            ("insufficient_quota",          QuotaExhausted),
            ("billing_hard_limit",          QuotaExhausted),
            ("invalid_api_key",             ApiKeyRejectedByProvider),
            ("incorrect_api_key",           ApiKeyRejectedByProvider),
            ("model_not_found",             ModelNotFoundAtProvider),

            // network-level exceptions (class names appear in the exception message text)
            ("TaskCanceledException",       NetworkRequestTimedOut),
            ("OperationCanceledException",  NetworkRequestTimedOut),
            ("HttpRequestException",        NetworkConnectionFailed),

            // HTTP status code substrings (broad fallbacks; lower priority than named error codes above)
            ("401",                         ApiKeyRejectedByProvider),
            ("403",                         InsufficientPermissionsOrBillingIssue),
            ("404",                         ModelNotFoundAtProvider),
            ("429",                         RateLimitExceeded),
            ("400",                         InvalidRequestSentToProvider),
            ("503",                         ProviderServiceUnavailable),
            ("500",                         ProviderServerError),
        };
    }
}
