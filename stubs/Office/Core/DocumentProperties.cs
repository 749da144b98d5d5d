// Stand-in for Microsoft Office's office.dll (Microsoft.Office.Core): the built-in or custom
// properties of a document or workbook, held in memory; Word and Excel stand-ins store them in their files.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
   public enum MsoDocProperties { msoPropertyTypeString }

   public enum MsoEncoding { msoEncodingISO88591Latin1 }

   public class DocumentProperty
   {
      public DocumentProperty(string name, object value) { Name = name; Value = value; }
      public string Name { get; }
      public object Value { get; set; }
   }

   /// <summary>Late-bound as the callers do: Item[name or WdBuiltInProperty] get/set, Add. Unset built-ins read "".</summary>
   public class DocumentProperties : IEnumerable
   {
      private readonly Dictionary<string, DocumentProperty> _props = new Dictionary<string, DocumentProperty>(StringComparer.OrdinalIgnoreCase);
      private readonly bool _builtIn;

      public DocumentProperties(bool builtIn) { _builtIn = builtIn; }

      // wdPropertyTitle and "Title" name the same property.
      private static string Key(object index) => index.ToString().Replace("wdProperty", "");

      public object this[object index]
      {
         get
         {
            if (_props.TryGetValue(Key(index), out var p)) return p;
            if (_builtIn) return new DocumentProperty(Key(index), "");
            throw new ArgumentException("No document property " + index);
         }
         set
         {
            if (!_builtIn && !_props.ContainsKey(Key(index))) throw new ArgumentException("No document property " + index);
            Set(Key(index), value);
         }
      }

      public object Add(string Name, bool LinkToContent, MsoDocProperties Type, object Value)
      {
         if (_props.ContainsKey(Name)) throw new ArgumentException("Document property exists: " + Name);
         return Set(Name, Value);
      }

      public DocumentProperty Set(string name, object value)
      {
         if (!_props.TryGetValue(name, out var p)) _props[name] = p = new DocumentProperty(name, null);
         p.Value = value;
         return p;
      }

      public IEnumerator GetEnumerator() => _props.Values.GetEnumerator();
   }
}
