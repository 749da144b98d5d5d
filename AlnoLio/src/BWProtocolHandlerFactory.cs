using System;
using System.Collections.Generic;

namespace AlnoLio
{
    /// <summary>
    /// get the protocolHandler instance for a give BWMethod (stateless, thus singlton)
    /// </summary>
    public class BWProtocolHandlerFactory
    {
        /// <summary>
        /// type => handler instance
        /// </summary>
        static Dictionary<Type, BWProtocolHandler> HDict = new Dictionary<Type, BWProtocolHandler>();
        static BWProtocolHandler DefaultHandler = new BWXmlRpcProtocolHandler();

        /// <summary>
        /// operational.
        /// we should also consider that for example javascript events might be handled differently from xml-bw actions!
        /// </summary>
        public static BWProtocolHandler getHandler(BWMethod m)
        {
            // The scheme maps to a type by name, e.g. "jscript" to BWJScriptProtocolHandler,
            // matched case-insensitively in this namespace.
            Type t = Type.GetType("AlnoLio.BW" + m.SType + "ProtocolHandler", false, true);
            if( t != null )
            {
                BWProtocolHandler bwh;
                // One shared instance per type is cached; the static dictionary is not locked
                // against concurrent calls.
                if( ! HDict.TryGetValue( t, out bwh ) )
                {
                    bwh = (BWProtocolHandler) Activator.CreateInstance(t);
                    HDict.Add( t, bwh );
                }
                return bwh;
            }
            else
            {
                // Unknown schemes fall back to xml-rpc.
                return DefaultHandler;
            }
        }
    }
}
