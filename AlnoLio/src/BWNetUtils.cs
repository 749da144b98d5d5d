/*
 * Copies a session's stored cookie string into the Cookie header of an outgoing request or
 * WebClient. It uses either a given session or the static one set through CurrentSession, which
 * the one-argument overload reads.
 */
using System;
using System.Net;

namespace AlnoLio
{
    public class BWNetUtils
    {
        public static BWSession CurrentSession
        {
            set
            {
                _ses = value;
            }
        }

        private static BWSession _ses;
        public const string RP_SESSION_COOKIE = "sessionCookie";

        public static bool applyCookies(WebRequest req, BWSession s)
        {
            // Non-HTTP requests get no header and return false; true means a non-empty cookie was
            // added.
            if(!(req is HttpWebRequest)) return false;

            if (s != null)
            {
                String ident = s.getResourceParam(RP_SESSION_COOKIE, null);
                if (!String.IsNullOrEmpty(ident))
                {
                    ((HttpWebRequest)req).Headers.Add("Cookie", ident);
                    return true;
                }
            }
            return false;
        }

        public static bool applyCookies(WebRequest req)
        {  
            return applyCookies(req, _ses);
        }

        public static bool applyCookies(WebClient cli, string uri, BWSession s)
        {
            string ident = null;
            
            // A session takes precedence: when one is given, uri is ignored even if the session
            // holds no cookie; WinInet cookies for uri are read only when there is no session.
            if (s != null) 
               ident = s.getResourceParam(RP_SESSION_COOKIE, null);
            else if (!String.IsNullOrEmpty(uri))
                ident = WinInet.getCookiesEx(uri);

            if (!String.IsNullOrEmpty(ident))
            {
                cli.Headers.Add("Cookie", ident);
                return true;
            }
            return false;
        }

    }
}
