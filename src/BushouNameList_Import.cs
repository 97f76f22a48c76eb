using System.IO;
using System.Text;

internal partial class BushouNameList_Importer
{
	//! Name list in the working folder: one full name a line, in the system's default encoding
	private static string strBushouNameListFile = "BushouNameList.txt";

	private void BushouNameList_Import()
	{
		// Without the file the list stays empty and labels show numbers only.
		if (File.Exists(strBushouNameListFile))
		{
			lstStrFullName.AddRange(File.ReadAllLines(strBushouNameListFile, Encoding.Default));
		}
	}
}
