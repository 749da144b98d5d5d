// Stand-in for xmlrpcnet (CookComputing.XmlRpc): reads a methodResponse into the expected type; a
// <fault> raises XmlRpcFaultException. For type object the values stay natural (int, string, bool,
// double, DateTime, byte[], object[], Dictionary<string, object>).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace CookComputing.XmlRpc {
    /// <summary>
    /// Parses the whole response into an XmlDocument, reads the first param's value into natural
    /// .NET values and then converts those to the expected return type.
    /// </summary>
    public class XmlRpcResponseDeserializer {
        public XmlRpcResponse DeserializeResponse(Stream stm, Type returnType) {
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            try {
                doc.Load(stm);
            } catch (XmlException x) {
                throw new XmlRpcInvalidXmlRpcException("response is not well-formed XML", x);
            }
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "methodResponse")
                throw new XmlRpcInvalidXmlRpcException("response has no methodResponse element");
            XmlElement fault = Child(root, "fault");
            if (fault != null) {
                var f = ParseValue(Child(fault, "value")) as Dictionary<string, object>;
                if (f == null || !f.ContainsKey("faultCode"))
                    throw new XmlRpcInvalidXmlRpcException("fault without faultCode");
                object fs;
                f.TryGetValue("faultString", out fs);
                throw new XmlRpcFaultException(Convert.ToInt32(f["faultCode"], CultureInfo.InvariantCulture), fs as string);
            }
            XmlElement v = Child(Child(Child(root, "params"), "param"), "value");
            if (v == null)
                return new XmlRpcResponse(null);
            try {
                return new XmlRpcResponse(ToType(ParseValue(v), returnType));
            } catch (Exception x) when (!(x is XmlRpcException)) {
                throw new XmlRpcInvalidXmlRpcException("response value does not fit " + returnType, x);
            }
        }

        private static XmlElement Child(XmlElement e, string name) {
            if (e != null)
                foreach (XmlNode n in e.ChildNodes)
                    if (n is XmlElement && (name == null || n.Name == name))
                        return (XmlElement)n;
            return null;
        }

        private static object ParseValue(XmlElement value) {
            if (value == null)
                return null;
            XmlElement t = Child(value, null);
            if (t == null)
                return value.InnerText;
            string s = t.InnerText;
            switch (t.Name) {
                case "i4": case "int": return int.Parse(s.Trim(), CultureInfo.InvariantCulture);
                case "i8": return long.Parse(s.Trim(), CultureInfo.InvariantCulture);
                case "boolean": return s.Trim() == "1";
                case "string": return s;
                case "double": return double.Parse(s.Trim(), CultureInfo.InvariantCulture);
                case "dateTime.iso8601":
                    return DateTime.ParseExact(s.Trim(), new[] { "yyyyMMdd'T'HH':'mm':'ss", "yyyy-MM-dd'T'HH':'mm':'ss" },
                                               CultureInfo.InvariantCulture, DateTimeStyles.None);
                case "base64": return Convert.FromBase64String(s.Trim());
                case "nil": return null;
                case "array":
                    var l = new List<object>();
                    XmlElement data = Child(t, "data");
                    if (data != null)
                        foreach (XmlNode n in data.ChildNodes)
                            if (n is XmlElement)
                                l.Add(ParseValue((XmlElement)n));
                    return l.ToArray();
                // A struct becomes a Dictionary here, where xmlrpcnet gives an XmlRpcStruct.
                case "struct":
                    var d = new Dictionary<string, object>();
                    foreach (XmlNode n in t.ChildNodes)
                        if (n is XmlElement)
                            d[Child((XmlElement)n, "name").InnerText] = ParseValue(Child((XmlElement)n, "value"));
                    return d;
            }
            throw new XmlRpcInvalidXmlRpcException("unknown value type <" + t.Name + ">");
        }

        private static object ToType(object v, Type t) {
            if (t == typeof(object) || t == typeof(void))
                return v;
            if (v == null)
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(v))
                return v;
            if (t.IsArray && v is object[]) {
                var src = (object[])v;
                Array a = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                    a.SetValue(ToType(src[i], t.GetElementType()), i);
                return a;
            }
            if (v is Dictionary<string, object>) {
                var d = (Dictionary<string, object>)v;
                object o = Activator.CreateInstance(t);
                foreach (MemberInfo m in XmlRpcRequestSerializer.WireMembers(t)) {
                    object mv;
                    // A member missing from the answer is skipped here; xmlrpcnet by default
                    // throws for it.
                    if (!d.TryGetValue(XmlRpcRequestSerializer.WireName(m), out mv))
                        continue;
                    if (m is FieldInfo)
                        ((FieldInfo)m).SetValue(o, ToType(mv, ((FieldInfo)m).FieldType));
                    else if (((PropertyInfo)m).CanWrite)
                        ((PropertyInfo)m).SetValue(o, ToType(mv, ((PropertyInfo)m).PropertyType), null);
                }
                return o;
            }
            if (t.IsEnum)
                return Enum.ToObject(t, Convert.ToInt32(v, CultureInfo.InvariantCulture));
            // Other values are converted leniently here, for example an i4 to a double or string,
            // where xmlrpcnet throws a type mismatch.
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }
    }
}
