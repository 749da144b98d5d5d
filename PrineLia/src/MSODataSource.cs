/*
 * Manages a CSV text data source whose file path and name are both derived from a numeric id.
 * Create checks that both are set, and Close deletes the file.
 */
using System;
using System.IO;

namespace PrineLia
{
    public class MSODataSource : NordeLor.DataSource
    {
        /// <summary>
        /// A double quote and a semicolon, used to bracket and separate text values.
        /// </summary>
        public const String TEXT_VALUE_BRACKET = "\"";
        public const String TEXT_VALUE_DELIMITER = ";";

        public MSODataSource(){}

        /// <summary>
        /// The file name ends in .csv, and both values come from OfficeInfo for the given id.
        /// </summary>
        public MSODataSource(long lDSID)
            : base(lDSID)
        {
            URL = NordeLor.OfficeInfo.CreateTextDSFilename(lDSID, ".csv");
            Name = NordeLor.OfficeInfo.GetTextDSName(lDSID);
        }

        /// <summary>
        /// Writes no file. It only checks that URL and Name are non-empty and logs them, returning
        /// false if either is missing.
        /// </summary>
        public override Boolean Create()
        {
            if(URL == null || "".Equals(URL))
            {
                NordeLor.Office.Log("MSODataSource.Create; file path is null or empty.");
                return false;
            }
            if(Name == null || "".Equals(Name))
            {
                NordeLor.Office.Log("MSODataSource.Create; data source name is null or empty.");
                return false;
            }
            try
            {
                NordeLor.Office.Log("Data source name: " + Name);
                NordeLor.Office.Log("Data source url: " + URL);
            }
            catch(Exception e)
            {
                NordeLor.Office.LogError("MSODataSource.Create", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when there is no URL or no file to delete, and false only when deletion
        /// throws.
        /// </summary>
        public override Boolean Close()
        {
            try
            {
                if(URL != null && File.Exists(URL))
                {
                    File.Delete(URL);
                }
            }
            catch(Exception e)
            {
                NordeLor.Office.LogError("MSODataSource.Close; delete data source", e);
                return false;
            }
            return true;
        }
    }
}
