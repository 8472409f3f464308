/*
 * Checks the journal run entries of the setup screen's Action menu: scheduling a run now, enabling
 * and disabling runtime journals, and the refusals that come before any run is stored. In the
 * seeded data row 1 has no credit formula, and CompleteSetups fills it so that both rules pass
 * their check. Scheduling asks with a YesNo box and stores one JournalRun row on Yes. ReopenedMenu
 * shows which menu entry the stored enabled flag leads to.
 */
using System;
using System.Globalization;
using Welririx.Core;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class JournalRunTests : Screen
	{
		private const string Menu = "NavTop_Action menu: ";

		private static void CompleteSetups()
		{
			// Key 13 gives row 1 the credit formula it lacks; without it both rules refuse, as
			// IncompleteSetupIsRefusedByBothRules shows.
			ServerApplication.Database.Tables["JournalSetup"].Rows[1]["CreditFormulaKey"] = "13";
		}

		private string ReopenedMenu()
		{
			// Closing and reopening the screen rebuilds the menu from the stored flag, and the
			// menu line comes second from the end, just before the Save button's line.
			Run("fire OnCloseRule", "open Welririx.Billing.ManageJournalSetupApplet");
			return Desktop.Lines[Desktop.Lines.Count - 2];
		}

		[Fact]
		public void UpdateJournalsNowSchedulesOneRunWithBatchSettingsAndOpensViewer()
		{
			CompleteSetups();
			Assert.Equal(new string[] { "message box YesNo: Schedule a journal run now to update the journals?", "answer: Yes" }, Run("fire OnUpdateJournals", "answer Yes").GetRange(0, 2));
			// StartingDate is read back in invariant culture, and the message names a start 1.5
			// minutes after it: a stored 10:00:00 gives 10:01:30.
			DateTime start = DateTime.Parse(Stored("JournalRun", 0, "StartingDate"), CultureInfo.InvariantCulture);
			Assert.Equal(new string[]
			{
				"message box OK: The journal run was scheduled and starts at " + start.AddMinutes(1.5) + ".",
				"modal window 600x400 \"Journal Run 1 starting " + start + "\": JournalRunInfoviewer.aspx",
			}, Desktop.Lines.GetRange(Desktop.Lines.Count - 2, 2));
			Assert.Equal(1, ServerApplication.Database.Tables["JournalRun"].Rows.Count);
			// The batch task fields of the stored run, checked together as one joined string.
			Assert.Equal("1001 2 CreateJournalRun 1 Welririx.Billing.JournalRun 250 Once", string.Join(" ", Stored("JournalRun", 0, "InitiatedBy"), Stored("JournalRun", 0, "ServerKey"),
				Stored("JournalRun", 0, "TaskName"), Stored("JournalRun", 0, "TaskType"), Stored("JournalRun", 0, "TaskMoniker"), Stored("JournalRun", 0, "CommitNumber"), Stored("JournalRun", 0, "ScheduleType")));
			// Updating now schedules a run but leaves runtime journals off.
			Assert.Equal("False", Stored("JournalRunSetup", 0, "IsJournalsEnabled"));
		}

		[Fact]
		public void EnableJournalsSchedulesRunAndEnablesThem()
		{
			CompleteSetups();
			Assert.Equal("message box YesNo: Enable runtime journals and schedule a journal run now?", Run("fire OnEnableJournals", "answer Yes")[0]);
			Assert.Equal(1, ServerApplication.Database.Tables["JournalRun"].Rows.Count);
			Assert.Equal("True", Stored("JournalRunSetup", 0, "IsJournalsEnabled"));
			Run("fire OnCloseRule");
			// With the flag True, the menu offers Disable Runtime Journals in place of Update
			// Journals Now.
			Assert.Equal(Menu + "Disable Runtime Journals -> OnDisableJournals", ReopenedMenu());
		}

		[Fact]
		public void DisableRuntimeJournalsClearsTheStoredFlag()
		{
			// The flag is set before the screen reopens, so the first menu already offers Disable.
			ServerApplication.Database.Tables["JournalRunSetup"].Rows[0]["IsJournalsEnabled"] = "True";
			Assert.Equal(Menu + "Disable Runtime Journals -> OnDisableJournals", ReopenedMenu());
			// Disabling asks nothing and shows no line.
			Assert.Empty(Run("fire OnDisableJournals"));
			Assert.Equal("False", Stored("JournalRunSetup", 0, "IsJournalsEnabled"));
			Assert.Equal(Menu + "Update Journals Now -> OnUpdateJournals", ReopenedMenu());
		}

		[Fact]
		public void IncompleteSetupIsRefusedByBothRules()
		{
			// Without CompleteSetups each rule stops at its own message box, before any
			// confirmation is asked.
			Assert.Equal(new string[]
			{
				"message box OK: Journals cannot be updated: every journal setup needs a debit and a credit budget number formula.",
				"message box OK: Journals cannot be enabled: every journal setup needs a debit and a credit budget number formula.",
			}, Run("fire OnUpdateJournals", "fire OnEnableJournals"));
		}

		[Fact]
		public void AnswerNoOrMissingBatchSettingsScheduleNothing()
		{
			CompleteSetups();
			// Answering No schedules no run.
			Run("fire OnEnableJournals", "answer No");
			Assert.Equal(0, BusinessComponent.Table("JournalRun").Rows.Count);

			// With the batch manager's settings table gone, the Yes fails. GetRange(2, 2) skips
			// the question and the answer to reach the error box and the failed line.
			ServerApplication.Database.Tables.Remove("CreateJournalRunInputs");
			Assert.Equal(new string[]
			{
				"message box OK: The journal run could not be scheduled: the batch manager's task settings are invalid.",
				"failed: The batch manager has no settings CreateJournalRunInputs",
			}, Run("fire OnEnableJournals", "answer Yes").GetRange(2, 2));
			Assert.Equal(0, BusinessComponent.Table("JournalRun").Rows.Count);
			// The failed schedule also leaves the flag False, so journals are not enabled without
			// a run.
			Assert.Equal("False", Stored("JournalRunSetup", 0, "IsJournalsEnabled"));
		}
	}
}
