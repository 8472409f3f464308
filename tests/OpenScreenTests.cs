/*
 * Checks everything shown when the journal setup screen opens, in order, and the stored run setup
 * row.
 */
using Xunit;

namespace Welririx.Billing.Tests
{
	public class OpenScreenTests : Screen
	{
		[Fact]
		public void OpeningShowsTitleTreeSaveDisabledAndActionMenu()
		{
			// Each group is a root node with its transaction types under it, each type carrying a
			// Modify menu.
			Assert.Equal(new string[]
			{
				"page: ManageJournalSetup.aspx",
				"tab title: Journal Entry",
				"trTransGroupsTree root: 0_Deposit_0 \"Deposit\"",
				"trTransGroupsTree under 0_Deposit_0: 1_Deposit_Payment \"Payment\" menu: Modify -> OnClickNodeModify",
				"trTransGroupsTree under 0_Deposit_0: 2_Deposit_Refund \"Refund\" menu: Modify -> OnClickNodeModify",
				"trTransGroupsTree root: 0_Account_0 \"Account\"",
				"trTransGroupsTree under 0_Account_0: 3_Account_Charge \"Charge\" menu: Modify -> OnClickNodeModify",
				"trTransGroupsTree under 0_Account_0: 4_Account_Payment \"Payment\" menu: Modify -> OnClickNodeModify",
				"NavTop: Action button at 0",
				"NavTop_Action menu: Update Journals Now -> OnUpdateJournals",
				"btnSave disabled",
			}, Desktop.Lines);
			// The run setup row has key 1000 and its flag False, which is why the menu offers
			// Update Journals Now and not Disable.
			Assert.Equal("1000", Stored("JournalRunSetup", 0, "JournalRunSetupKey"));
			Assert.Equal("False", Stored("JournalRunSetup", 0, "IsJournalsEnabled"));
		}
	}
}
