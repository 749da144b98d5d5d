/*
 * Keeps a config document as one XML entry inside a password-protected zip archive. On load it is
 * read back from the primary directory or an alternate one, and on save it is written to the same
 * place. When the IO service proxy is installed and an alternate directory is set, both reading
 * and writing use only the alternate directory through that proxy. Otherwise the primary directory
 * is used, and loading falls back to the alternate directory if no file is there.
 */
using System;
using System.IO;
using System.Xml;

using ICSharpCode.SharpZipLib.Zip;

namespace AlnoLio
{
    public class BWXmlCryptedConfig : BWXmlConfigBase
    {
        private const String PWD_ARC = "<config-archive-password>";
        private String _dir;
        private String _altDir;
        private String _cfgName;
        private String _fName;

        #region Con- and Destructors

        /// <summary>
        /// The archive file gets the ".bca" suffix and the entry inside it the ".config" suffix.
        /// The constructor loads at once, so the document is usable right after construction.
        /// </summary>
        public BWXmlCryptedConfig(String dir, String name, String altDir)
        {
            _dir = dir;
            _altDir = altDir;
            _cfgName = name + ".config";
            _fName = name + ".bca";
            this.load();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the document as the single named entry at compression level 3. Closing the zip
        /// stream also closes s.
        /// </summary>
        public void crypt(Stream s)
        {
            ZipOutputStream o = new ZipOutputStream(s);
            o.Password = PWD_ARC;
            o.SetLevel(3);
            o.PutNextEntry(new ZipEntry(_cfgName));
            XMLUtils.saveTo(_doc, o);
            o.Finish();
            o.Close();
        }

        /// <summary>
        /// Scans entries for the one named after this config and loads it into _doc. A wrong
        /// password or a damaged archive throws inside the loop; the exception is swallowed and
        /// null is returned, the same result as when no entry matches.
        /// </summary>
        public XmlDocument decrypt(FileStream s)
        {
            ZipInputStream sm = new ZipInputStream(s);
            sm.Password = PWD_ARC;
            try
            {
                for (ZipEntry entry = sm.GetNextEntry(); entry != null; entry = sm.GetNextEntry())
                {
                    if (entry.Name.Equals(_cfgName))
                        return XMLUtils.loadFrom(_doc, sm);
                    sm.CloseEntry();
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Returns true whenever the file exists, even if decrypting it failed. initDoc runs on
        /// both paths, so the document is initialised either way.
        /// </summary>
        public override bool load()
        {
            String fn = null;
            if (BWIOServiceProxy.IsInstalled && !String.IsNullOrEmpty(_altDir))
                fn = Path.Combine(_altDir, _fName);
            else
            {
                fn = Path.Combine(_dir, _fName);
                if (!File.Exists(fn) && !String.IsNullOrEmpty(_altDir))
                    fn = Path.Combine(_altDir, _fName);
            }

            if (File.Exists(fn))
            {
                using (FileStream fr = File.Open(fn, FileMode.Open, FileAccess.Read))
                {
                    decrypt(fr);
                    initDoc();
                }
                return true;
            }
            else
            {
                initDoc();
                return false;
            }
        }

        /// <summary>
        /// Serialises into memory first, so no file is touched if the archive step throws. The
        /// direct write replaces the file in the primary directory only. It never falls back to the
        /// alternate directory that load may have read from.
        /// </summary>
        public override bool save()
        {
            Byte[] buffer = null;
            using (MemoryStream ms = new MemoryStream())
            {
                crypt(ms);
                buffer = ms.GetBuffer();
            }
            if (buffer == null)
                return false;

            if (BWIOServiceProxy.IsInstalled && !String.IsNullOrEmpty(_altDir))
                BWIOServiceProxy.Default.writeFile(System.IO.Path.Combine(_altDir, _fName), buffer);
            else
            {
                using (FileStream fw = File.Open(Path.Combine(_dir, _fName), FileMode.Create, FileAccess.ReadWrite))
                {
                    fw.Write(buffer, 0, buffer.Length);
                    fw.Flush();
                    fw.Close();
                }
            }

            return true;
        }
        #endregion
    }// eoc
}
