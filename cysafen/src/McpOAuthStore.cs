// Responsibility:
//   OAuth data access layer for the MCP server: registered clients, grants (one per connected
//   app and user) and the code, access and refresh tokens issued under them. Tokens are stored
//   as a hash plus a short indexed prefix, never in clear.

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Security.Cryptography;

namespace cysafen
{
  //
  // McpOAuthStore - wire constants, token creation and the OAuth data access layer.
  //
  public static class McpOAuthStore
  {
    // OAuth tokens use a distinct prefix per kind, so the kind is readable off the string.
    public const string CodeMarker    = "stmac_";
    /// <summary>
    /// All three markers are six characters long. KindOf and PrefixOf measure from
    /// CodeMarker.Length for every kind, so a marker of another length would break both.
    /// </summary>
    public const string AccessMarker  = "stmat_";
    public const string RefreshMarker = "stmrt_";
    /// <summary>
    /// 32 random bytes encode to 44 base64 characters ending in one '='. Trimming the '=' leaves
    /// 43, so a valid token is 6 + 43 = 49 characters.
    /// </summary>
    public const int    RandomLength  = 43;
    /// <summary>
    /// The prefix is token characters 6 to 13 and excludes the marker, so codes, access and refresh
    /// tokens share one prefix space. FindToken tells them apart only by hash.
    /// </summary>
    public const int    PrefixLength  = 8;

    public const int    CodeSeconds      = 60;
    
    private const string GrantColumns = "[GUID],[UserID],[ClientID],[Label],[Active],[ExclusionFlags],[AbsoluteExpiry],[TraceLevel]";

    //
    // NewToken - a fresh random token: the marker followed by 32 random bytes, base64url.
    //
    public static string NewToken( string sMarker )
    {
      byte[] Bytes = new byte[ 32 ];
      using( RandomNumberGenerator RNG = RandomNumberGenerator.Create() )
        RNG.GetBytes( Bytes );
      // This produces base64url without padding, which is exactly the alphabet and the
      // 43-character length that KindOf accepts.
      return sMarker + Convert.ToBase64String( Bytes )
        .Replace( '+', '-' ).Replace( '/', '_' ).TrimEnd( '=' );
    }

    //
    // KindOf - "C" (code), "A" (access), "R" (refresh) from the marker, else "".
    //
    public static string KindOf( string sToken )
    {
      // The length is checked first, so any token that passes is long enough for PrefixOf's
      // Substring.
      if( sToken == null || sToken.Length != ( CodeMarker.Length + RandomLength ) )
        return "";
      string Kind;
      if( sToken.StartsWith( CodeMarker, StringComparison.Ordinal ) )
        Kind = "C";
      else if( sToken.StartsWith( AccessMarker, StringComparison.Ordinal ) )
        Kind = "A";
      else if( sToken.StartsWith( RefreshMarker, StringComparison.Ordinal ) )
        Kind = "R";
      else
        return "";
      // Only the random part is checked, since the marker was already matched. Any character
      // outside base64url rejects the whole token.
      for( int i = CodeMarker.Length; i < sToken.Length; i++ )
      {
        char c = sToken[ i ];
        bool Ok = ( c >= 'A' && c <= 'Z' ) || ( c >= 'a' && c <= 'z' ) || ( c >= '0' && c <= '9' )
          || c == '-' || c == '_';
        if( !Ok )
          return "";
      }
      return Kind;
    }

    // The fixed-width prefix stored for indexed lookup: the first random characters after the marker.
    public static string PrefixOf( string sToken )
    {
      // Precondition: the token has at least 14 characters, otherwise Substring throws. FindToken
      // gates this with KindOf, and InsertToken is handed NewToken output.
      return sToken.Substring( CodeMarker.Length, PrefixLength );
    }

    //
    // InsertClient - registers a dynamic client.
    //
    public static void InsertClient( GlobalVars gv, string sClientId, string sName,
      string sRedirectJson, string sSource )
    {
      // Created and Modified share one truncated value. LastUsed starts NULL, so PruneNow falls
      // back to Created.
      DateTime dtNow = Now();
      McpDb.NonQuery( gv,
        "INSERT INTO McpOAuthClients ([GUID],[Created],[Modified],[ClientID],[ClientName],"
          + "[RedirectUris],[Source],[LastUsed]) VALUES (?,?,?,?,?,?,?,?)",
        Guid.NewGuid().ToString(), dtNow, dtNow, sClientId, sName, sRedirectJson, sSource, null );
    }

    // Every registered client, names included, for the view.
    public static List<McpClientRow> ReadClients( GlobalVars gv )
    {
      return McpDb.Read<McpClientRow>( gv,
        "SELECT [GUID],[Created],[ClientID],[ClientName],[RedirectUris],[Source] "
          + "FROM McpOAuthClients ORDER BY [Created]",
        R => new McpClientRow
        {
          Guid         = McpDb.Text( R[ "GUID" ] ),
          ClientID     = McpDb.Text( R[ "ClientID" ] ),
          ClientName   = McpDb.Text( R[ "ClientName" ] ),
          RedirectUris = ParseUris( McpDb.Text( R[ "RedirectUris" ] ) ),
          Source       = McpDb.Text( R[ "Source" ] ),
          Created      = McpDb.Date( R[ "Created" ] )
        } );
    }

    // Exact, case-sensitive client id lookup. Empty and overlong ids never reach the database.
    public static McpClientRow FindClient( GlobalVars gv, string sClientId )
    {
      // The 500-character cap keeps overlong ids from being sent as a query parameter.
      if( string.IsNullOrEmpty( sClientId ) || sClientId.Length > 500 )
        return null;
      // The database comparison may ignore case, so the ids are compared ordinally here.
      return McpDb.Read<McpClientRow>( gv,
        "SELECT [GUID],[Created],[ClientID],[ClientName],[RedirectUris],[Source] "
          + "FROM McpOAuthClients WHERE [ClientID] = ?",
        R => new McpClientRow
        {
          Guid         = McpDb.Text( R[ "GUID" ] ),
          ClientID     = McpDb.Text( R[ "ClientID" ] ),
          ClientName   = McpDb.Text( R[ "ClientName" ] ),
          RedirectUris = ParseUris( McpDb.Text( R[ "RedirectUris" ] ) ),
          Source       = McpDb.Text( R[ "Source" ] ),
          Created      = McpDb.Date( R[ "Created" ] )
        }, sClientId )
        .FirstOrDefault( r => string.Equals( r.ClientID, sClientId, StringComparison.Ordinal ) );
    }

    public static void DeleteClient( GlobalVars gv, string sGuid )
    {
      // Grants that name this client are not touched. PruneNow calls this only for clients that
      // hold no grant.
      McpDb.NonQuery( gv, "DELETE FROM McpOAuthClients WHERE [GUID] = ?", sGuid );
    }

    public static void TouchClient( GlobalVars gv, string sClientGuid )
    {
      McpDb.NonQuery( gv,
        "UPDATE McpOAuthClients SET [LastUsed] = ?, [Modified] = ? WHERE [GUID] = ?",
        Now(), Now(), sClientGuid );
    }

    // Time per grant or client last written, so last-used stamps are written at most once a minute.
    private static readonly ConcurrentDictionary<string, DateTime> GrantLastUsedWritten
      = new ConcurrentDictionary<string, DateTime>();
    private static readonly ConcurrentDictionary<string, DateTime> ClientLastTouched
      = new ConcurrentDictionary<string, DateTime>();

    public static void TouchClientThrottled( GlobalVars gv, string sClientGuid )
    {
      DateTime dtNow = DateTime.UtcNow;
      DateTime dtLast;
      if( ClientLastTouched.TryGetValue( sClientGuid, out dtLast )
        && ( dtNow - dtLast ).TotalSeconds < 60 )
        return;
      // Clearing the whole map bounds its memory. Afterwards every client may write one extra
      // stamp.
      if( ClientLastTouched.Count > 5000 )
        ClientLastTouched.Clear();
      ClientLastTouched[ sClientGuid ] = dtNow;
      TouchClient( gv, sClientGuid );
    }

    // Registered clients that hold no grant.
    public static List<McpClientRow> ClientsWithoutGrant( GlobalVars gv )
    {
      // Grants point to clients by the ClientID text, not the client GUID. Revoked grants count
      // too. The ordinal comparer matches FindClient's case-sensitive match.
      HashSet<string> Used = new HashSet<string>( McpDb.Read<string>( gv,
        "SELECT DISTINCT [ClientID] FROM McpOAuthGrants",
        R => McpDb.Text( R[ "ClientID" ] ) ), StringComparer.Ordinal );
      return ReadClients( gv ).Where( c => !Used.Contains( c.ClientID ) ).ToList();
    }

    public static List<string> ParseUris( string sJson )
    {
      List<string> Out = new List<string>();
      try
      {
        // Null or malformed JSON, or a value that is not a list, yields an empty list instead of
        // an exception. Elements that are not strings are dropped.
        IList L = AiJson.DeserializeValue( sJson ) as IList;
        if( L != null )
          foreach( object o in L )
            if( o is string )
              Out.Add( (string) o );
      }
      catch( Exception )
      {
      }
      return Out;
    }

    //
    // InsertGrant - issues a connection for a user and returns its id.
    //
    public static string InsertGrant( GlobalVars gv, string sUserId, string sClientId, string sLabel,
      string sFlags, DateTime dtAbsoluteExpiry )
    {
      string sGuid = Guid.NewGuid().ToString();
      DateTime dtNow = Now();
      // A NULL LastUsed marks the grant as never used, which the first sweep in PruneNow requires.
      McpDb.NonQuery( gv,
        "INSERT INTO McpOAuthGrants ([GUID],[Created],[Modified],[UserID],[ClientID],[Label],"
          + "[Active],[ExclusionFlags],[AbsoluteExpiry],[LastUsed],[TraceLevel]) "
          + "VALUES (?,?,?,?,?,?,?,?,?,?,?)",
        sGuid, dtNow, dtNow, sUserId, sClientId, sLabel, 1, sFlags, dtAbsoluteExpiry, null, 0 );
      return sGuid;
    }

    private static McpGrantRow MapGrant( OleDbDataReader R )
    {
      return new McpGrantRow
      {
        Guid           = McpDb.Text( R[ "GUID" ] ),
        UserID         = McpDb.Text( R[ "UserID" ] ),
        ClientID       = McpDb.Text( R[ "ClientID" ] ),
        Label          = McpDb.Text( R[ "Label" ] ),
        Active         = McpDb.Int( R[ "Active" ], 0 ) == 1,
        ExclusionFlags = McpDb.Text( R[ "ExclusionFlags" ] ),
        AbsoluteExpiry = McpDb.Date( R[ "AbsoluteExpiry" ] ),
        TraceLevel     = McpDb.Int( R[ "TraceLevel" ], 0 )
      };
    }

    public static McpGrantRow GetGrant( GlobalVars gv, string sGrantId )
    {
      return McpDb.Read<McpGrantRow>( gv,
        "SELECT [GUID],[UserID],[ClientID],[Label],[Active],[ExclusionFlags],[AbsoluteExpiry],"
          + "[TraceLevel] FROM McpOAuthGrants WHERE [GUID] = ?",
        MapGrant, sGrantId ?? "" ).FirstOrDefault();
    }

    public static void RevokeGrant( GlobalVars gv, string sGrantId )
    {
      // This is a soft revoke and the token rows stay. The Modified stamp starts the 30-day clock
      // after which PruneNow deletes a revoked grant.
      McpDb.NonQuery( gv, "UPDATE McpOAuthGrants SET [Active] = 0, [Modified] = ? WHERE [GUID] = ?",
        Now(), sGrantId );
      McpSessions.Remove( sGrantId );
    }

    // Revokes every active grant of a user. Failures are swallowed.
    public static void RevokeGrantsOfUser( GlobalVars gv, string sUserId )
    {
      try
      {
        if( gv == null || string.IsNullOrEmpty( sUserId ) || gv.bMsAccess
          || string.IsNullOrEmpty( gv.sSQLConnect ) )
          return;
        // McpDb.Read returns a list, so all ids are read before the first update runs.
        foreach( string sGuid in McpDb.Read<string>( gv,
          "SELECT [GUID] FROM McpOAuthGrants WHERE [UserID] = ? AND [Active] = 1",
          R => McpDb.Text( R[ "GUID" ] ), sUserId ) )
          RevokeGrant( gv, sGuid );
      }
      catch( Exception )
      {
      }
    }

    // Hard delete of a grant, always together with its tokens.
    public static void DeleteGrantAndTokens( GlobalVars gv, string sGrantId )
    {
      // Tokens go first. If the second delete fails, a grant without tokens is left behind, never
      // tokens without a grant.
      McpDb.NonQuery( gv, "DELETE FROM McpOAuthTokens WHERE [GrantID] = ?", sGrantId );
      McpDb.NonQuery( gv, "DELETE FROM McpOAuthGrants WHERE [GUID] = ?", sGrantId );
      McpSessions.Remove( sGrantId );
    }

    // Writes at most once a minute per grant.
    public static void TouchGrant( GlobalVars gv, string sGrantId )
    {
      try
      {
        DateTime dtNow = DateTime.UtcNow;
        DateTime dtLast;
        if( GrantLastUsedWritten.TryGetValue( sGrantId, out dtLast )
          && ( dtNow - dtLast ).TotalSeconds < 60 )
          return;
        // The stamp is set before the write. A failed write is swallowed and not retried until the
        // minute has passed.
        GrantLastUsedWritten[ sGrantId ] = dtNow;
        McpDb.NonQuery( gv, "UPDATE McpOAuthGrants SET [LastUsed] = ? WHERE [GUID] = ?",
          dtNow, sGrantId );
      }
      catch( Exception )
      {
      }
    }

    //
    // InsertToken - one row per access/refresh/code token. Challenge and redirect ride along for codes.
    //
    public static string InsertToken( GlobalVars gv, string sGrantId, string sKind, string sToken,
      DateTime dtExpires, string sChallenge, string sRedirectUri )
    {
      string sGuid = Guid.NewGuid().ToString();
      DateTime dtNow = Now();
      // Only the hash and the 8-character prefix are stored. An empty challenge or redirect is
      // stored as NULL.
      McpDb.NonQuery( gv,
        "INSERT INTO McpOAuthTokens ([GUID],[Created],[Modified],[GrantID],[Kind],[TokenHash],"
          + "[TokenPrefix],[ExpiresAt],[UsedAt],[CodeChallenge],[RedirectUri]) "
          + "VALUES (?,?,?,?,?,?,?,?,?,?,?)",
        sGuid, dtNow, dtNow, sGrantId, sKind, McpApiKeysSet.HashKey( sToken ), PrefixOf( sToken ),
        dtExpires, null, String.IsNullOrEmpty( sChallenge ) ? null : sChallenge,
        String.IsNullOrEmpty( sRedirectUri ) ? null : sRedirectUri );
      return sGuid;
    }

    // Rows sharing the prefix are checked by hash: a foreign row cannot falsely match.
    public static McpTokenRow FindToken( GlobalVars gv, string sToken )
    {
      // Malformed strings are rejected here, before PrefixOf and before any query.
      if( KindOf( sToken ).Length == 0 )
        return null;
      string sHash = McpApiKeysSet.HashKey( sToken );
      // The row is returned whatever its kind, expiry or UsedAt. The caller has to check those.
      foreach( McpTokenRow R in McpDb.Read<McpTokenRow>( gv,
        "SELECT [GUID],[GrantID],[Kind],[TokenHash],[ExpiresAt],[UsedAt],[CodeChallenge],"
          + "[RedirectUri] FROM McpOAuthTokens WHERE [TokenPrefix] = ?",
        R => new McpTokenRow
        {
          Guid          = McpDb.Text( R[ "GUID" ] ),
          GrantID       = McpDb.Text( R[ "GrantID" ] ),
          Kind          = McpDb.Text( R[ "Kind" ] ),
          TokenHash     = McpDb.Text( R[ "TokenHash" ] ),
          ExpiresAt     = McpDb.Date( R[ "ExpiresAt" ] ),
          UsedAt        = McpDb.Date( R[ "UsedAt" ] ),
          CodeChallenge = McpDb.Text( R[ "CodeChallenge" ] ),
          RedirectUri   = McpDb.Text( R[ "RedirectUri" ] )
        }, PrefixOf( sToken ) ) )
        if( McpApiKeysSet.FixedTimeEquals( R.TokenHash, sHash ) )
          return R;
      return null;
    }

    // Single use, enforced at the database: only the first update flips the row.
    public static bool MarkUsed( GlobalVars gv, string sTokenGuid )
    {
      DateTime dtNow = Now();
      // True only for the caller whose update flipped UsedAt from NULL. A concurrent second
      // redemption gets false.
      return McpDb.NonQuery( gv,
        "UPDATE McpOAuthTokens SET [UsedAt] = ?, [Modified] = ? WHERE [GUID] = ? "
          + "AND [UsedAt] IS NULL",
        dtNow, dtNow, sTokenGuid ) == 1;
    }

    // Caps the remaining lifetime of a grant's access tokens at nSeconds from now.
    public static void ShortenAccessTokens( GlobalVars gv, string sGrantId, int nSeconds )
    {
      DateTime dtCap = DateTime.UtcNow.AddSeconds( nSeconds );
      // The cap only ever shortens a lifetime, and refresh tokens are untouched. With nSeconds
      // 300, a token expiring in an hour gets now+300s, while one expiring in two minutes keeps
      // its time.
      McpDb.NonQuery( gv,
        "UPDATE McpOAuthTokens SET [ExpiresAt] = ?, [Modified] = ? WHERE [GrantID] = ? "
          + "AND [Kind] = 'A' AND [ExpiresAt] > ?",
        dtCap, Now(), sGrantId, dtCap );
    }

    public static void UnmarkUsed( GlobalVars gv, string sTokenGuid )
    {
      // UsedAt is cleared whatever its current value, so MarkUsed can succeed on this token again.
      McpDb.NonQuery( gv, "UPDATE McpOAuthTokens SET [UsedAt] = NULL, [Modified] = ? WHERE [GUID] = ?",
        Now(), sTokenGuid );
    }

    //
    // ListForCaller - the management page's data: grants holding an access or refresh token,
    // all of them for a superuser admin, else the caller's own.
    //
    public static List<McpGrantInfo> ListForCaller( GlobalVars gv, UserLogin Caller, out string sError )
    {
      sError = "";
      List<McpGrantInfo> Out = new List<McpGrantInfo>();
      if( !McpKeyRules.CallerIsKnown( gv, Caller ) )
      {
        sError = "You are not signed in as a known user.";
        return Out;
      }
      try
      {
        // The EXISTS filter hides grants that hold only codes, such as an authorization that was
        // never exchanged.
        string SQL = "SELECT g.[GUID],g.[Created],g.[UserID],g.[ClientID],g.[Label],g.[Active],"
          + "g.[ExclusionFlags],g.[AbsoluteExpiry],g.[LastUsed],g.[TraceLevel] "
          + "FROM McpOAuthGrants g WHERE EXISTS (SELECT 1 FROM McpOAuthTokens t "
          + "WHERE t.[GrantID] = g.[GUID] AND t.[Kind] IN ('A','R'))";
        Func<OleDbDataReader, McpGrantInfo> Map = R => new McpGrantInfo
        {
          Guid           = McpDb.Text( R[ "GUID" ] ),
          Created        = McpDb.Date( R[ "Created" ] ),
          UserID         = McpDb.Text( R[ "UserID" ] ),
          ClientID       = McpDb.Text( R[ "ClientID" ] ),
          Label          = McpDb.Text( R[ "Label" ] ),
          Active         = McpDb.Int( R[ "Active" ], 0 ) == 1,
          ExclusionFlags = McpDb.Text( R[ "ExclusionFlags" ] ),
          AbsoluteExpiry = McpDb.Date( R[ "AbsoluteExpiry" ] ),
          LastUsed       = McpDb.Date( R[ "LastUsed" ] ),
          TraceLevel     = McpDb.Int( R[ "TraceLevel" ], 0 )
        };
        List<McpGrantInfo> Rows;
        if( McpKeyRules.IsSuperuserAdmin( Caller ) )
          Rows = McpDb.Read<McpGrantInfo>( gv, SQL + " ORDER BY g.[Created] DESC", Map );
        else
          Rows = McpDb.Read<McpGrantInfo>( gv, SQL + " AND g.[UserID] = ? ORDER BY g.[Created] DESC",
            Map, Caller.sUserId );
        BaseDataSet Dao = new BaseDataSet( gv );
        foreach( McpGrantInfo Row in Rows )
        {
          Row.CanWrite = McpFlags.WritesAllowed( Row.ExclusionFlags );
          // A grant with no user, or a user that cannot be loaded, shows an empty name.
          UserSet U = string.IsNullOrEmpty( Row.UserID ) ? null : Dao.GetUserSet( Row.UserID, false );
          Row.UserName = U != null ? U.GetName() ?? "" : "";
          Out.Add( Row );
        }
      }
      catch( Exception )
      {
        // If a later row fails, Out may already hold earlier rows while sError is set.
        sError = "The connected apps could not be listed.";
      }
      return Out;
    }
    
    //
    // Revoke / DeleteRevoked - the management page's actions. A grant is revoked, or a revoked
    // grant is removed for good; ownership is re-checked against the stored grant.
    //
    public static bool Revoke( GlobalVars gv, UserLogin Caller, string sGrantId, out string sError )
    {
      sError = "";
      if( !McpKeyRules.CallerIsKnown( gv, Caller ) )
      {
        sError = "You are not signed in as a known user.";
        return false;
      }
      try
      {
        McpGrantRow Grant = GetGrant( gv, sGrantId );
        if( Grant == null )
        {
          sError = "That connection was not found.";
          return false;
        }
        if( !McpKeyRules.CanManage( Caller, Grant.UserID ) )
        {
          sError = "Access denied.";
          return false;
        }
        RevokeGrant( gv, Grant.Guid );
        McpDebugSet.LogEvent( gv, "Connected app '" + Grant.Label + "' disconnected by "
          + Caller.sUserId, Grant.UserID, Grant.Guid );
        return true;
      }
      catch( Exception )
      {
        sError = "The connection could not be revoked.";
        return false;
      }
    }

    public static bool DeleteRevoked( GlobalVars gv, UserLogin Caller, string sGrantId, out string sError )
    {
      sError = "";
      if( !McpKeyRules.CallerIsKnown( gv, Caller ) )
      {
        sError = "You are not signed in as a known user.";
        return false;
      }
      try
      {
        McpGrantRow Grant = GetGrant( gv, sGrantId );
        if( Grant == null )
        {
          sError = "That connection was not found.";
          return false;
        }
        if( !McpKeyRules.CanManage( Caller, Grant.UserID ) )
        {
          sError = "Access denied.";
          return false;
        }
        // Active comes from the freshly read row, not from the caller's list.
        if( Grant.Active )
        {
          sError = "Only a revoked connection can be deleted. Disconnect it first.";
          return false;
        }
        DeleteGrantAndTokens( gv, Grant.Guid );
        McpDebugSet.LogEvent( gv, "Revoked connected app '" + Grant.Label + "' deleted by "
          + Caller.sUserId, Grant.UserID, Grant.Guid );
        return true;
      }
      catch( Exception )
      {
        sError = "The connection could not be deleted.";
        return false;
      }
    }
    
    // Bulk clean-up of every revoked (Active = 0) grant the caller may manage. A per-grant failure
    // keeps going; the first such message is reported if any delete failed.
    public static bool DeleteAllRevoked( GlobalVars gv, UserLogin Caller, out int nDeleted, out string sError )
    {
      nDeleted = 0;
      // Only grants that still hold an access or refresh token are listed here. Revoked grants
      // without them are left to PruneNow.
      List<McpGrantInfo> Grants = ListForCaller( gv, Caller, out sError );
      if( !string.IsNullOrEmpty( sError ) )
        return false;
      string sFirstError = "";
      foreach( McpGrantInfo Grant in Grants )
        if( !Grant.Active )
        {
          string sLocalError;
          // Each grant goes through DeleteRevoked, so ownership and the revoked state are
          // re-checked one by one.
          if( DeleteRevoked( gv, Caller, Grant.Guid, out sLocalError ) )
            nDeleted++;
          else if( sFirstError.Length == 0 )
            sFirstError = sLocalError;
        }
      // nDeleted stays accurate even when false is returned.
      sError = sFirstError;
      return sFirstError.Length == 0;
    }
    
    //
    // SetGrantTraceLevel - saves the trace level of a grant.
    //
    public static void SetGrantTraceLevel( GlobalVars gv, string sGrantId, int nTraceLevel )
    {
      // Modified is updated here too. On a revoked grant this pushes back the 30-day deletion in
      // PruneNow.
      McpDb.NonQuery( gv, "UPDATE McpOAuthGrants SET [TraceLevel] = ?, [Modified] = ? WHERE [GUID] = ?",
        nTraceLevel, Now(), sGrantId );
    }

    // The current UTC time truncated to whole seconds.
    private static DateTime Now()
    {
      // Fractions are dropped, e.g. 12:00:05.730 becomes 12:00:05. Expiry caps, grant LastUsed
      // stamps and prune cut-offs use the untruncated UtcNow instead.
      DateTime dtUtc = DateTime.UtcNow;
      return new DateTime( dtUtc.Year, dtUtc.Month, dtUtc.Day, dtUtc.Hour, dtUtc.Minute, dtUtc.Second,
        DateTimeKind.Utc );
    }

    private static readonly ConcurrentDictionary<string, DateTime> LastPruneUtc
      = new ConcurrentDictionary<string, DateTime>();

    //
    // Prune - sweeps stale grants, tokens and clients, at most once an hour per database.
    //
    public static void Prune( GlobalVars gv )
    {
      string sKey = gv.sSQLConnect ?? "";
      // The lock makes check-and-set one step, so only one caller per connection string claims
      // each hour. A null connection string shares the "" key.
      lock( LastPruneUtc )
      {
        DateTime dtLast;
        if( LastPruneUtc.TryGetValue( sKey, out dtLast ) && ( DateTime.UtcNow - dtLast ).TotalMinutes < 60 )
          return;
        // The stamp is set before the sweep runs, so a failed sweep is not retried for an hour.
        LastPruneUtc[ sKey ] = DateTime.UtcNow;
      }
      PruneNow( gv );
    }

    // Fire-and-forget, swallows everything: runs the throttled prune off the request thread.
    public static void PruneInBackground( GlobalVars gv )
    {
      string sKey = gv.sSQLConnect ?? "";
      lock( LastPruneUtc )
      {
        DateTime dtLast;
        if( LastPruneUtc.TryGetValue( sKey, out dtLast ) && ( DateTime.UtcNow - dtLast ).TotalMinutes < 60 )
          return;
        LastPruneUtc[ sKey ] = DateTime.UtcNow;
      }
      // The throttle above runs on the caller's thread, so a task is started only when a sweep is
      // due.
      System.Threading.Tasks.Task.Run( () =>
      {
        try
        {
          PruneNow( gv );
        }
        catch( Exception )
        {
        }
      } );
    }

    public static void PruneNow( GlobalVars gv )
    {
      // Worked example: at noon on a given day, the cut-off is noon the day before.
      DateTime dtCutoff = DateTime.UtcNow.AddDays( -1 );
      // Grants: no access or refresh tokens, nothing expiring after the cut-off, and never used.
      List<string> Stale = McpDb.Read<string>( gv,
        "SELECT g.[GUID] FROM McpOAuthGrants g WHERE NOT EXISTS (SELECT 1 FROM McpOAuthTokens t "
          + "WHERE t.[GrantID] = g.[GUID] AND t.[Kind] IN ('A','R')) "
          + "AND NOT EXISTS (SELECT 1 FROM McpOAuthTokens c WHERE c.[GrantID] = g.[GUID] "
          + "AND c.[ExpiresAt] >= ?) "
          + "AND g.[LastUsed] IS NULL AND g.[Created] < ?",
        R => McpDb.Text( R[ "GUID" ] ), dtCutoff, dtCutoff );
      // This sweep runs before expired tokens are deleted. Its "nothing expiring after the
      // cut-off" test still sees codes that expired more than a day ago.
      foreach( string sGrantId in Stale )
        DeleteGrantAndTokens( gv, sGrantId );
      // Tokens (codes included) expired more than a day ago.
      McpDb.NonQuery( gv, "DELETE FROM McpOAuthTokens WHERE [ExpiresAt] < ?", dtCutoff );
      // Grants whose absolute expiry passed more than 30 days ago.
      foreach( string sGrantId in McpDb.Read<string>( gv,
        "SELECT [GUID] FROM McpOAuthGrants WHERE [AbsoluteExpiry] < ?",
        R => McpDb.Text( R[ "GUID" ] ), DateTime.UtcNow.AddDays( -30 ) ) )
        DeleteGrantAndTokens( gv, sGrantId );
      // Grants without access or refresh tokens unused for 30 days, and grants revoked 30 days ago.
      DateTime dtDead = DateTime.UtcNow.AddDays( -30 );
      // This runs after expired tokens are gone, so grants whose access and refresh tokens all
      // expired over a day ago now count as tokenless. A revoked grant goes once Modified is older
      // than 30 days.
      foreach( string sGrantId in McpDb.Read<string>( gv,
        "SELECT g.[GUID] FROM McpOAuthGrants g WHERE (NOT EXISTS (SELECT 1 FROM McpOAuthTokens t "
          + "WHERE t.[GrantID] = g.[GUID] AND t.[Kind] IN ('A','R')) "
          + "AND COALESCE(g.[LastUsed], g.[Created]) < ?) "
          + "OR (g.[Active] = 0 AND g.[Modified] < ?)",
        R => McpDb.Text( R[ "GUID" ] ), dtDead, dtDead ) )
        DeleteGrantAndTokens( gv, sGrantId );
      // Clients without any grant, unseen for 30 days.
      DateTime dtClientCutoff = DateTime.UtcNow.AddDays( -30 );
      // This is computed after the grant deletes above, so clients freed in this run already
      // qualify.
      foreach( McpClientRow C in ClientsWithoutGrant( gv ) )
      {
        List<DateTime?> Seen = McpDb.Read<DateTime?>( gv,
          "SELECT COALESCE([LastUsed],[Created]) AS Seen FROM McpOAuthClients WHERE [GUID] = ?",
          R => McpDb.Date( R[ "Seen" ] ), C.Guid );
        // An empty result covers a client deleted in the meantime. A NULL date is never treated as
        // old.
        if( Seen.Count > 0 && Seen[ 0 ].HasValue && Seen[ 0 ].Value < dtClientCutoff )
          DeleteClient( gv, C.Guid );
      }
    }
  }
}
