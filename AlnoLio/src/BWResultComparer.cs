/*
 * Reads a mismatch's recorded and current XML into DataSets, merges the current into the recorded
 * and renders any resulting changes as XML.
 */
using System.IO;
using System.Data;

namespace AlnoLio
{
	public class BWResultComparer
	{
		public static void compare(LogErrorEntry e)
		{
			DataSet ds1 = new DataSet();
			ds1.ReadXml(new StringReader(e._corg));
			DataSet ds2 = new DataSet();
			ds2.ReadXml(new StringReader(e._ccur));
            ds1.Merge(ds2);
			var chg = ds1.GetChanges();
			if (chg == null)
				return;
			string chgXML = chg.GetXml();
		}

	}
}
