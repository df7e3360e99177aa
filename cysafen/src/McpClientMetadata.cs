/*
 * Fetches and checks an OAuth client metadata document that is published at an https client_id
 * URL, under hard limits on size and time. TryFetch is the entry point. It checks the URL shape
 * with TryParseClientUrl and the host against a comma-separated allow list, then returns an
 * unexpired cached document if one exists. Otherwise it calls FetchRaw, ParseResponse and
 * ParseDocument in that order. FetchRaw resolves the host, refuses it unless every resolved
 * address passes IsPublicAddress, and sends a hand-built HTTP/1.1 request over TLS. ParseResponse
 * and ParseDocument do no I/O, and documents that pass every step go into a process-wide cache
 * keyed by the exact URL string.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace cysafen
{
    /// <summary>
    /// Holds the three fields ParseDocument keeps from a metadata document: ClientId equals the
    /// fetched URL, and ClientName is clipped to MaxNameLength.
    /// </summary>
    public class McpClientDocument
    {
        public string ClientId = "";
        public string ClientName = "";
        public List<string> RedirectUris = new List<string>();
    }

    public static class McpClientMetadata
    {
        public const int MaxBodyBytes = 5 * 1024;          // 文档大小上限
        public const int MaxRawBytes = 16 * 1024;          // 含头部的原始响应上限
        public const int TimeoutMs = 5000;                 // 解析 + 连接 + TLS 握手 + 读取 的总预算
        public const int MaxUrlLength = 500;
        public const int MaxNameLength = 255;
        public const int ShortCacheSeconds = 30;           // 没有 Cache-Control 时只缓存很短时间

        /// <summary>
        /// Shared by all threads and callers. Keys compare ordinally, so URLs that differ only in
        /// case are cached separately. An expired entry is not removed on lookup; the next
        /// successful fetch of the same URL overwrites it, or a full clear drops it.
        /// </summary>
        static readonly ConcurrentDictionary<string, Cached> Cache =
            new ConcurrentDictionary<string, Cached>(StringComparer.Ordinal);

        /// <summary>
        /// One cache entry: the parsed document and the UTC time after which TryFetch fetches it
        /// again.
        /// </summary>
        class Cached
        {
            public McpClientDocument Doc;
            public DateTime ExpiresUtc;
        }

        /// <summary>
        /// Empties the whole cache, so the next TryFetch for any URL goes to the network.
        /// </summary>
        public static void ClearCache() { Cache.Clear(); }

        // ---------- URL 形状 ----------

        public static bool LooksLikeClientUrl(string sClientId)
        {
            // Applies the same rules as TryParseClientUrl and throws away the parsed Uri and the
            // message, so a client_id counts as a URL only when it passes every shape check
            // TryFetch makes before the host list.
            Uri d;
            string sError;
            return TryParseClientUrl(sClientId, out d, out sError);
        }

        public static bool TryParseClientUrl(string sUrl, out Uri U, out string sError)
        {
            U = null;
            sError = "";
            // Length is checked before parsing, so an oversized string never reaches
            // Uri.TryCreate; the limit counts characters of the raw input.
            if (string.IsNullOrEmpty(sUrl) || sUrl.Length > MaxUrlLength)
            {
                sError = "The client_id is empty or too long.";
                return false;
            }
            if (!Uri.TryCreate(sUrl, UriKind.Absolute, out U)
                || !string.Equals(U.Scheme, "https", StringComparison.OrdinalIgnoreCase))
            {
                U = null;
                sError = "The client_id must be an https URL.";
                return false;
            }
            // Both the raw string and the parsed Fragment are tested, so a '#' anywhere in the
            // input is refused whatever Uri.Fragment reports.
            if (sUrl.IndexOf('#') >= 0 || !string.IsNullOrEmpty(U.Fragment))
            {
                U = null;
                sError = "The client_id must not contain a fragment.";
                return false;
            }
            if (U.AbsolutePath.Length <= 1)
            {
                // "https://host/" —— 空路径允许任何服务在你名下发布元数据
                U = null;
                sError = "The client_id URL must contain a path.";
                return false;
            }
            if (!string.IsNullOrEmpty(U.UserInfo))
            {
                U = null;
                sError = "The client_id must not contain credentials.";
                return false;
            }
            // 只接受主机名，不接受 IP 字面量之类的
            if (U.HostNameType != UriHostNameType.Dns)
            {
                U = null;
                sError = "The client_id host must be a name, not an address.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the host, ignoring case, with each comma-separated entry after trimming it.
        /// There is no wildcard or suffix matching, so "a.example.com" does not match
        /// "example.com". A null or empty list allows nothing, because its only entry is empty and
        /// an empty host was already refused.
        /// </summary>
        public static bool HostAllowed(string sHost, string sAllowedHosts)
        {
            if (string.IsNullOrEmpty(sHost)) return false;
            foreach (string s in (sAllowedHosts ?? "").Split(','))
                if (string.Equals(s.Trim(), sHost, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // 拒绝所有 回环 / 链路本地 / 私网 / 组播 / 文档用途 地址
        public static bool IsPublicAddress(IPAddress A)
        {
            if (A == null) return false;
            if (A.IsIPv4MappedToIPv6) A = A.MapToIPv4();
            if (IPAddress.IsLoopback(A)) return false;
            // Network byte order: 4 bytes for IPv4, 16 for IPv6.
            byte[] b = A.GetAddressBytes();
            if (A.AddressFamily == AddressFamily.InterNetwork)
            {
                if (b[0] == 0) return false;                              // 0.0.0.0/8
                if (b[0] == 10) return false;                             // 10/8
                if (b[0] == 127) return false;                            // 127/8
                if (b[0] == 169 && b[1] == 254) return false;             // 169.254/16
                if (b[0] == 172 && b[1] >= 16 && b[1] <= 31) return false;// 172.16/12
                if (b[0] == 192 && b[1] == 168) return false;             // 192.168/16
                if (b[0] == 100 && b[1] >= 64 && b[1] <= 127) return false;// 100.64/10
                if (b[0] == 192 && b[1] == 0 && (b[2] == 0 || b[2] == 2)) return false;   // 192.0.0/24,192.0.2/24
                if (b[0] == 198 && (b[1] == 18 || b[1] == 19)) return false;              // 198.18/15
                if (b[0] == 198 && b[1] == 51 && b[2] == 100) return false;               // 198.51.100/24
                if (b[0] == 203 && b[1] == 0 && b[2] == 113) return false;                // 203.0.113/24
                if (b[0] >= 224) return false;                            // 组播 / 预留 / 广播
                return true;
            }
            if (A.AddressFamily == AddressFamily.InterNetworkV6)
            {
                if (A.Equals(IPAddress.IPv6Any) || A.Equals(IPAddress.IPv6Loopback)) return false;
                if (A.IsIPv6LinkLocal || A.IsIPv6SiteLocal || A.IsIPv6Multicast) return false;
                if ((b[0] & 0xfe) == 0xfc) return false;                  // fc00::/7
                if (b[0] == 0x20 && b[1] == 0x01 && b[2] == 0x0d && b[3] == 0xb8) return false; // 2001:db8::/32
                if (b[0] == 0x20 && b[1] == 0x01 && b[2] == 0 && b[3] == 0) return false;        // Teredo
                if (b[0] == 0 && b[1] == 0x64 && b[2] == 0xff && b[3] == 0x9b && IsZero(b, 4, 12))   // 64:ff9b::/96
                    return IsPublicAddress(new IPAddress(new[] { b[12], b[13], b[14], b[15] }));
                if (b[0] == 0x20 && b[1] == 0x02)                          // 2002::/16 6to4 wraps any IPv4
                    return IsPublicAddress(new IPAddress(new[] { b[2], b[3], b[4], b[5] }));
                if (IsZero(b, 0, 12))                                      // ::/96 IPv4 compat
                    return IsPublicAddress(new IPAddress(new[] { b[12], b[13], b[14], b[15] }));
                return true;
            }
            // Addresses of any other family are not public.
            return false;
        }

        /// <summary>
        /// True when b[nFrom] through b[nTo - 1] are all zero. nTo is exclusive, so (4, 12) tests
        /// bytes 4 to 11.
        /// </summary>
        static bool IsZero(byte[] b, int nFrom, int nTo)
        {
            for (int i = nFrom; i < nTo; i++) if (b[i] != 0) return false;
            return true;
        }

        // ---------- 响应解析（纯函数，不做网络 I/O）----------
        public static bool ParseResponse(byte[] Raw, out string sBody, out int nCacheSeconds, out string sError)
        {
            // Turns a complete raw HTTP/1.x response held in memory into a body string and a cache
            // lifetime in seconds. Only status 200 passes. Header names are lowercased before
            // matching, and a later Content-Length or Content-Type overwrites an earlier one.
            // nCacheSeconds stays 0 without a usable Cache-Control, and TryFetch turns that into
            // ShortCacheSeconds.
            sBody = "";
            nCacheSeconds = 0;
            sError = "";
            if (Raw == null || Raw.Length == 0) { sError = "No response."; return false; }

            // The headers end at the first blank line (CR LF CR LF), and the body starts 4 bytes
            // after its index.
            int nHeadEnd = IndexOf(Raw, new byte[] { 13, 10, 13, 10 }, 0);
            if (nHeadEnd < 0) { sError = "The response headers were not complete."; return false; }

            string[] lines = Encoding.ASCII.GetString(Raw, 0, nHeadEnd).Split(new[] { "\r\n" }, StringSplitOptions.None);
            // The status line is split on single spaces, so "HTTP/1.1 200 OK" gives status[1] =
            // "200"; any other protocol prefix fails here.
            string[] status = lines[0].Split(' ');
            int nStatus;
            if (status.Length < 2 || !status[0].StartsWith("HTTP/1.", StringComparison.Ordinal)
                || !int.TryParse(status[1], out nStatus))
            { sError = "The response was not HTTP/1.x."; return false; }
            if (nStatus != 200) { sError = "The client metadata URL answered " + nStatus + "."; return false; }

            bool bChunked = false;
            int nContentLength = -1;
            string sContentType = "";
            for (int i = 1; i < lines.Length; i++)
            {
                int j = lines[i].IndexOf(':');
                // Lines with no colon, or with a colon in the first position, are skipped rather
                // than refused.
                if (j <= 0) continue;
                string sName = lines[i].Substring(0, j).Trim().ToLowerInvariant();
                string sValue = lines[i].Substring(j + 1).Trim();
                // Any Content-Encoding header fails the parse, even identity, because the body
                // bytes are decoded directly with no decompression.
                if (sName == "content-encoding") { sError = "A content coding is not accepted."; return false; }
                if (sName == "transfer-encoding")
                {
                    if (string.Equals(sValue, "chunked", StringComparison.OrdinalIgnoreCase)) bChunked = true;
                    else { sError = "A transfer coding other than chunked is not accepted."; return false; }
                }
                else if (sName == "content-length")
                {
                    // A length that does not parse becomes -1, which below means the body runs to
                    // the end of the received bytes.
                    if (!int.TryParse(sValue, out nContentLength)) nContentLength = -1;
                }
                else if (sName == "content-type")
                {
                    sContentType = sValue.ToLowerInvariant();
                }
                else if (sName == "cache-control")
                {
                    string vLow = sValue.ToLowerInvariant();
                    // Matching is by substring, so no-store or no-cache anywhere in the value
                    // forces 0, and max-age is then ignored.
                    if (vLow.Contains("no-store") || vLow.Contains("no-cache"))
                        nCacheSeconds = 0;
                    else
                    {
                        int nAt = vLow.IndexOf("max-age=", StringComparison.Ordinal);
                        int nAge;
                        // Only the digits right after max-age= are read, and the age is capped at
                        // one day. For example, "public, max-age=600" gives 600 and
                        // "max-age=999999" gives 86400. An empty run of digits fails TryParse and
                        // leaves the earlier value.
                        if (nAt >= 0 && int.TryParse(new string(vLow.Substring(nAt + 8).TakeWhile(char.IsDigit).ToArray()), out nAge))
                            nCacheSeconds = Math.Min(nAge, 24 * 60 * 60);
                    }
                }
            }

            // A missing Content-Type is accepted. One that is present must contain "json", so
            // application/json and application/foo+json both pass.
            if (sContentType.Length > 0 && !sContentType.Contains("json"))
            { sError = "The client metadata was not JSON."; return false; }

            int nPos = nHeadEnd + 4;
            byte[] Body;
            if (bChunked)
            {
                if (!DecodeChunked(Raw, nPos, out Body, out sError)) return false;
            }
            else
            {
                int nAvail = Raw.Length - nPos;
                // With a Content-Length, the body is cut to that many bytes, or to what arrived if
                // that is less. Without one, everything after the headers is the body. For
                // example, Content-Length 100 with 60 bytes received gives a 60-byte body.
                int nLen = nContentLength >= 0 ? Math.Min(nContentLength, nAvail) : nAvail;
                if (nContentLength > MaxBodyBytes || nLen > MaxBodyBytes)
                { sError = "The client metadata is larger than 5 KB."; return false; }
                Body = new byte[nLen];
                Array.Copy(Raw, nPos, Body, 0, nLen);
            }
            // Repeats the size limit for the chunked path as well.
            if (Body.Length > MaxBodyBytes)
            { sError = "The client metadata is larger than 5 KB."; return false; }
            // Encoding.UTF8 replaces invalid byte sequences with replacement characters instead of
            // throwing.
            sBody = Encoding.UTF8.GetString(Body);
            return true;
        }

        /// <summary>
        /// Reads units of size line, data and CRLF from nStart until a size line of zero, appending
        /// each data block to Out. Sizes are hex, and any ";extension" is dropped, so "1a;x=1"
        /// means 26 bytes. Fails when a line end is missing, a size is not hex, the total would
        /// pass MaxBodyBytes or a chunk runs past the received bytes.
        /// </summary>
        static bool DecodeChunked(byte[] Raw, int nStart, out byte[] Body, out string sError)
        {
            sError = "";
            var Out = new MemoryStream();
            Body = null;
            int nPos = nStart;
            while (true)
            {
                int nLineEnd = IndexOf(Raw, new byte[] { 13, 10 }, nPos);
                if (nLineEnd < 0) { sError = "The chunked body was not complete."; return false; }
                string sSize = Encoding.ASCII.GetString(Raw, nPos, nLineEnd - nPos);
                int nSemi = sSize.IndexOf(';');
                if (nSemi >= 0) sSize = sSize.Substring(0, nSemi);
                int nChunk;
                if (!int.TryParse(sSize.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out nChunk) || nChunk < 0)
                { sError = "The chunk size was not valid."; return false; }
                nPos = nLineEnd + 2;
                if (nChunk == 0) break;
                // Checked before copying, so a huge declared size fails without any read past the
                // buffer.
                if (Out.Length + nChunk > MaxBodyBytes)
                { sError = "The client metadata is larger than 5 KB."; return false; }
                if (nPos + nChunk > Raw.Length) { sError = "The chunked body was not complete."; return false; }
                Out.Write(Raw, nPos, nChunk);
                nPos += nChunk + 2; // 尾部 CRLF；不核对，下一轮的大小解析里一样会暴露异常
                if (nPos > Raw.Length) { sError = "The chunked body was not complete."; return false; }
            }
            Body = Out.ToArray();
            return true;
        }

        /// <summary>
        /// Simple byte search that returns the first index at or after nFrom where Needle starts,
        /// or -1. A start past the last possible match position also gives -1.
        /// </summary>
        static int IndexOf(byte[] Hay, byte[] Needle, int nFrom)
        {
            for (int i = nFrom; i <= Hay.Length - Needle.Length; i++)
            {
                bool bOk = true;
                for (int j = 0; j < Needle.Length; j++)
                    if (Hay[i + j] != Needle[j]) { bOk = false; break; }
                if (bOk) return i;
            }
            return -1;
        }

        // ---------- 元数据文档（只读 被请求方身份、重定向地址；其它字段一律忽略）----------
        public static bool ParseDocument(string sJson, string sUrl, out McpClientDocument Doc, out string sError)
        {
            // Accepts only a JSON object whose client_id string equals sUrl exactly, using an
            // ordinal comparison, so a difference in case or in a trailing slash fails. The object
            // also needs a non-blank client_name and at least one string in redirect_uris. Entries
            // in redirect_uris that are not strings are dropped. Any exception from AiJson counts
            // as "not an object".
            Doc = null;
            sError = "";
            Dictionary<string, object> O;
            try { O = AiJson.DeserializeObject(sJson); } catch { O = null; }
            if (O == null) { sError = "The client metadata was not a JSON object."; return false; }

            string sId = O.ContainsKey("client_id") ? O["client_id"] as string : null;
            if (!string.Equals(sId, sUrl, StringComparison.Ordinal))
            { sError = "The client_id in the document does not equal its URL."; return false; }

            string sName = O.ContainsKey("client_name") ? O["client_name"] as string : null;
            if (string.IsNullOrWhiteSpace(sName)) { sError = "The client metadata has no client_name."; return false; }

            var L = new List<string>();
            IList A = O.ContainsKey("redirect_uris") ? O["redirect_uris"] as IList : null;
            if (A != null)
                foreach (object o in A) if (o is string) L.Add((string)o);
            if (L.Count == 0) { sError = "The client metadata has no redirect_uris."; return false; }

            // Names longer than MaxNameLength are cut to 255 characters rather than refused.
            Doc = new McpClientDocument { ClientId = sId, ClientName = sName.Length > MaxNameLength ? sName.Substring(0, MaxNameLength) : sName, RedirectUris = L };
            return true;
        }

        // ---------- 取回（带硬上限的只读请求）----------
        public static bool TryFetch(string sUrl, string sAllowedHosts, out McpClientDocument Doc, out string sError)
        {
            // A cache hit skips the network, but only after the URL passes the shape and host
            // checks, so a narrower sAllowedHosts also applies to URLs already cached. Only
            // documents that pass every check are cached, so a failed fetch is tried again on the
            // next call.
            Doc = null;
            Uri U;
            if (!TryParseClientUrl(sUrl, out U, out sError)) return false;
            if (!HostAllowed(U.Host, sAllowedHosts))
            { sError = "Client metadata is not fetched from that host."; return false; }

            Cached C;
            if (Cache.TryGetValue(sUrl, out C) && C.ExpiresUtc > DateTime.UtcNow)
            { Doc = C.Doc; return true; }

            byte[] Raw;
            if (!FetchRaw(U, out Raw, out sError)) return false;
            string sBody;
            int nAge;
            if (!ParseResponse(Raw, out sBody, out nAge, out sError)) return false;
            if (!ParseDocument(sBody, sUrl, out Doc, out sError)) return false;

            // A lifetime of 0 (no Cache-Control, or no-store/no-cache) still caches the document
            // for ShortCacheSeconds.
            if (nAge <= 0) nAge = ShortCacheSeconds;
            // With more than 500 entries, the whole cache is emptied before this one is added,
            // which bounds its size without tracking entry ages.
            if (Cache.Count > 500) Cache.Clear(); // 粗暴上限，足够防内存膨胀
            Cache[sUrl] = new Cached { Doc = Doc, ExpiresUtc = DateTime.UtcNow.AddSeconds(nAge) };
            return true;
        }

        // 解析 → 检查所有地址 → 连接 → TLS → 写请求 → 读到上限。不重试。
        static bool FetchRaw(Uri U, out byte[] Raw, out string sError)
        {
            // Stages share the TimeoutMs budget: each one waits only for the time Sw says is left,
            // and at least 1 ms. Every resolved address must be public, not just the one used, and
            // the connection goes to a checked address without resolving again. Any exception,
            // including a failed certificate check or a read timeout, ends in the generic message.
            // Raw can pass MaxRawBytes by less than one 4096-byte read, and the caller parses it.
            Raw = null;
            sError = "";
            var Sw = Stopwatch.StartNew();
            try
            {
                Task<IPAddress[]> Resolve = Dns.GetHostAddressesAsync(U.Host);
                // When the wait times out, false is returned while the lookup task may keep
                // running.
                if (!Resolve.Wait(TimeoutMs)) { sError = "The client host did not resolve in time."; return false; }
                IPAddress[] Addrs = Resolve.Result;
                if (Addrs == null || Addrs.Length == 0) { sError = "The client host did not resolve."; return false; }
                foreach (IPAddress a in Addrs)
                    if (!IsPublicAddress(a)) { sError = "The client host resolves to a non-public address."; return false; }
                // 连接用已检查过的解析结果；IPv4 优先
                IPAddress Connect = Addrs.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? Addrs[0];

                using (var Tcp = new TcpClient(Connect.AddressFamily))
                {
                    int nLeft = Math.Max(1, TimeoutMs - (int)Sw.ElapsedMilliseconds);
                    if (!Tcp.ConnectAsync(Connect, U.Port).Wait(nLeft)) { sError = "The client host did not answer in time."; return false; }
                    // Socket send and receive timeouts take the budget that remains at this point.
                    Tcp.SendTimeout = Tcp.ReceiveTimeout = nLeft = Math.Max(1, TimeoutMs - (int)Sw.ElapsedMilliseconds);

                    // 以主机名做 SNI，并按默认规则校验证书与主机名
                    using (var Ssl = new SslStream(Tcp.GetStream(), false))
                    {
                        Ssl.WriteTimeout = Ssl.ReadTimeout = nLeft = Math.Max(1, TimeoutMs - (int)Sw.ElapsedMilliseconds);
                        // The synchronous handshake runs on a pool thread so that Wait can bound
                        // it, and only TLS 1.2 or 1.3 is offered.
                        Task Handshake = Task.Run(() =>
                            Ssl.AuthenticateAsClient(U.Host, null, SslProtocols.Tls12 | SslProtocols.Tls13, false));
                        if (!Handshake.Wait(Math.Max(1, TimeoutMs - (int)Sw.ElapsedMilliseconds)))
                        { sError = "The client host did not complete the TLS handshake in time."; return false; }

                        // The Host header carries the port only when it is not 443, for example
                        // "h.example:8443".
                        string sHost = U.Host + (U.IsDefaultPort ? "" : ":" + U.Port);
                        byte[] Req = Encoding.ASCII.GetBytes(
                            "GET " + U.PathAndQuery + " HTTP/1.1\r\n" +
                            "Host: " + sHost + "\r\n" +
                            "Accept: application/json\r\n" +
                            "Connection: close\r\n\r\n");
                        Ssl.Write(Req, 0, Req.Length);
                        Ssl.Flush();

                        var Buf = new MemoryStream();
                        var Tmp = new byte[4096];
                        // Reads until the server closes the stream or the buffer reaches
                        // MaxRawBytes; a response cut off at that point is left for ParseResponse
                        // to refuse or truncate.
                        while (Buf.Length < MaxRawBytes)
                        {
                            if (Sw.ElapsedMilliseconds > TimeoutMs) { sError = "The client host answered too slowly."; return false; }
                            // Each read gets the remaining budget as its timeout, and a read that
                            // times out throws into the catch.
                            Ssl.ReadTimeout = Math.Max(1, TimeoutMs - (int)Sw.ElapsedMilliseconds);
                            int n = Ssl.Read(Tmp, 0, Tmp.Length);
                            if (n <= 0) break;
                            Buf.Write(Tmp, 0, n);
                        }
                        Raw = Buf.ToArray();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                sError = "The client metadata could not be fetched.";
                return false;
            }
        }
    }
}
