/*
 * Wraps the WinINet, IP Helper and registry calls the client needs: the per-user cookie store,
 * per-site cookie decisions, the global offline state, the URL cache and the local MAC address.
 * Session setup runs in a fixed order. First session cookies are cleared and the server's domain
 * is forced to accept cookies. Then a hidden WebBrowser navigates to an init URL and hands the
 * resulting cookie string to a CookieInvoker callback, or a balancer-supplied cookie is written
 * directly. Plain HTTP HEAD requests ask a balancer for the real server and a server for
 * connection headers. The class keeps no fields, so all shared state lives inside WinINet itself.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace AlnoLio
{
    // Zugriff auf Windows-Wininet-DLL
    public class WinInet
    {

        /// <summary>
        /// Values 0 to 5 match the integer decisions WinINet returns and accepts. UNKNOWN is 0,
        /// ACCEPT 1, PROMPT 2, LEASH 3, DOWNGRADE 4 and REJECT 5. COOKIE_STATE_MAX has the same
        /// value as REJECT, so converting 5 back to a name may give either one.
        /// </summary>
        public enum InternetCookieState{
            COOKIE_STATE_UNKNOWN = 0x0 ,
            COOKIE_STATE_ACCEPT ,
            COOKIE_STATE_PROMPT ,
            COOKIE_STATE_LEASH ,
            COOKIE_STATE_DOWNGRADE ,
            COOKIE_STATE_REJECT ,
            COOKIE_STATE_MAX = 5
        } 

        #region "Constants"

        private const int INTERNET_OPTION_PROXY_PASSWORD = 44;
        private const int INTERNET_OPTION_PROXY_USERNAME = 43;
        private const int ERROR_SUCCESS = 0;
        private const int INTERNET_OPEN_TYPE_DIRECT = 1;
        private const int INTERNET_OPEN_TYPE_PROXY = 3;
        private const int INTERNET_SERVICE_FTP = 1;
        private const int INTERNET_SERVICE_HTTP = 3;
        private const int INTERNET_STATE_CONNECTED = 1;
        private const int INTERNET_STATE_DISCONNECTED = 2;
        private const int INTERNET_STATE_DISCONNECTED_BY_USER = 16;
        private const int ISO_FORCE_DISCONNECTED = 1;
        private const int INTERNET_OPTION_CONNECTED_STATE = 50;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;

        /// <summary>
        /// DestIP is the IPv4 address as the Int32 that IPAddress.Address yields. PhyAddrLen goes
        /// in as the buffer size and comes back as the number of bytes written.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(Int32 DestIP, Int32 SrcIP,
          [Out] byte[] pMacAddr, ref Int32 PhyAddrLen);

        /// <summary>
        /// Two sequential ints give an 8-byte block passed by reference to InternetSetOption.
        /// dwFlags stays 0 unless a forced disconnect is requested.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct INTERNET_CONNECTED_INFO
        {
            public int dwConnectedState;
            public int dwFlags;
        }

        #endregion

        #region "Methods"
        /// <summary>
        /// CharSet.Auto binds to the Unicode entry point on NT-based Windows. A zero handle signals
        /// failure.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetOpen", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr __InternetOpen(string lpszAgent, int dwAccessType, string lpszProxyName,
            string lpszProxyBypass, int dwFlags);


        [DllImport("wininet.dll", EntryPoint = "InternetConnect", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr __InternetConnect(IntPtr hInternet, string lpszServerName, int nServerPort,
            string lpszUsername, string lpszPassword, int dwService, int dwFlags, int dwContext);

        [DllImport("wininet.dll", EntryPoint = "InternetCloseHandle", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool __InternetCloseHandle(IntPtr hInternet);

        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetGetPerSiteCookieDecision(string url, out int decision);

        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetSetPerSiteCookieDecision(string url, int decision);

        /// <summary>
        /// There is no CharSet here, so strings marshal as ANSI, unlike the Ex variants below.
        /// Passing a null buffer makes lpdwSize report the size needed.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetCookie(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref int lpdwSize);

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string url, string name, string data);

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern InternetCookieState InternetSetCookieEx(string lpszUrlName ,
            string lpszCookieName,
            string lpszCookieData,
            int dwFlags,
            int dwReserved);

        /// <summary>
        /// On ERROR_INSUFFICIENT_BUFFER, lpdwSize is updated to the required size, which
        /// getCookiesEx uses for its retry.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetGetCookieEx(string lpszUrl,
            string lpszCookieName,
            StringBuilder lpszCookieData,
            ref int lpdwSize,
            int dwFlags,
            IntPtr lpReserved);

        /// <summary>
        /// Handle 0 addresses the process-wide WinINet settings rather than one session.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetSetOption(int hInternet, int dwOption, ref INTERNET_CONNECTED_INFO lpBuffer, int dwBufferLength);

        [DllImport("wininet.dll")]
        private static extern Boolean InternetQueryOption(int hInternet, int dwOption, byte[] lpBuffer, ref int dwBufferLength);

        [DllImport("wininet", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(int lpdwFlags, int dwReserved);

        #endregion



        [DllImport("wininet.dll", SetLastError = true)]
        public static extern IntPtr FindFirstUrlCacheEntry(string lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, out uint lpdwFirstCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern long FindNextUrlCacheEntry(IntPtr hEnumHandle, IntPtr lpNextCacheEntryInfo, out uint lpdwNextCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern long FindCloseUrlCache(IntPtr hEnumHandle);

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern long DeleteUrlCacheEntry(string lpszUrlName);

        #region "Function calls of DLL"

        /// <summary>
        /// Handle 0 makes this a global switch. Going offline sets the disconnected-by-user state
        /// plus the force flag. Going online sets the connected state and leaves dwFlags at 0.
        /// </summary>
        public static void setIEGlobalOffline(bool offline)
        {
            // Set global offline status
            INTERNET_CONNECTED_INFO ci = new INTERNET_CONNECTED_INFO();
            if (offline)
            {
                ci.dwConnectedState = INTERNET_STATE_DISCONNECTED_BY_USER;
                ci.dwFlags = ISO_FORCE_DISCONNECTED;
            }
            else
            {
                ci.dwConnectedState = INTERNET_STATE_CONNECTED;
            }
            InternetSetOption(0, INTERNET_OPTION_CONNECTED_STATE, ref ci, Marshal.SizeOf(ci));
        }

        /// <summary>
        /// With a null cookie name, the data string itself must carry name=value pairs. Flags 0
        /// means no special cookie options are requested. The result is the decision WinINet made,
        /// and callers treat only COOKIE_STATE_ACCEPT as success.
        /// </summary>
        public static InternetCookieState setCookiesEx(string uri, string cookies) {
            return InternetSetCookieEx(uri, null, cookies, 0, 0);
        }

        /// <summary>
        /// Returns the cookie string including HttpOnly cookies. It returns null when WinINet is
        /// missing, when no cookie can be read, or when the retry fails.
        /// </summary>
        public static string getCookiesEx(string uri)
        {
            // The first attempt uses a 1024-character buffer. Most cookie strings fit in it, so
            // one call usually suffices.
            int capacity = 1024;
            StringBuilder sb = new StringBuilder(capacity);

            // Because a httponly cookie's cookie string is stored as an IE http response header there, it is
            // not possible to retrieve the http response header by request url through InternetGetCookie() just like this :
            // InternetGetCookie(uri, null, sb, ref capacity)
            // To simplify this, there is a flag set to InternetGetCookieEx() to get the httponly cookie string.

            int flags = INTERNET_COOKIE_HTTPONLY; // INTERNET_COOKIE_HTTPONLY  

            // Only DllNotFoundException is caught here. Other marshaling errors propagate.
            bool ok;
            // Without wininet (off Windows) there is no cookie store to read.
            try { ok = InternetGetCookieEx(uri, null, sb, ref capacity, flags, IntPtr.Zero); }
            catch (DllNotFoundException) { return null; }
            if (ok)
                return sb.ToString();
            else
            {
                string cookies = null;
                int errorCode = Marshal.GetLastWin32Error();
                // The failed call has written the needed size into capacity. Growing the builder
                // to that length lets the second call succeed. For example, 3000 reported
                // characters means a 3000-long buffer and one retry.
                if (errorCode == ERROR_INSUFFICIENT_BUFFER)
                {
                    sb.Length = capacity;

                    if (InternetGetCookieEx(uri, null, sb, ref capacity, flags, IntPtr.Zero))
                        cookies = sb.ToString();
                }

                return cookies;
            }
        }

        /// <summary>
        /// Uses the two-call size pattern: the first call with a null buffer only fills capacity.
        /// Entries are split on both ',' and ';', trimmed and rejoined with "; ". For example,
        /// "a=1;b=2" becomes "a=1; b=2". No cookies give an empty string.
        /// </summary>
        public static string getCookies(string url)
        {
            int capacity = 0;
            InternetGetCookie(url, null, null, ref capacity);
            StringBuilder sb = new StringBuilder(capacity);
            InternetGetCookie(url, null, sb, ref capacity);

            string[] cookies = sb.ToString().Split(new char[] { ',', ';' });
            cookies = System.Array.ConvertAll<string, string>(cookies, cookie => cookie.Trim());
            return string.Join("; ", cookies);
        }

        /// <summary>
        /// Splits at the first '=' only, so "t=a=b" maps t to "a=b". Entries without '=' are
        /// skipped. A name seen twice makes Dictionary.Add throw ArgumentException, which reaches
        /// the caller.
        /// </summary>
        public static Dictionary<string, string> getCookieMap(string url)
        {
            int capacity = 0;
            InternetGetCookie(url, null, null, ref capacity);
            StringBuilder sb = new StringBuilder(capacity);
            InternetGetCookie(url, null, sb, ref capacity);

            Dictionary<string, string> map = new Dictionary<string, string>();
            string[] cookieEntries = sb.ToString().Split(new char[] { ',', ';' });
            System.Array.ForEach<string>(cookieEntries, cookie =>
            {
                string[] nameValue = cookie.Split(new char[] { '=' }, 2);
                if (nameValue.Length > 1)
                    map.Add(nameValue[0].Trim(), nameValue[1].Trim());
            });

            return map;
        }

        /// <summary>
        /// Reduces the host to its last two labels, so "app.example.com" becomes "example.com". A
        /// single-label host stays as it is. Any exception, for example from an invalid URI, is
        /// swallowed.
        /// </summary>
        public static void allowDomainCookies(string url)
        {
            try
            {
                var uri = new Uri(url);

                string[] hostParts = uri.Host.Split('.');
                string domain = uri.Host;
                if (hostParts.Length > 1)
                     domain =
                        hostParts[hostParts.Length - 2] + "." +
                        hostParts[hostParts.Length - 1];
                int decision;
                // found is not read. The decision is compared whatever the lookup returned.
                bool found = InternetGetPerSiteCookieDecision(domain, out decision);

                // The domain is changed to ACCEPT only when it does not already accept. The
                // process-exit reset is registered only in that case, so a decision the user
                // already had is left alone.
                if (decision != Convert.ToInt32(InternetCookieState.COOKIE_STATE_ACCEPT))
                {
                    found = InternetSetPerSiteCookieDecision(domain, Convert.ToInt32(InternetCookieState.COOKIE_STATE_ACCEPT));

                    AppDomain currentDomain = AppDomain.CurrentDomain;
                    // Each call that changes a decision adds another handler. At exit each handler
                    // resets its domain to UNKNOWN, removing the per-site override.
                    currentDomain.ProcessExit += new EventHandler((sender, e) =>
                    {
                        InternetSetPerSiteCookieDecision(domain, Convert.ToInt32(InternetCookieState.COOKIE_STATE_UNKNOWN));
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets WinINet option 42 globally with a zero-length buffer and reports the call's result.
        /// Any exception yields false. Callers run this before allowDomainCookies when starting a
        /// session.
        /// </summary>
        public static bool clearSessionCookie(string url)
        {
            var success = false;
            try
            {
                INTERNET_CONNECTED_INFO ci = new INTERNET_CONNECTED_INFO();
                success = InternetSetOption(0 , 42 , ref ci , 0);
            }
            catch (Exception)
            {
            }
            return success;
        }

        /// <summary>
        /// A HEAD request counts as available only on status 200. Other statuses, and any exception
        /// including a non-2xx response thrown by GetResponse, return false after logging.
        /// </summary>
        private static bool RemoteFileExists(string url)
        {
            try
            {
                //Creating the HttpWebRequest
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                //Setting the Request method HEAD, you can also use GET too.
                request.Method = "HEAD";
                //Getting the Web Response.
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    BWLog.dbg("Status code: " + response.StatusCode);
                       
                    //Returns TRUE if the Status code == 200
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        BWLog.dbg("Real server '" + url + "' available.");
                        return true;
                    } 
                }

                BWLog.dbg("Real server '" + url + "' not available.");
            }
            catch (Exception exc)
            {
               BWLog.dbg("Real server '" + url + "' not available: " + exc.Message);
            }
            //Any exception will returns false.
            return false;
        }

        /// <summary>
        /// Sends a HEAD request to {uri}/initClientConnection with tag and version in the query and
        /// a 10 second timeout. Every response header is copied into the dictionary. Failures are
        /// logged, and the dictionary is returned as filled so far, normally empty.
        /// </summary>
        public static Dictionary<string, string> getConnectionInfo(string uri , string tag, string version)
        {
            Dictionary<string, string> connctionInfo = new Dictionary<string, string>();
            
            string initUrl = String.Format("{0}/initClientConnection?tag={1}&version={2}", uri, tag, version);
            try
            {
                WebRequest req = WebRequest.Create(initUrl);
                req.Method = "HEAD";
                req.Timeout = 10000;

                BWLog.logHttpRequest(req);
                using (WebResponse respone = req.GetResponse())
                {
                    BWLog.logHttpResponse(respone);
                    WebHeaderCollection headers = respone.Headers;

                    // AllKeys holds distinct header names, so Add does not meet duplicates here.
                    foreach (string k in headers.AllKeys)
                        connctionInfo.Add(k, headers[k]);
                }
            }
            catch (Exception ex)
            {
                BWLog.dbg("Exception in getUpdateInfo: " + ex.Message);
            }

            return connctionInfo;
        }

        public static void initSession(string uri, CookieInvoker ci)
        {
            clearSessionCookie(uri);
            allowDomainCookies(uri);

            WebBrowser wb = new WebBrowser();
            wb.DocumentCompleted += (sender, e) =>
            {
                string cookies = getCookiesEx(uri);
                ci(cookies);
            };

            string serverCon = null;
            // The serverconmode setting wins when non-empty. Otherwise the conmode setting is read
            // with "offline" as its first argument.
            if  (String.IsNullOrEmpty(serverCon = BWConfig.Com.getValue("" , "serverconmode")))
                     serverCon = BWConfig.Com.getValue("offline", "conmode");

            string req = "conmode: " + serverCon;
            // Arguments are the URL, an empty target frame, no post data and one extra request
            // header of the form "conmode: value".
            wb.Navigate(uri ,"" ,  null , req);
        }

        /// <summary>
        /// Gets the Real server by given balancer uri
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string getRealServer(string uri)
        {
            string initUrl = String.Format("{0}{1}init?getRealServer=true&resetConnection={2}", uri, uri.EndsWith("/") ? "" : "/" , "false");
            BWLog.dbg("Request: " + initUrl);

            try
            {
                WebRequest req = WebRequest.Create(initUrl);
                req.Method = "HEAD";
                req.Timeout = 10000;

                string serverCon = null;
                if (String.IsNullOrEmpty(serverCon = BWConfig.Com.getValue("", "serverconmode")))
                    serverCon = BWConfig.Com.getValue("offline", "conmode");

                // The connection mode goes as a real request header here, chosen with the same
                // fallback as initSession.
                req.Headers.Add("conmode" , serverCon);
                BWLog.logHttpRequest(req);
                using (WebResponse respone = req.GetResponse())
                {
                    BWLog.logHttpResponse(respone);
                    WebHeaderCollection headers = respone.Headers;

                    BWLog.dbg("Show all header items...");
                    foreach(string k in headers)
                        BWLog.dbg("Header: " + k + "; Value: " + headers[k]);

                    var realServer = respone.Headers.Get("RealServer");

                    BWLog.dbg("Real server: " + realServer);
                    
                    // A missing or empty RealServer header falls through to return null, as do
                    // timeouts and errors.
                    if (!String.IsNullOrEmpty(realServer))
                    {
                        // Live Server sends an relative Uri only. 
                        // By Firebird Mobile the com layer is not running at root, so
                        // a relative Uri will be broken!
                        // Create an absolute Uri and take the AbsoluteUri value.
                        // For Live Server it will do no harm. 
                        Uri u = new UriBuilder(realServer).Uri;

                        return u.AbsoluteUri;
                    }
                }
            }
            catch (Exception ex)
            {
                BWLog.dbg("Exception in getRealServer: " + ex.Message);
            }

            return null;
        }


        /// <summary>
        /// Expects a Set-Cookie style string with at least four ';' parts. Fewer make the indexing
        /// throw IndexOutOfRangeException.
        /// </summary>
        public static bool initSessionCookieFromBalancer(string uri, string cookie)
        {
            clearSessionCookie(uri);
            allowDomainCookies(uri);

            string[] cookieParts = cookie.Split(new char[] { ';' });
            // Keeps parts 0, 1 and 3 and drops part 2. For example, "sid=x; Path=/; Secure;
            // HttpOnly" becomes "sid=x; Path=/; HttpOnly".
            cookie = cookieParts[0]; 
            cookie = cookie + ';' + cookieParts[1] + ';' + cookieParts[3];

            var wininetSuccess = setCookiesEx(uri , cookie);
            // The read-back only drives the console message. The return value depends solely on
            // the write's decision.
            var cookies = getCookiesEx(uri);
            Console.WriteLine(String.IsNullOrEmpty(cookies) ? "Session cookie not set." : "Session cookie set.");

            return wininetSuccess == InternetCookieState.COOKIE_STATE_ACCEPT;
        }

        public static void initSessionCookieByBalancer(string uri, CookieInvoker ci)
        {
            string initUrl = String.Format("{0}{1}init?getRealServer=true", uri, uri.EndsWith("/") ? "" : "/");
            initSessionCookie(uri, initUrl, ci);
        }

        public static void initSessionCookieByAppServer(string uri, CookieInvoker ci)
        {
            string requestCookie = "requestSessionCookie=true";
            string initUrl = String.Format("{0}{1}init?{2}", uri, uri.EndsWith("/") ? "" : "/", requestCookie);
            initSessionCookie(uri, initUrl, ci);
        }

        /// <summary>
        /// Creates assignment between server and cookie
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static void initSessionCookie(string uri , string req, CookieInvoker ci)
        {
            clearSessionCookie(uri);
            allowDomainCookies(uri);

            WebBrowser wb = new WebBrowser();
            wb.DocumentCompleted += (sender, e) =>
            {
                string cookies = getCookiesEx(uri);
                ci(cookies);
            };

            string serverCon = null;
            if  (String.IsNullOrEmpty(serverCon = BWConfig.Com.getValue("" , "serverconmode")))
                     serverCon = BWConfig.Com.getValue("offline", "conmode");

            string conmode = "conmode: " + serverCon;
            wb.Navigate(req,"" ,  null , conmode);
        }


        /// <summary>
        /// True= offline
        /// False = online
        /// </summary>
        /// <returns>True= offline  False = online</returns>
        public static bool getIEGlobalOffline()
        {
            // The connected-state option fills a 4-byte buffer, and only its low bit is tested.
            // With bit 0 set (connected) the method returns false. With bit 0 clear it returns
            // true. The query's own success is not checked, so an unfilled buffer reads as
            // offline.
            var ci = new byte[4];
            var length = 4;
            InternetQueryOption(0, INTERNET_OPTION_CONNECTED_STATE, ci, ref length);

            return (ci[0] & 1) == 0; //0 = online
        }
        /// <summary>
        /// opens internet handle
        /// </summary>
        /// <returns>handle</returns>
        public static IntPtr open()
        {
            // Returns IntPtr.Zero on failure. The handle must be released with close.
            return __InternetOpen("MyDummyAgent", INTERNET_OPEN_TYPE_PROXY, null, null, 0);
        }

        /// <summary>
        /// closes internet handle
        /// </summary>
        /// <param name="inetHandle">internet handle</param>
        /// <returns></returns>
        public static bool close(IntPtr inetHandle)
        {
            return __InternetCloseHandle(inetHandle);
        }

        public static bool CheckInternetConnection()
        {
            // Flags are passed as 0 and not read back, so only the boolean connection result is
            // used.
            try { return InternetGetConnectedState(0, 0); }
            // Without wininet (Mono on Linux) the network is up when an interface other than
            // loopback is not down.
            catch (DllNotFoundException) { return Array.Exists(NetworkInterface.GetAllNetworkInterfaces(), n => n.OperationalStatus != OperationalStatus.Down && n.NetworkInterfaceType != NetworkInterfaceType.Loopback); }
        }


        /// <summary>
        /// Nur für den Fall, dass ein Proxy dazwischenhängt...
        /// </summary>
        /// <param name="user"></param>
        /// <param name="passwd"></param>
        public static void setProxy(string user, string passwd)
        {
            IntPtr inetHandle = IntPtr.Zero; // hInternet;
        }

        public static string getIEVersion()
        {
            try
            {
                string keyPath = @"Software\Microsoft\Internet Explorer";
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
                return rk.GetValue("Version").ToString();
            }
            catch (Exception)
            {
                // Key doesn't exist
                return "0.0.0.0";
            }
        }


        /// <summary>
        /// gets own macadress as string
        /// </summary>
        /// <returns>macadress</returns>
        public static string getMACAddress()
        {
            // A DNS failure here happens outside the try block and propagates to the caller. Only
            // the first IPv4 host address is used.
            IPHostEntry host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            // When the host has no IPv4 address, Array.Find yields null and requestMACAddress
            // throws. That exception is caught here and turns into an empty string.
            try
            {
                return requestMACAddress(Array.Find(host.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the HostHardware MAC address
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        public static string requestMACAddress(IPAddress addr)
        {
            // Six bytes fit an Ethernet address. BitConverter formats it as dash-separated hex
            // pairs, for example bytes 0x00,0x1A,... become "00-1A-...".
            byte[] mac = new byte[6];
            int len = mac.Length;

            // Address is valid only for IPv4, so for IPv6 it throws. len is updated to the real
            // hardware address length.
            if (WinInet.SendARP((int)addr.Address, 0, mac, ref len) != 0)
                return string.Empty;
            return BitConverter.ToString(mac, 0, len);
        }
         
        /// <summary>
        /// Returns INTERNET_CACHE_ENTRY_INFO structures whose source URL matches urlPattern
        /// case-insensitively. The enumeration handle is always closed in the finally block. An
        /// invalid pattern is rethrown as ApplicationException.
        /// </summary>
        public static System.Collections.ArrayList FindUrlCacheEntries(string urlPattern) 
        {
            System.Collections.ArrayList arrayEntries = new System.Collections.ArrayList();
            IntPtr pEntry = IntPtr.Zero;
            uint size = 0;
            // The first call, with no buffer, only reports the size needed. The call that follows
            // also passes no pattern, and results are filtered by regex below.
            IntPtr hEnum = FindFirstUrlCacheEntry(null, pEntry, out size); 

            try
            { 
                INTERNET_CACHE_ENTRY_INFO entry = new INTERNET_CACHE_ENTRY_INFO();

                // Populate structure
                if (hEnum == IntPtr.Zero) 
                {
                    int errCode = Marshal.GetLastWin32Error();

                    if (errCode == ERROR_INSUFFICIENT_BUFFER)
                    {
                        // The native buffer is sized in bytes from the reported size. It is freed
                        // after each entry is copied out, so only one buffer is alive at a time.
                        pEntry = Marshal.AllocHGlobal((int)size); 
                        hEnum = FindFirstUrlCacheEntry(null, pEntry, out size);
                    } 
                    else if (errCode == 259) // No more items
                        return arrayEntries; // return empty 
                } 

                // Copy memory to the structure 
                entry = (INTERNET_CACHE_ENTRY_INFO)Marshal.PtrToStructure(pEntry, typeof(INTERNET_CACHE_ENTRY_INFO)); 

                try 
                { 
                    // Chain the new entry into the list. 
                    if (Regex.IsMatch(entry.lpszSourceUrlName, urlPattern, RegexOptions.IgnoreCase)) 
                        arrayEntries.Add(entry); 
                } 
                catch (ArgumentException ex) 
                { 
                    // Thrown due to bad regex expression. This condition 
                    // should never be hit due to pattern validation before 
                    // method is called. 
                    throw new ApplicationException("Invalid regular expression, details=" + ex.Message); 
                } 

                // Clean up 
                // ----------------------------------------------------------------------- 
                if (pEntry != IntPtr.Zero) 
                { 
                    // Release resources 
                    try {Marshal.FreeHGlobal(pEntry); }
                    catch {}
                    // Resetting the pointer keeps the finally block from freeing the same memory
                    // twice.
                    pEntry = IntPtr.Zero; 
                    size = 0; 
                }

                while (true) 
                { 
                    // A zero pEntry with size 0 makes each step a probe that reports the needed
                    // size, followed by a second call with a freshly allocated buffer.
                    long success = FindNextUrlCacheEntry(hEnum, pEntry, out size); 

                    // Handle failure scenarios. 
                    if ((int)success == 0) 
                    { 
                        int errCode = Marshal.GetLastWin32Error(); 
                        if (errCode == ERROR_INSUFFICIENT_BUFFER) 
                        { 
                            // The retry's result is not rechecked. The copy below reads whatever
                            // the buffer holds.
                            pEntry = Marshal.AllocHGlobal((int)size); 
                            success = FindNextUrlCacheEntry(hEnum, pEntry, out size); 
                        } 
                        else if (errCode == 259) // No more items
                            break; 
                    } 

                    // Copy memory to the structure 
                    entry = (INTERNET_CACHE_ENTRY_INFO) 
                    Marshal.PtrToStructure(pEntry, typeof(INTERNET_CACHE_ENTRY_INFO)); 

                    // Chain the new entry into the list. 
                    if ( Regex.IsMatch(entry.lpszSourceUrlName, urlPattern, RegexOptions.IgnoreCase) ) 
                        arrayEntries.Add(entry); 


                    // Clean up 
                    // --------------------------------------------------------------- 
                    if (pEntry != IntPtr.Zero) 
                    { 
                        // Release resources 
                        try {Marshal.FreeHGlobal(pEntry); } 
                        catch {}
                        // Clearing the pointer and size prepares the next probe call.
                        pEntry = IntPtr.Zero; 
                        size = 0; 
                    } 
                } 
            } 
            finally 
            { 
                // Runs on every exit path, including the early empty return and exceptions. It
                // closes the enumeration and frees any buffer still held.
                if (hEnum != IntPtr.Zero) 
                    FindCloseUrlCache (hEnum); 


                if (pEntry != IntPtr.Zero) 
                {
                    try {Marshal.FreeHGlobal(pEntry);} 
                    catch {}
                }  

            } 

            return arrayEntries; 
        } 


        /// <summary>
        /// Deletes every cache entry whose URL matches the pattern. Off Windows, a missing wininet
        /// makes it return without doing anything. The first failed delete throws and stops the
        /// remaining deletions.
        /// </summary>
        public static void ClearUrlCacheEntries(string urlPattern) 
        { 
            System.Collections.ArrayList arrayEntries;
            // Without wininet (off Windows) there is no URL cache to clear.
            try { arrayEntries = FindUrlCacheEntries(urlPattern); }
            catch (DllNotFoundException) { return; }
            
            foreach (INTERNET_CACHE_ENTRY_INFO info in arrayEntries) 
                    DeleteFromUrlCache(info.lpszSourceUrlName);
        }

 

        /// <summary>
        /// A nonzero result means the entry was removed. Error 5 is reported as access denied, and
        /// every other error code is reported with the insufficient-buffer message.
        /// </summary>
        public static void DeleteFromUrlCache(string url) 
        { 
            long success = DeleteUrlCacheEntry(url); 

            if ((int)success != 0) 
                return; 

            int errCode = Marshal.GetLastWin32Error(); 
            if (errCode == 5) 
                throw new ApplicationException("Access denied: " + url); 
            else 
                throw new ApplicationException("Insufficient buffer: " + url); 

        } 
        #endregion
    }
}
