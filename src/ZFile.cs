using System;
using System.IO;
class ZFile
{
    /// <summary>
    /// write data to new File
    /// </summary>
    /// <param name="data">string</param>
    /// <param name="pPath">Path</param>
	public static string SaveToFile(string data, string pPath)
	{
		StreamWriter objStreamWriter = new StreamWriter(pPath, false);//(Path, false):to clear
		objStreamWriter.Write(data);
		objStreamWriter.Close();
		objStreamWriter.Dispose();
		return pPath;
	}
	/// <summary>
	/// file to string
	/// </summary>
	public static string fileToString(string filePath)
	{
		// Lines are rejoined with \r\n whatever the file used, with no trailing break. A read
		// error is printed, and the text read so far is returned; a missing file gives "".
		string s = "";
		try
		{
			string line;
			using (StreamReader sr = new StreamReader(filePath))
			{
				int i = 0;
				while ((line = sr.ReadLine()) != null)
				{
					i++;
					if (i != 1)
						s += "\r\n";
					s = s + line;
				}
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("The file could not be read:");
			Console.WriteLine(e.Message);
		}
		return s;
	}
}
