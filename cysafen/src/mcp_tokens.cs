/*
 * Plain data holders for stored authorization records: grants that give a user's access to a
 * client, tokens tied to a grant through GrantID, and registered clients with their redirect URIs.
 * None of them has behaviour, and each nullable date stays null when no time is recorded.
 */
using System;
using System.Collections.Generic;

namespace cysafen
{
    /// <summary>
    /// A grant with display details added: the user's name, an icon address, created and last-used
    /// times, and a write flag.
    /// </summary>
    public class McpGrantInfo
    {
        public string Guid = "";
        public string UserID = "";
        public string UserName = "";
        public string ClientID = "";
        public string Label = "";
        public string ExclusionFlags = "";
        public string IconUrl = "";
        public bool Active;
        public int TraceLevel;
        public DateTime? Created;
        public DateTime? LastUsed;
        public DateTime? AbsoluteExpiry;
        public bool CanWrite;
    }

    // One authorization grant: a user's access given to a client.
    public class McpGrantRow
    {
        public string Guid = "";
        public string UserID = "";
        public string ClientID = "";
        public string Label = "";
        public string ExclusionFlags = "";
        public bool Active;
        public int TraceLevel;
        public DateTime? AbsoluteExpiry;
    }

    public class McpTokenRow
    {
        public string Guid = "";
        public string GrantID = "";
        public string Kind = "";
        public string TokenHash = "";
        public string CodeChallenge = "";
        public string RedirectUri = "";
        public DateTime? ExpiresAt;
        public DateTime? UsedAt;
    }

    public class McpClientRow
    {
        public string Guid = "";
        public string ClientID = "";
        public string ClientName = "";
        public List<string> RedirectUris = new List<string>();
        public string Source = "";
        public DateTime? Created;
    }

}
