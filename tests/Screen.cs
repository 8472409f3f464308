using System;
using System.Collections.Generic;
using System.IO;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.FormFramework;
using Xunit;

// The tests share the host's one database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Billing.Tests
{
	/// <summary>
	/// The Journal Setup screen opened for a user on a fresh copy of the stand-in database.
	/// </summary>
	public abstract class Screen
	{
		protected readonly Desktop Desktop;

		protected Screen()
		{
			ServerApplication.LoadDatabase(Path.Combine(AppContext.BaseDirectory, "Database.xml"));
			Desktop = new Desktop(new User(1001));
			Desktop.Open("Welririx.Billing.ManageJournalSetupApplet");
		}

		/// <summary>
		/// Runs the actions and gives the lines that they show.
		/// </summary>
		protected List<string> Run(params string[] actions)
		{
			int shown = Desktop.Lines.Count;
			foreach (string action in actions)
				Desktop.Execute(action);
			return Desktop.Lines.GetRange(shown, Desktop.Lines.Count - shown);
		}

		protected static string Stored(string table, int row, string column)
		{
			return Converter.CastToString(ServerApplication.Database.Tables[table].Rows[row][column]);
		}
	}
}
