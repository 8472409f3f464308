/*
 * Checks the journal setup screen's tree, detail view and Save: which view and formula names a
 * node shows, when Save and the formula boxes are enabled, how typed names are stored as keys, and
 * the unsaved-change prompt before leaving a node or closing. The formula boxes show names while
 * the store holds keys, 11 to 13 for the deposit setups. Save turns each typed name back into its
 * key and refuses a name it cannot find.
 */
using Welririx.UI.Web;
using Xunit;

namespace Welririx.Billing.Tests
{
	public class JournalSetupTests : Screen
	{
		/// <summary>
		/// The lines shown for the deposit payment setup, with keys 11 and 12, once the view is
		/// swapped into the uccDetailInfo placeholder, whose name prefixes the box ids.
		/// </summary>
		private static readonly string[] ShowPayment =
		{
			"uccDetailInfo: JournalSetupTransTypeBdgtNumbers.ascx",
			"uccDetailInfo_ebDebitBudgetNo = DepositCash",
			"uccDetailInfo_ebCreditBudgetNo = DepositLiability",
			"uccDetailInfo_ebTranGroupType = DEPOSIT - PAYMENT",
		};

		/// <summary>
		/// A Save whose debit name is known and credit name is not leaves the debit formula
		/// changed and unsaved.
		/// </summary>
		private void LeaveUnsavedChange()
		{
			// DepositRefund is key 13 and Nope matches no formula, so the save is refused while
			// the debit change stays in the component.
			Run("set trTransGroupsTree 1_Deposit_Payment", "fire OnSelectNode", "fire OnClickNodeModify", "set ebDebitBudgetNo DepositRefund", "set ebCreditBudgetNo Nope", "fire DefaultSaveRule");
		}

		[Fact]
		public void SelectingTypeNodeShowsItsSetupAndDesignatorNodeTheBlankView()
		{
			Assert.Equal(new string[] { ShowPayment[0], ShowPayment[1], ShowPayment[2], ShowPayment[3], "btnSave disabled" },
				Run("set trTransGroupsTree 1_Deposit_Payment", "fire OnSelectNode"));
			// Root nodes, with ids starting 0_, show the blank view instead of a setup.
			Assert.Equal(new string[] { "uccDetailInfo: JournalSetupBlank.ascx", "btnSave disabled" },
				Run("set trTransGroupsTree 0_Deposit_0", "fire OnSelectNode"));
			// Only showing setups never marks the component dirty.
			Assert.False(Desktop.Active.CompList.GetByID("JournalSetup").IsDirty());
		}

		[Fact]
		public void UnsavedChangeAsksFirstNoReselectsShownNodeYesShowsNewOne()
		{
			LeaveUnsavedChange();
			string warning = "message box YesNo: There are unsaved changes. Continue without saving them?";
			// With a change unsaved, choosing another node only asks, and nothing else is shown
			// yet.
			Assert.Equal(new string[] { warning }, Run("set trTransGroupsTree 3_Account_Charge", "fire OnSelectNode"));
			// No keeps the change, leaves Save enabled and puts the tree back on the node still
			// shown.
			Assert.Equal(new string[] { "answer: No", "btnSave enabled", "trTransGroupsTree select 1_Deposit_Payment", "trTransGroupsTree focus 1_Deposit_Payment" },
				Run("answer No"));
			// Firing OnSelectNode again asks again; Yes drops the change and shows the account
			// charge setup, keys 21 and 22, in the same view file.
			Assert.Equal(new string[] { warning, "answer: Yes", ShowPayment[0], "uccDetailInfo_ebDebitBudgetNo = AccountReceivable", "uccDetailInfo_ebCreditBudgetNo = AccountRevenue", "uccDetailInfo_ebTranGroupType = ACCOUNT - CHARGE" },
				Run("fire OnSelectNode", "answer Yes"));
		}

		[Fact]
		public void ModifyShowsNodeAndEnablesSaveAndFormulaFields()
		{
			// Modify, unlike a plain selection, enables Save and both formula boxes.
			Assert.Equal(new string[] { ShowPayment[0], ShowPayment[1], ShowPayment[2], ShowPayment[3], "btnSave enabled", "uccDetailInfo_ebDebitBudgetNo enabled = True", "uccDetailInfo_ebCreditBudgetNo enabled = True" },
				Run("set trTransGroupsTree 1_Deposit_Payment", "fire OnClickNodeModify"));
		}

		[Fact]
		public void SaveStoresTypedFormulasAndBlankAsKeyOne()
		{
			// GetRange(9, 3) skips the modify and typing lines to reach the save's own lines: both
			// boxes and Save disabled again.
			Assert.Equal(new string[] { "uccDetailInfo_ebDebitBudgetNo enabled = False", "uccDetailInfo_ebCreditBudgetNo enabled = False", "btnSave disabled" },
				Run("set trTransGroupsTree 1_Deposit_Payment", "fire OnClickNodeModify", "set ebDebitBudgetNo", "set ebCreditBudgetNo DepositRefund", "fire DefaultSaveRule").GetRange(9, 3));
			// A blank box is stored as key 1, not left empty.
			Assert.Equal("1", Stored("JournalSetup", 0, "DebitFormulaKey"));
			Assert.Equal("13", Stored("JournalSetup", 0, "CreditFormulaKey"));
			// Showing the node again turns the stored key 13 back into its name.
			Assert.Contains("uccDetailInfo_ebCreditBudgetNo = DepositRefund", Run("fire OnSelectNode"));
		}

		[Fact]
		public void SaveOfUnknownNameShowsValidationMessageAndSavesNothing()
		{
			LeaveUnsavedChange();
			// The message goes to the credit box under its decorated id.
			Assert.Equal("uccDetailInfo_ebCreditBudgetNo invalid: The credit budget number formula is not a formula of this journal setup.", Desktop.Lines[Desktop.Lines.Count - 1]);
			// The valid debit change is not stored either, so key 11 stays.
			Assert.Equal("11", Stored("JournalSetup", 0, "DebitFormulaKey"));
		}

		[Fact]
		public void SaveOfSetupChangedElsewhereRollsBackAndSaysSo()
		{
			Run("set trTransGroupsTree 1_Deposit_Payment", "fire OnClickNodeModify", "set ebDebitBudgetNo DepositRefund");
			// Writes to the store behind the loaded component with a value unlike its 12, so the
			// save finds the row changed.
			Welririx.Core.ServerApplication.Database.Tables["JournalSetup"].Rows[0]["CreditFormulaKey"] = "11";
			// The failed line joins the store's error with the screen's message; the debit key
			// stays 11, so nothing of the save is kept.
			Assert.Contains("failed: JournalSetup 1 was changed since it was loaded; The budget numbers were already modified by another user. Show the setup again and repeat the change.",
				Run("fire DefaultSaveRule"));
			Assert.Equal("11", Stored("JournalSetup", 0, "DebitFormulaKey"));
		}

		[Fact]
		public void CloseAsksFirstOnlyWithUnsavedChange()
		{
			VisualApplet screen = Desktop.Active;
			LeaveUnsavedChange();
			// No keeps the screen active with its change.
			Assert.Equal(new string[] { "message box YesNo: There are unsaved changes. Continue without saving them?", "answer: No" }, Run("fire OnCloseRule", "answer No"));
			Assert.Same(screen, Desktop.Active);
			// GetRange(2, 1) skips the question and the answer; Yes closes the screen and leaves
			// no active applet.
			Assert.Equal(new string[] { "closed: Journal Entry" }, Run("fire OnCloseRule", "answer Yes").GetRange(2, 1));
			Assert.Null(Desktop.Active);

			Desktop.Open("Welririx.Billing.ManageJournalSetupApplet");
			screen = Desktop.Active;
			// With no change the close asks nothing, and the tree nodes kept in state under
			// SVhtNodes are cleared.
			Assert.Equal(new string[] { "closed: Journal Entry" }, Run("fire OnCloseRule"));
			Assert.Null(screen.GetStateValue("SVhtNodes"));
		}
	}
}
