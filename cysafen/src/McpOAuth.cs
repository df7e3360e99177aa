// Responsibility:
//   The parked OAuth authorize request and the token endpoint's result.
using System;
using System.Collections.Generic;

namespace cysafen
{
  //
  // McpAuthorizeRequest - an MCP client's authorize request, stored as JSON while the user signs in.
  //
  public class McpAuthorizeRequest
  {
    public string Cid          = "";
    public string ClientId     = "";
    public string ClientName   = "";
    public string RedirectUri  = "";
    public string CodeChallenge= "";
    public string State        = "";
    public string Resource     = "";
    /// <summary>
    /// Ticks of a UTC DateTime; ToJson writes them as a decimal string under "issued", and IsFresh
    /// reads them back as UTC.
    /// </summary>
    public long   IssuedTicks;
    /// <summary>
    /// ToJson does not write this flag, so a request restored by TryParse always has it false.
    /// </summary>
    public bool   ClientVerified;

    public string ToJson()
    {
      return AiJson.Serialize( new Dictionary<string, object>
      {
        { "cid", Cid },
        { "client_id", ClientId },
        { "client_name", ClientName },
        { "redirect_uri", RedirectUri },
        { "code_challenge", CodeChallenge },
        { "state", State },
        { "resource", Resource },
        { "issued", IssuedTicks.ToString() }
      } );
    }

    public static McpAuthorizeRequest TryParse( string sJson )
    {
      try
      {
        Dictionary<string, object> D = AiJson.DeserializeObject( sJson );
        if( D == null )
          return null;
        // Returns "" for a missing key and for a null value, so every string field of the result
        // is non-null.
        Func<string, string> Str = k => D.ContainsKey( k ) ? Convert.ToString( D[ k ] ) ?? "" : "";
        long lIssued;
        // An absent or non-numeric "issued" rejects the whole record rather than defaulting the
        // time.
        if( !long.TryParse( Str( "issued" ), out lIssued ) )
          return null;
        return new McpAuthorizeRequest
        {
          Cid           = Str( "cid" ),
          ClientId      = Str( "client_id" ),
          ClientName    = Str( "client_name" ),
          RedirectUri   = Str( "redirect_uri" ),
          CodeChallenge = Str( "code_challenge" ),
          State         = Str( "state" ),
          Resource      = Str( "resource" ),
          IssuedTicks   = lIssued
        };
      }
      catch( Exception )
      {
        // Malformed JSON or any conversion failure yields null, the same answer as an empty
        // document.
        return null;
      }
    }

    // An issue time up to 5 seconds in the future still counts as fresh.
    public bool IsFresh( int nMaxMinutes )
    {
      DateTime dtIssued = new DateTime( IssuedTicks, DateTimeKind.Utc );
      DateTime dtNow = DateTime.UtcNow;
      // With nMaxMinutes 10, a request issued 3 minutes ago passes and one issued 11 minutes ago
      // fails.
      return dtIssued <= dtNow.AddSeconds( 5 ) && ( dtNow - dtIssued ).TotalMinutes <= nMaxMinutes;
    }
  }

  //
  // McpTokenResult - the /token response body.
  //
  public class McpTokenResult
  {
    public string AccessToken  = "";
    public string RefreshToken = "";
    public int    ExpiresIn;
  }
}
