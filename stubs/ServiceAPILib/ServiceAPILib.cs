// Stand-in for the ServiceAPILib COM library: the log helper, writing a real log file, and the Senselock
// licence dongle, which is not here: its stand-in always refuses.
using System;
using System.IO;

namespace ServiceAPILib
{
	public enum LogStringType { LogUser, StringFatalError }

	public interface ILogHelper
	{
		void AddMessage(LogStringType type, string text);
		void PostString(LogStringType type, string text);
		void WriteToFile(string fileName, byte[] data);
	}

	public interface CoLogHelper : ILogHelper { }

	public class CoLogHelperClass : CoLogHelper
	{
		/// <summary>The folder of the log file and of the files written with it.</summary>
		public static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ML2Mini");

		public static string LogFile { get { return Path.Combine(Folder, "ML2Mini.log"); } }

		public void AddMessage(LogStringType type, string text)
		{
			Directory.CreateDirectory(Folder);
			File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, type, text, Environment.NewLine));
		}

		public void PostString(LogStringType type, string text) { AddMessage(type, text); }

		/// <summary>Keeps a copy of the data of the file named beside the log.</summary>
		public void WriteToFile(string fileName, byte[] data)
		{
			string copy = Path.Combine(Folder, Path.GetFileName(fileName));
			Directory.CreateDirectory(Folder);
			File.WriteAllBytes(copy, data ?? new byte[0]);
			AddMessage(LogStringType.LogUser, copy);
		}
	}

	/// <summary>The licence dongle: not here, so it refuses every licence.</summary>
	public class CoSenselockUtilityClass
	{
		public bool Open(object productCode) { return false; }
		public bool CheckLicense(object licenseIndex) { return false; }
		public void Close() { }
	}
}
