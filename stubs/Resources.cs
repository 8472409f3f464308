// Stand-in of the Welririx host: the string table, read from the strings file
// (Strings.txt, one "key=text" a line) beside the program.
namespace Welririx.Resources
{
	using System.Collections.Generic;
	using System.IO;

	public class StringTable
	{
		private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		public StringTable(string path)
		{
			foreach (string line in File.ReadAllLines(path))
			{
				int equals = line.IndexOf('=');
				if (equals > 0)
					texts[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
			}
		}

		/// <summary>
		/// The text of the key formatted with the arguments; the key itself where it has no text.
		/// </summary>
		public string LoadLocalString(string key, params object[] args)
		{
			string text;
			if (!texts.TryGetValue(key, out text))
				text = key;
			return string.Format(text, args);
		}
	}
}
