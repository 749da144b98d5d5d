/*
 * Builds Word-flavored template records on top of NordeLor.TemplateInfo: constructors tag the
 * result with DOCTYPE_MSO_WORD, and the two richer constructors fill Author, Description,
 * Keywords, Theme and Title from the document's built-in properties and load the file's raw bytes
 * into _baBinary. The path-only constructor opens the file invisibly through the shared
 * MSOOfficeInfo.WordApp, reads the properties, closes the copy it opened, then delegates the byte
 * load to UpdateBinary. The native-object constructor reads the same properties from an already
 * open Word document and loads the bytes inline. Failures in this code are logged, not thrown, so
 * a caller can receive a partly filled object.
 */
using System;
using System.IO;

namespace PrineLia
{
    /// <summary>
    /// MS Office template object, provides most common assoc. already.
    /// </summary>
    public class MSOTemplateInfo : NordeLor.TemplateInfo
    {
        /// <summary>
        /// Make MS template info.
        /// </summary>
        public MSOTemplateInfo() : base()
        {
            // Only the type tag is set; properties and binary stay at whatever the base
            // constructor leaves.
            DocumentType = DOCTYPE_MSO_WORD;
        }

        /// <summary>
        /// Make MS Word template from raw data.
        /// </summary>
        /// <param name="docInfo">Document information.</param>
        public MSOTemplateInfo(NordeLor.DocumentInfo docInfo) :
            base(docInfo)
        {
            // The document information passes to the base unchanged; only the type tag is
            // overridden to Word.
            DocumentType = DOCTYPE_MSO_WORD;
        }

        /// <summary>
        /// Update binary data from file load.
        /// </summary>
        /// <param name="url">File set from load.</param>
        public void UpdateBinary(string url)
        {
            // The stored path is replaced before the existence check, so even a missing file
            // leaves _strURL pointing at the new location.
            _strURL = url;
           
            NordeLor.Office.Log("Template path: " + _strURL);
            try
            {
                // When the file is absent nothing is read and _baBinary keeps its previous
                // contents, with no log line beyond the path.
                if (File.Exists(_strURL))
                {
                    NordeLor.Office.Log("Template path exists: " + _strURL);
                    // Word may still have the file open (the user's own window), so its writes
                    // are shared.
                    FileStream fBuffer = File.Open(_strURL, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // The array is sized to the stream length at open time, e.g. a 48,000-byte
                    // file yields a 48,000-element buffer filled by one Read call.
                    _baBinary = new byte[fBuffer.Length];
                    fBuffer.Read(_baBinary, 0, (int)fBuffer.Length);
                    fBuffer.Close();
                    NordeLor.Office.Log("Template file read successfully.");
                }
            }
            catch (Exception ex)
            { NordeLor.Office.Log("Update binary: " + ex.Message); }

        }

        /// <summary>
        /// MS Word template from file.
        /// </summary>
        /// <param name="url">Valid file URL.</param>
        public MSOTemplateInfo(string url) : base(url)
        {
            DocumentType = DOCTYPE_MSO_WORD;
            try
            {
                // Word's open document collection is taken from the shared application object held
                // by MSOOfficeInfo.
                var docs = MSOOfficeInfo.WordApp.Documents;
                // Counted before Open, so a document the user already has open is not closed below.
                int nOpen = docs.Count;
                // The interop Open method takes every argument by ref object, so each option is
                // boxed into a local first.
                object fileName = _strURL;
                object confirmConversions = false;
                object readOnly = false;
                object addToRecentFiles = false;
                // Missing.Value lets Word apply its own default for each parameter not given
                // explicitly.
                object missing = System.Reflection.Missing.Value;
                // The document is opened hidden, with repair enabled and the encoding dialog
                // suppressed, so no window or prompt appears during the read.
                object isVisible = false;
                object openAndRepair = true;
                object noEncodingDialog = true;
                // Opened here only to read its properties; closed again below.
                var doc = docs.Open(ref fileName,
                    ref confirmConversions, ref readOnly, ref addToRecentFiles, ref missing,
                    ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref isVisible, ref missing, ref openAndRepair,
                    ref missing, ref noEncodingDialog, ref missing);
                // The built-in properties collection is reached through late binding, so each
                // entry is fetched by reflection: Item with a WdBuiltInProperty index, then Value
                // on the returned property, then ToString.
                var builtInProps = doc.BuiltInDocumentProperties;
                Type typeBuiltInProps = builtInProps.GetType();

                // Author
                object objDocProps = typeBuiltInProps.InvokeMember("Item", 
                    System.Reflection.BindingFlags.GetProperty, 
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyAuthor });
                // The runtime type of the property object is needed to call its Value getter
                // through InvokeMember.
                Type typeDocProperty = objDocProps.GetType();
                Author = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Description
                objDocProps = typeBuiltInProps.InvokeMember("Item", 
                    System.Reflection.BindingFlags.GetProperty, 
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyComments });
                typeDocProperty = objDocProps.GetType();
                // Description takes the document's Comments property, not a property of the same
                // name.
                Description = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Keywords
                objDocProps = typeBuiltInProps.InvokeMember("Item", 
                    System.Reflection.BindingFlags.GetProperty,
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyKeywords });
                typeDocProperty = objDocProps.GetType();
                Keywords = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Subject
                objDocProps = typeBuiltInProps.InvokeMember("Item",
                    System.Reflection.BindingFlags.GetProperty,
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertySubject });
                typeDocProperty = objDocProps.GetType();
                // Theme is filled from the Subject property.
                Theme = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Title
                objDocProps = typeBuiltInProps.InvokeMember("Item",
                    System.Reflection.BindingFlags.GetProperty,
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyTitle });
                typeDocProperty = objDocProps.GetType();
                Title = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Closing only when the count grew avoids closing a document the user already had
                // open: with 2 open before, a fresh open makes 3 and this copy is closed; if Word
                // returned the already open document the count stays 2 and it is left alone.
                if (docs.Count > nOpen)
                {
                    // Changes are discarded, since the document was opened only to read
                    // properties.
                    object saveChanges = false;
                    ((Microsoft.Office.Interop.Word._Document)doc).Close(ref saveChanges, ref missing, ref missing);
                }

                // The byte load happens after closing this copy; UpdateBinary reassigns the same
                // path and opens the file with read-write sharing.
                UpdateBinary(_strURL);

            }
            catch (Exception ex) { NordeLor.Office.LogError("MSOTemplateInfo.Ctr", ex); }
        }

        /// <summary>
        /// Direct MS Word template object.
        /// </summary>
        /// <param name="url">File URL.</param>
        /// <param name="nativeObject">Direct MS Word template object.</param>
        public MSOTemplateInfo(string url, object nativeObject) : base(url, nativeObject)
        {
            // If the base left either the path or the native object null, the constructor stops
            // before setting the Word type tag, leaving every field at the base's values.
            if (_strURL == null || _oNativeObject == null) return;

            DocumentType = DOCTYPE_MSO_WORD;
            try
            {
                // The native object must be a Word Document; any other type makes this cast throw,
                // and the catch only logs it, so no properties or bytes are loaded.
                var builtInProps = 
                    ((Microsoft.Office.Interop.Word.Document)_oNativeObject).BuiltInDocumentProperties;
                Type typeBuiltInProps = builtInProps.GetType();

                // Author
                object objDocProps = typeBuiltInProps.InvokeMember("Item",
                    System.Reflection.BindingFlags.GetProperty,
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyAuthor });
                Type typeDocProperty = objDocProps.GetType();
                Author = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Description
                objDocProps = typeBuiltInProps.InvokeMember("Item",
                    System.Reflection.BindingFlags.GetProperty,
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyComments });
                typeDocProperty = objDocProps.GetType();
                Description = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Keywords
                objDocProps = typeBuiltInProps.InvokeMember("Item",
                    System.Reflection.BindingFlags.GetProperty,
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyKeywords });
                typeDocProperty = objDocProps.GetType();
                Keywords = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Subject
                objDocProps = typeBuiltInProps.InvokeMember("Item",
                    System.Reflection.BindingFlags.GetProperty,
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertySubject });
                typeDocProperty = objDocProps.GetType();
                Theme = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Title
                objDocProps = typeBuiltInProps.InvokeMember("Item",
                    System.Reflection.BindingFlags.GetProperty,
                    null /* binder */, builtInProps, new object[] {
                        Microsoft.Office.Interop.Word.WdBuiltInProperty.wdPropertyTitle });
                typeDocProperty = objDocProps.GetType();
                Title = typeDocProperty.InvokeMember("Value",
                    System.Reflection.BindingFlags.GetProperty, null /* binder */,
                    objDocProps, null /* args */).ToString();

                // Unlike the path-only constructor, no document is opened or closed here; the
                // bytes are read inline with the same shared-access steps as UpdateBinary.
                NordeLor.Office.Log("Template path: " + _strURL);
                if (File.Exists(_strURL))
                {
                    NordeLor.Office.Log("Template path exists: " + _strURL);
                    // Word has the document open, so its writes are shared.
                    FileStream fBuffer = File.Open(_strURL, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    _baBinary = new byte[fBuffer.Length];
                    fBuffer.Read(_baBinary, 0, (int)fBuffer.Length);
                    fBuffer.Close();
                    NordeLor.Office.Log("Template file read successfully.");
                }
            }
            catch (Exception ex) { NordeLor.Office.LogError("MSOTemplateInfo.Ctr", ex); }
        }
    }
}
