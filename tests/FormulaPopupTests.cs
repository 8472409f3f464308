/*
 * Drives the formula popup of the journal setup screen through Screen's Run steps and checks the
 * lines it shows and the keys it stores. OpenPopup picks a transaction type node, opens it for
 * change and fires BillingBgtNo with one of the two formula boxes as source. Each test then picks,
 * adds, renames or deletes a formula in the popup's grid. The grid lists the handlers of the
 * setup's code event, so saves in the code event editor show up in it as new or renamed rows.
 */
using Xunit;

namespace Welririx.Billing.Tests
{
	public class FormulaPopupTests : Screen
	{
		/// <summary>
		/// The three formulas of the deposit setups as name | key; a formula added in a test is
		/// expected after these, with the next key.
		/// </summary>
		private const string DepositRows = "CalcGrid rows: DepositCash | 11; DepositLiability | 12; DepositRefund | 13";

		private void OpenPopup(string node, string source)
		{
			// The @ part names the box that fired BillingBgtNo, and a pick in the popup fills that
			// box.
			Run("set trTransGroupsTree " + node, "fire OnSelectNode", "fire OnClickNodeModify", "fire BillingBgtNo @" + source);
		}

		[Fact]
		public void PopupListsTheHandlersOfTheSetupsEvent()
		{
			OpenPopup("1_Deposit_Payment", "ebDebitBudgetNo");
			Assert.Equal(new string[] { "modal window 600x286 \"Formula Popup\": JournalSetupBudgetNumbersGrid.aspx", DepositRows }, Desktop.Lines.GetRange(Desktop.Lines.Count - 2, 2));
			JournalSetupBudgetNumbersGrid page = (JournalSetupBudgetNumbersGrid)Desktop.Active.Page;
			Assert.Equal("intName", page.SelectionGrid.KeyColumn);
			// The source box's decorated id is kept in the session that all the user's applets
			// share, under the journal setup applet's key, which tells the popup which box to
			// fill.
			Assert.Equal("uccDetailInfo_ebDebitBudgetNo", Desktop.Session["Welririx.Billing.ManageJournalSetupApplet#1_SOURCE"]);

			Run("fire OnCloseRule");
			// Reopening for an account node lists keys 21 to 23, so the grid follows the node that
			// was opened.
			OpenPopup("3_Account_Charge", "ebCreditBudgetNo");
			Assert.Equal("CalcGrid rows: AccountReceivable | 21; AccountRevenue | 22; AccountWriteOff | 23", Desktop.Lines[Desktop.Lines.Count - 1]);
		}

		[Fact]
		public void PickPutsTheNameInTheSourceBoxAndSaveKeepsIt()
		{
			OpenPopup("1_Deposit_Payment", "ebDebitBudgetNo");
			// Picking key 13 closes the popup, enables Save and writes 13's name, DepositRefund,
			// into the debit box; the save then turns that name back into key 13.
			Assert.Equal(new string[] { "CalcGrid selected 13", "closed: Formula Popup", "btnSave enabled", "uccDetailInfo_ebDebitBudgetNo = DepositRefund" },
				Run("set CalcGrid 13", "fire OnNavSelect"));
			Run("fire DefaultSaveRule");
			Assert.Equal("13", Stored("JournalSetup", 0, "DebitFormulaKey"));
		}

		[Fact]
		public void PickOfTheSameKeyOrClosingWithoutPickChangesNothing()
		{
			OpenPopup("1_Deposit_Payment", "ebCreditBudgetNo");
			// The credit box already shows key 12's name, so picking 12 neither enables Save nor
			// rewrites the box.
			Assert.Equal(new string[] { "CalcGrid selected 12", "closed: Formula Popup" }, Run("set CalcGrid 12", "fire OnNavSelect"));
			Run("fire BillingBgtNo @ebCreditBudgetNo");
			// Reopening and closing without a pick shows only the close line, and neither path
			// leaves the setup component dirty.
			Assert.Equal(new string[] { "closed: Formula Popup" }, Run("fire OnCloseRule"));
			Assert.False(Desktop.Active.CompList.GetByID("JournalSetup").IsDirty());
		}

		[Fact]
		public void CodeEditorAddsAndRenamesFormulaAndGridIsReloaded()
		{
			OpenPopup("1_Deposit_Payment", "ebDebitBudgetNo");
			// The short InitView overload leaves the method box blank, and the saved name becomes
			// key 24, listed after the deposit rows.
			Assert.Equal(new string[] { "modal window 600x400 \"Code Event DTBudgetNumberFormula\": CodeEvent.aspx", "ebMethodName = ", "ebMethodName = DepositFee", "closed: Code Event DTBudgetNumberFormula", DepositRows + "; DepositFee | 24" },
				Run("fire CodeNewCalculation", "set ebMethodName DepositFee", "fire DefaultSaveRule"));
			// GetRange(1, 4) skips the editor's window line. The rename keeps key 24 because the
			// editor finds the handler by its old method name and updates it instead of adding
			// one.
			Assert.Equal(new string[] { "ebMethodName = DepositFee", "ebMethodName = DepositCharge", "closed: Code Event DTBudgetNumberFormula", DepositRows + "; DepositCharge | 24" },
				Run("fire EditCalculation DepositFee", "set ebMethodName DepositCharge", "fire DefaultSaveRule").GetRange(1, 4));
		}

		[Fact]
		public void DeleteRemovesUnusedFormula()
		{
			OpenPopup("1_Deposit_Payment", "ebDebitBudgetNo");
			// Key 13 is no stored setup's formula, so its delete shows only the grid line, and
			// RefreshGrid then lists just keys 11 and 12.
			Assert.Equal(new string[] { "CalcGrid deleted 13" }, Run("delete CalcGrid 13", "fire OnDeleteCalculation"));
			Assert.Equal(new string[] { "CalcGrid rows: DepositCash | 11; DepositLiability | 12" }, Run("fire RefreshGrid"));
		}

		[Fact]
		public void DeleteOfFormulaInUseIsRefusedAndRowPutBack()
		{
			OpenPopup("1_Deposit_Payment", "ebDebitBudgetNo");
			// Key 12 is the payment setup's credit formula, so the delete is refused with a
			// message box and the grid is listed again with 12 in it.
			Assert.Equal(new string[] { "CalcGrid deleted 12", "message box OK: This formula is used by a journal setup and cannot be deleted.", DepositRows },
				Run("delete CalcGrid 12", "fire OnDeleteCalculation"));
		}

		[Fact]
		public void InitViewWithoutAccessIdsOpensThePopup()
		{
			// Opened with only the owner and the event name and no access ids: the account event's
			// rows are listed and the grid's AddAccessID stays 0.
			Desktop.Open("Welririx.Billing.JournalSetupBudgetNumbersGridApplet", "Welririx.Billing.JournalSetup", "ATBudgetNumberFormula");
			Assert.Equal("CalcGrid rows: AccountReceivable | 21; AccountRevenue | 22; AccountWriteOff | 23", Desktop.Lines[Desktop.Lines.Count - 1]);
			Assert.Equal(0, ((JournalSetupBudgetNumbersGrid)Desktop.Active.Page).SelectionGrid.AddAccessID);
		}
	}
}
