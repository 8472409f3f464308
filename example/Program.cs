// The start: does the host's part. Opens the Journal Setup screen for a user on the
// stand-in database, then reads actions from standard input, one a line, and prints
// what the browser shows after each.
namespace Welririx.Example
{
	using System;
	using Welririx.Core;
	using Welririx.Core.AccessControl;
	using Welririx.UI.Web.FormFramework;

	public static class Program
	{
		public static void Main(string[] args)
		{
			if (args.Length > 0)
				ServerApplication.LoadDatabase(args[0]);
			Desktop desktop = new Desktop(new User(1001));
			desktop.Open("Welririx.Billing.ManageJournalSetupApplet");
			int shown = Print(desktop, 0);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				Console.WriteLine("> " + line);
				desktop.Execute(line);
				shown = Print(desktop, shown);
			}
		}

		private static int Print(Desktop desktop, int shown)
		{
			for (; shown < desktop.Lines.Count; shown++)
				Console.WriteLine("  " + desktop.Lines[shown]);
			return shown;
		}
	}
}
