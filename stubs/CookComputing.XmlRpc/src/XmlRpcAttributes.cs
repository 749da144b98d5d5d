// Stand-in for xmlrpcnet (CookComputing.XmlRpc): attributes naming remote methods and struct members.
using System;

namespace CookComputing.XmlRpc {
    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcMethodAttribute : Attribute {
        public string Method;
        public XmlRpcMethodAttribute(string method) { Method = method; }
    }

    /// <summary>Wire name of a struct member; members without it go by their name with a lower-case first letter.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class XmlRpcMemberAttribute : Attribute {
        public string Member;
        public XmlRpcMemberAttribute(string member) { Member = member; }
    }
}
