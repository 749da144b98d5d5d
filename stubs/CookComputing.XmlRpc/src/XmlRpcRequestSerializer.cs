// Stand-in for xmlrpcnet (CookComputing.XmlRpc): writes a methodCall (int, long, bool, double, string,
// dateTime, base64, arrays, dictionaries and classes/structs as <struct> by their wire member names).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc {
    /// <summary>
    /// Writes the methodCall without indentation, choosing each value's XML-RPC element by its
    /// runtime type and recursing into arrays and structs.
    /// </summary>
    public class XmlRpcRequestSerializer {
        public void SerializeRequest(Stream stm, XmlRpcRequest request) {
            var xs = new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter w = XmlWriter.Create(stm, xs)) {
                w.WriteStartDocument();
                w.WriteStartElement("methodCall");
                w.WriteElementString("methodName", request.method);
                w.WriteStartElement("params");
                foreach (object a in request.args) {
                    w.WriteStartElement("param");
                    WriteValue(w, a);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
        }

        private static void WriteValue(XmlWriter w, object o) {
            w.WriteStartElement("value");
            // Null is written as an empty string here, whereas xmlrpcnet refuses a null value with
            // an exception.
            if (o == null || o is string || o is char || o is Guid)
                w.WriteElementString("string", o == null ? "" : o.ToString());
            else if (o is bool)
                w.WriteElementString("boolean", (bool)o ? "1" : "0");
            else if (o is int || o is short || o is byte || o is sbyte || o is ushort || o is Enum)
                w.WriteElementString("i4", Convert.ToInt32(o).ToString(CultureInfo.InvariantCulture));
            else if (o is long || o is uint)
                w.WriteElementString("i8", Convert.ToInt64(o).ToString(CultureInfo.InvariantCulture));
            else if (o is double || o is float || o is decimal)
                w.WriteElementString("double", Convert.ToDouble(o).ToString("R", CultureInfo.InvariantCulture));
            else if (o is DateTime)
                w.WriteElementString("dateTime.iso8601", ((DateTime)o).ToString("yyyyMMdd'T'HH':'mm':'ss", CultureInfo.InvariantCulture));
            else if (o is byte[])
                w.WriteElementString("base64", Convert.ToBase64String((byte[])o));
            else if (o is IDictionary) {
                w.WriteStartElement("struct");
                foreach (DictionaryEntry e in (IDictionary)o)
                    WriteMember(w, e.Key.ToString(), e.Value);
                w.WriteEndElement();
            } else if (o is IEnumerable) {
                w.WriteStartElement("array");
                w.WriteStartElement("data");
                foreach (object e in (IEnumerable)o)
                    WriteValue(w, e);
                w.WriteEndElement();
                w.WriteEndElement();
            } else {
                w.WriteStartElement("struct");
                foreach (MemberInfo m in WireMembers(o.GetType()))
                    WriteMember(w, WireName(m), m is FieldInfo ? ((FieldInfo)m).GetValue(o) : ((PropertyInfo)m).GetValue(o, null));
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        private static void WriteMember(XmlWriter w, string name, object v) {
            w.WriteStartElement("member");
            w.WriteElementString("name", name);
            WriteValue(w, v);
            w.WriteEndElement();
        }

        /// <summary>Public instance fields and readable, non-indexed properties, in declaration order.</summary>
        internal static IEnumerable<MemberInfo> WireMembers(Type t) {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                yield return f;
            foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanRead && p.GetIndexParameters().Length == 0)
                    yield return p;
        }

        internal static string WireName(MemberInfo m) {
            var a = (XmlRpcMemberAttribute)Attribute.GetCustomAttribute(m, typeof(XmlRpcMemberAttribute));
            // Without the attribute the name gets a lower-case first letter here; xmlrpcnet uses
            // the member name unchanged.
            return a != null ? a.Member : char.ToLowerInvariant(m.Name[0]) + m.Name.Substring(1);
        }
    }
}
