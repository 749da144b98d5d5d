/*
 * Describes an office installation (name, version, type, installed flag and open documents) and
 * does the file work around it. Search results are written either as numbered XML files or as a
 * semicolon-separated CSV data source, with paths built from Office.TempDir and the name parts
 * held in Office. Each instance tracks in hashtables which search ids already have files and which
 * document event listeners are registered. Refresh turns those listeners into the ActiveDoc array
 * that ToXml writes, while GetOfficeInfo and GetXmlString convert the whole object from and to
 * XML, logging errors and returning null.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace NordeLor
{
    public class OfficeInfo : BOXmlObject
    {
        public const String TEXT_VALUE_BRACKET = "\"";
        /// <summary>
        /// Field separator in the CSV written by PrepareDataSource.
        /// </summary>
        public const String TEXT_VALUE_DELIMITER = ";";
        public const int DOCTYPE_WORD = (int)DocType.TEXT;
        public const int DOCTYPE_EXCEL = (int)DocType.CALC;
        public const int DOCTYPE_POWERPOINT = (int)DocType.PRESENTATION;
        public const int DOCTYPE_PDF = (int)DocType.PDF;
        public const int DOCTYPE_MSO_WORD = (int)DocType.TEXT_MS;
        public const int DOCTYPE_MSO_EXCEL = (int)DocType.CALC_MS;
        public const int DOCTYPE_MSO_POWERPOINT = (int)DocType.PRESENTATION_MS;

        protected String _strName = "";
        protected String _strVersion = "";
        protected bool _bInstalled;
        protected bool _bCompatible;
        protected int _nOfficeType = (int)OfficeType.UNKNOWN;
        /// <summary>
        /// Null when there are no open documents; rebuilt by Refresh and by FromXml.
        /// </summary>
        protected ActiveDoc[] _activeDocs;

        /// <summary>
        /// Per instance, maps a search id to the number of the last SelResult file written for it.
        /// </summary>
        protected Hashtable _preparedSelResults = new Hashtable();
        /// <summary>
        /// Maps a tick-based id to its listener; filled by AddDocEventListener.
        /// </summary>
        protected Hashtable _docEventListeners = new Hashtable();
        /// <summary>
        /// Maps a search id to a marker value; the key's presence tells PrepareDataSource to append
        /// rows instead of starting a new file with a header.
        /// </summary>
        protected Hashtable _preparedDataSources = new Hashtable();

        //
        // ctors
        //
        public OfficeInfo()
            : this(default(OfficeInfo))
        {
        }

        //
        // virtual methods
        //
        public virtual String GetOfficeMode()
        {
            return "Unknown";
        }

        /// <summary>
        /// Copies the descriptive fields; the active-document array is shared, while the three
        /// hashtables start empty, so prepared files and listeners are not carried over.
        /// </summary>
        public OfficeInfo(OfficeInfo officeInfo)
        {
            if (officeInfo != null)
            {
                this.SetName(officeInfo.GetName());
                this.SetVersion(officeInfo.GetVersion());
                this.SetInstalled(officeInfo.IsInstalled());
                this.SetOfficeType(officeInfo.GetOfficeType());
                this.SetActiveDocs(officeInfo.GetActiveDocs());
            }
        }

        //
        // static utility methods
        //

        public static OfficeInfo GetOfficeInfo(Stream stream)
        {
            OfficeInfo result = null;
            try
            {
                BOXmlReader r = new BOXmlReader();
                // Only office-info and active-doc elements are mapped; the first parsed object
                // must be an OfficeInfo, or the cast fails into the catch and null is returned.
                r.Map("office-info", System.Type.GetType("NordeLor.OfficeInfo"));
                r.Map("active-doc", System.Type.GetType("NordeLor.ActiveDoc"));
                r.SetXML(r.ParseXML(stream, false));
                stream.Close();
                result = (OfficeInfo)r.GetObjects()[0];
            }
            catch (Exception e)
            {
                Office.LogError("OfficeInfo.GetOfficeInfo", e);
            }
            return result;
        }

        public String Xml
        {
            get
            {
                return GetXmlString();
            }
        }

        public String GetXmlString()
        {
            String result = null;
            try
            {
                BOXmlWriter w = new BOXmlWriter();
                // The same ISO-8859-1 encoding is used for writing and for decoding below, so
                // characters in that range survive the conversion; the default namespace is set
                // before ToXml writes any element.
                w.SetEncoding(System.Text.Encoding.GetEncoding("iso-8859-1"));
                w.SetDefaultNamespace("http://www.vendor.example/2001/product/ehtml");
                ToXml(w);
                MemoryStream memoryStream = new MemoryStream();
                w.ToXML(memoryStream);
                result = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(memoryStream.ToArray());
                memoryStream.Close();
            }
            catch (Exception e)
            {
                Office.LogError("OfficeInfo.GetXmlString", e);
            }
            return result;
        }

        /// <summary>
        /// Drops the characters * | % ? " \ / : and ; but keeps letters with umlauts.
        /// </summary>
        public static String FilenameNormalizeWithoutUmlauts(String filename)
        {
            if (filename == null)
            {
                return null;
            }
            return filename.Replace("*", "").Replace("|", "").Replace("%", "").Replace("?", "").Replace("\"", "").Replace("\\", "").Replace("/", "").Replace(":", "").Replace(";", "");
        }

        /// <summary>
        /// Removes the same characters as FilenameNormalizeWithoutUmlauts, then spells out umlauts
        /// and ß, e.g. "Größe: 1/2?" becomes "Groesse 12".
        /// </summary>
        public static String FilenameNormalize(String filename)
        {
            if (filename == null)
            {
                return null;
            }
            return filename.Replace("*", "").Replace("|", "").Replace("%", "").Replace("?", "").Replace("\"", "").Replace("\\", "").Replace("/", "").Replace(":", "").Replace(";", "").Replace("ö", "oe").Replace("ü", "ue").Replace("ä", "ae").Replace("Ö", "Oe").Replace("Ü", "Ue").Replace("Ä", "Ae").Replace("ß", "ss");
        }

        public static String CreateSelFilename(long lSRID, int nFileNo)
        {
            // Example: TempDir "C:/tmp", lSRID 42, nFileNo 3 gives "C:\tmp\SelResult42_3.xml". Double
            // quotes are removed from the whole path.
            return (Office.TempDir + "/" + Office._strSelResultPrefix + lSRID + "_" + nFileNo + Office._strSelResultSuffix).Replace('/', System.IO.Path.DirectorySeparatorChar).Replace("\"", "");
        }

        public static String CreateTextDSFilename(long lDSID)
        {
            return CreateTextDSFilename(lDSID, Office._strTextDSSuffix);
        }

        /// <summary>
        /// Example: TempDir "C:/tmp", id 7 and suffix ".csv" give C:\tmp\DataSource7.csv on
        /// Windows; double quotes are removed from the whole path.
        /// </summary>
        public static String CreateTextDSFilename(long lDSID, String suffix)
        {
            return (Office.TempDir + "/" + Office._strTextDSPrefix + lDSID + suffix).Replace('/', System.IO.Path.DirectorySeparatorChar).Replace("\"", "");
        }

        public static String GetTextDSDir()
        {
            return Office.TempDir;
        }

        /// <summary>
        /// Base name without directory or suffix, e.g. DataSource7 for id 7, matching the file name
        /// from CreateTextDSFilename.
        /// </summary>
        public static String GetTextDSName(long lDSID)
        {
            return (Office._strTextDSPrefix + lDSID);
        }

        /// <summary>
        /// Writes or extends the CSV data source for the table's search id: the first call creates
        /// the file with a header row, later calls append only data rows. Each line holds the row's
        /// values followed by the values of all user variables, so those repeat on every row.
        /// Example: columns A and B, one user variable U with value x, and a row 1,2 give the lines
        /// "A";"B";"U" and "1";"2";"x". Any error is logged and false is returned.
        /// </summary>
        public bool PrepareDataSource(XMLTable xmlTable)
        {
            long searchID = xmlTable.GetSearchID();
            bool bAdded = false;
            // The id is registered before anything is written, so a later call for it appends even
            // when this one fails.
            if (!(_preparedDataSources.ContainsKey(searchID)))
            {
                _preparedDataSources.Add(searchID, 0);
            }
            else
            {
                bAdded = true;
            }
            String strTextDSFilename = CreateTextDSFilename(searchID);
            MetaDescr meta = xmlTable.GetMeta();
            ContentDescr content = xmlTable.GetContent();
            UserVariable[] userVariables = xmlTable.GetUserVariables();
            SelVariable[] selVariables = xmlTable.GetSelVariables();
            FileStream f = null;
            try
            {
                // Create replaces any older file of the same name; Append keeps the earlier rows.
                f = new System.IO.FileStream(strTextDSFilename, (bAdded ? System.IO.FileMode.Append : System.IO.FileMode.Create));
                // GetBytes emits no byte-order mark, so chunks written one after another join
                // without stray bytes.
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
                byte[] bytes = null;
                if (!(bAdded))
                {
                    ColumnDescr[] columns = meta.GetColumns();
                    // When selection variables are supplied, their names replace the meta column
                    // names in the header, and their count sets the header width.
                    int nColumns = (selVariables == null ? columns.Length : selVariables.Length);
                    for (int i = 0; i < nColumns; i++)
                    {
                        String strName = (selVariables == null ? columns[i].GetName() : selVariables[i].GetName());
                        // Quotes in the header are doubled for CSV, and dots are removed, likely
                        // for merge-field naming. Data values below have their quotes doubled too.
                        strName = strName.Replace("\"", "\"\"");
                        strName = strName.Replace(".", "");
                        bytes = enc.GetBytes("\"" + strName + "\"");
                        f.Write(bytes, 0, bytes.Length);
                        // The last column ends the line only when no user variables follow;
                        // otherwise a delimiter leads on to their names.
                        if (i < nColumns - 1)
                        {
                            bytes = enc.GetBytes(TEXT_VALUE_DELIMITER);
                            f.Write(bytes, 0, bytes.Length);
                        }
                        else if (userVariables == null || userVariables.Length == 0)
                        {
                            bytes = enc.GetBytes("\r\n");
                            f.Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            bytes = enc.GetBytes(TEXT_VALUE_DELIMITER);
                            f.Write(bytes, 0, bytes.Length);
                        }
                    }
                    if (userVariables != null && userVariables.Length > 0)
                    {
                        int nUserVariables = userVariables.Length;
                        for (int i = 0; i < nUserVariables; i++)
                        {
                            String strName = userVariables[i].GetName();
                            strName = strName.Replace("\"", "\"\"");
                            strName = strName.Replace(".", "");
                            bytes = enc.GetBytes("\"" + strName + "\"");
                            f.Write(bytes, 0, bytes.Length);
                            if (i < nUserVariables - 1)
                            {
                                bytes = enc.GetBytes(TEXT_VALUE_DELIMITER);
                                f.Write(bytes, 0, bytes.Length);
                            }
                            else
                            {
                                bytes = enc.GetBytes("\r\n");
                                f.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                }
                // Data rows are written on every call; each row's own value count decides its
                // width, not the header.
                RowDescr[] rows = content.GetRows();
                foreach (RowDescr rd in rows)
                {
                    ValueDescr[] values = rd.GetValues();
                    for (int j = 0; j < values.Length; j++)
                    {
                        // Quotes inside a value are doubled so that '"' or ';' keep the columns
                        // intact for the mail-merge reader.
                        bytes = enc.GetBytes("\"" + ("" + values[j].GetVal()).Replace("\"", "\"\"") + "\"");
                        f.Write(bytes, 0, bytes.Length);
                        if (j < values.Length - 1)
                        {
                            bytes = enc.GetBytes(TEXT_VALUE_DELIMITER);
                            f.Write(bytes, 0, bytes.Length);
                        }
                        else if (userVariables == null || userVariables.Length == 0)
                        {
                            bytes = enc.GetBytes("\r\n");
                            f.Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            bytes = enc.GetBytes(TEXT_VALUE_DELIMITER);
                            f.Write(bytes, 0, bytes.Length);
                        }
                    }
                    if (userVariables != null && userVariables.Length > 0)
                    {
                        int nUserVariables = userVariables.Length;
                        for (int i = 0; i < nUserVariables; i++)
                        {
                            // The user variable values are the same for every row written in this
                            // call.
                            bytes = enc.GetBytes("\"" + ("" + userVariables[i].GetValue()).Replace("\"", "\"\"") + "\"");
                            f.Write(bytes, 0, bytes.Length);
                            if (i < nUserVariables - 1)
                            {
                                bytes = enc.GetBytes(TEXT_VALUE_DELIMITER);
                                f.Write(bytes, 0, bytes.Length);
                            }
                            else
                            {
                                bytes = enc.GetBytes("\r\n");
                                f.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Office.LogError("OfficeInfo.PrepareDataSource", e);
                return false;
            }
            finally
            {
                // The stream is closed on success and failure alike; an error while closing is
                // logged and does not change the result.
                if (f != null)
                {
                    try
                    {
                        f.Close();
                    }
                    catch (Exception e)
                    {
                        Office.LogError("OfficeInfo.PrepareDataSource", e);
                    }
                }
            }
        }

        /// <summary>
        /// Forgets the id and deletes its CSV file; an unknown id is only logged. Returns false
        /// only when removal or deletion throws.
        /// </summary>
        public bool RemoveDataSource(long lSRID)
        {
            try
            {
                if (_preparedDataSources.ContainsKey(lSRID))
                {
                    _preparedDataSources.Remove(lSRID);
                    String strTextDSFilename = CreateTextDSFilename(lSRID);
                    if (System.IO.File.Exists(strTextDSFilename))
                    {
                        System.IO.File.Delete(strTextDSFilename);
                    }
                    return true;
                }
                else
                {
                    Office.Log("OfficeInfo.RemoveDataSource; data source not found: " + lSRID);
                    return true;
                }
            }
            catch (Exception e)
            {
                Office.LogError("OfficeInfo.RemoveDataSource", e);
                return false;
            }
        }

        /// <summary>
        /// Writes the table as XML to a new numbered file on each call: the first call for a search
        /// id uses number 0 and each later call the next one, e.g. the third call for id 42 writes
        /// SelResult42_2.xml. The counter advances before writing, so a failed write still uses up
        /// its number.
        /// </summary>
        public bool PrepareSelResult(XMLTable xmlTable)
        {
            int n = 0;
            long searchID = xmlTable.GetSearchID();
            if (!(_preparedSelResults.ContainsKey(searchID)))
            {
                _preparedSelResults.Add(searchID, n);
            }
            else
            {
                n = (int)_preparedSelResults[searchID] + 1;
                _preparedSelResults[searchID] = n;
            }
            String strSelResultFilename = CreateSelFilename(searchID, n);
            try
            {
                BOXmlWriter w = new BOXmlWriter();
                w.SetEncoding(System.Text.Encoding.GetEncoding("iso-8859-1"));
                xmlTable.ToXml(w);
                FileStream f = new System.IO.FileStream(strSelResultFilename, FileMode.Create);
                w.ToXML(f);
                f.Close();
            }
            catch (Exception e)
            {
                Office.LogError("PrepareSelResult.GetOfficeInfo", e);
                return false;
            }
            return true;
        }

        public void AddDocEventListener(DocEventListener docEventListener)
        {
            if (docEventListener != null)
            {
                // The tick count is the key. A key already in use is moved on to the next free
                // value.
                long currentTicks = DateTime.Now.Ticks;
                while (_docEventListeners.ContainsKey(currentTicks))
                {
                    currentTicks++;
                }
                // The listener is given its key, which RemoveDocEventListener later uses to find
                // it.
                docEventListener.SetID(currentTicks);
                _docEventListeners.Add(currentTicks, docEventListener);
            }
        }

        public void RemoveDocEventListener(DocEventListener docEventListener)
        {
            if (docEventListener != null)
            {
                _docEventListeners.Remove(docEventListener.GetID());
            }
        }

        /// <summary>
        /// Finds the listener by the document's SearchID, so this has effect only when that value
        /// equals a key assigned by AddDocEventListener; a missing key gives null from the
        /// Hashtable and nothing happens.
        /// </summary>
        public void PutNewDocID(DocumentInfo docInfo)
        {
            Object o = _docEventListeners[docInfo.SearchID];
            if (o != null)
            {
                ((DocEventListener)o).SetDocID(docInfo.DocID);
            }
        }

        /// <summary>
        /// Same lookup as PutNewDocID, passing the template's DocID to the listener.
        /// </summary>
        public void PutNewTplID(TemplateInfo tplInfo)
        {
            Object o = _docEventListeners[tplInfo.SearchID];
            if (o != null)
            {
                ((DocEventListener)o).SetDocID(tplInfo.DocID);
            }
        }

        //
        // getter/setter methods
        //

        public virtual String GetName()
        {
            return _strName;
        }

        public virtual void SetName(String strName)
        {
            _strName = strName;
        }

        public virtual String GetVersion()
        {
            return _strVersion;
        }

        public virtual void SetVersion(String strVersion)
        {
            _strVersion = strVersion;
        }

        public virtual int GetOfficeType()
        {
            return _nOfficeType;
        }

        public virtual void SetOfficeType(int nOfficeType)
        {
            _nOfficeType = nOfficeType;
        }

        public virtual bool IsInstalled()
        {
            return _bInstalled;
        }

        public virtual void SetInstalled(bool bInstalled)
        {
            _bInstalled = bInstalled;
        }

        /// <summary>
        /// Rebuilds the active documents from the registered listeners, one ActiveDoc per listener
        /// with its title and type 0, in the Hashtable's unspecified order. Leaves null when no
        /// listener exists and returns this so calls can be chained.
        /// </summary>
        public virtual OfficeInfo Refresh()
        {
            List<ActiveDoc> l = new List<ActiveDoc>();
            foreach (DictionaryEntry deDocEventListener in _docEventListeners)
            {
                DocEventListener docEventListener = (DocEventListener)(deDocEventListener.Value);
                if (docEventListener != null)
                {
                    ActiveDoc ad = new ActiveDoc();
                    ad.SetTitle(docEventListener.GetTitle());
                    ad.SetAType(0);
                    l.Add(ad);
                }
            }
            int c = l.Count;
            if (c == 0)
            {
                _activeDocs = null;
            }
            else
            {
                _activeDocs = new ActiveDoc[c];
                for (int i = 0; i < c; i++)
                {
                    _activeDocs[i] = l[i];
                }
            }
            return this;
        }

        public virtual ActiveDoc[] GetActiveDocs()
        {
            return _activeDocs;
        }

        public virtual void SetActiveDocs(ActiveDoc[] activeDocs)
        {
            _activeDocs = activeDocs;
        }

        /// <summary>
        /// Returns null here; subclasses may override this and the other virtual members.
        /// </summary>
        public virtual AppInfo GetApplication(int nAppType)
        {
            return null;
        }

        //
        // XML methods
        //
        public void FromXml(BOXmlInput inp)
        {
            _strName = inp.GetString("name");
            _strVersion = inp.GetString("version");
            _nOfficeType = inp.GetInt("office-type");
            _bInstalled = inp.GetBoolean("installed");
            // Only ActiveDoc children are kept, in document order; without any, _activeDocs
            // becomes null, and when objects is null it keeps its old value.
            List<BOXmlObject> objects = inp.GetObjects();
            if (objects != null)
            {
                List<ActiveDoc> adListObjects = new List<ActiveDoc>();
                for (int i = 0; i < objects.Count; i++)
                {
                    BOXmlObject boxmlObject = objects[i];
                    if (boxmlObject is ActiveDoc)
                    {
                        adListObjects.Add((ActiveDoc)boxmlObject);
                    }
                }
                _activeDocs = null;
                int nADItems = adListObjects.Count;
                if (nADItems > 0)
                {
                    _activeDocs = new ActiveDoc[nADItems];
                    for (int i = 0; i < nADItems; i++)
                    {
                        _activeDocs[i] = adListObjects[i];
                    }
                }
            }
        }

        public void ToXml(BOXmlOutput outp)
        {
            outp.BeginElement("office-info");
            outp.SetAttr("name", _strName);
            outp.SetAttr("version", _strVersion);
            outp.SetAttr("office-type", _nOfficeType);
            outp.SetAttr("installed", _bInstalled);
            if (_activeDocs != null)
            {
                foreach (ActiveDoc ad in _activeDocs)
                {
                    ad.ToXml(outp);
                }
            }
            outp.EndElement();
        }
    }
}
