/*
 * Drives a web page for editing journal setup records. A tree shows one root node per transaction
 * designator, with one leaf under it for each setup record, and opening a leaf swaps in a detail
 * control that shows its debit and credit budget number formulas. SetDefaultValues creates the
 * setup component and its collection, and every later handler fetches them by id from CompList.
 * The selected node ids, the node table and the enabling flag are carried between requests as
 * state values and cleared on close. Dirty checks before a node change or a close use YesNo
 * message boxes, whose replies arrive in OnChangeNodeWithoutSave and OnCloseWithoutSave. The
 * action button reads the journal run settings row with key 1000, and the update path schedules a
 * one-off journal run through OnProceedWithEnablingJournals, OnGenerate and ScheduleAndRun.
 */
using System;
using System.Collections;
using System.Globalization;
using Welririx.Core;
using Welririx.Resources;
using Welririx.Core.Collections;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Billing;
using Welririx.Core.BatchProcessing;

namespace Welririx.Billing
{
	/// <summary>
	/// Every handler depends on CompList holding components under the ids in m_Component and
	/// m_JournalSetupCollection, so SetDefaultValues must run before any handler that calls
	/// GetByID.
	/// </summary>
	public class ManageJournalSetupApplet : VisualApplet
	{
		/// <summary>
		/// Outcome of GetJournalRunTimeSchedule; Schedule starts at 1, so Timeout is 2, and
		/// OnGenerate only creates a run when the outcome is not Timeout.
		/// </summary>
		private enum JournalRunSchedule { Schedule = 1, Timeout };

		/// <summary>
		/// Result codes passed to the Result objects this applet raises; each constant is a
		/// distinct value from 0 to 7.
		/// </summary>
		public struct ResultCodesApplet
		{
			public const long NOJournalSetup					= 0;
			public const long FAILOperation						= 1;
			public const long NOJournalSetupCollection			= 2;
			public const long INVALIDOperation					= 3;
			public const long NORefresh							= 4;
			public const long NOFormulaEditorGridState			= 5;
			public const long NOFormulaEditorSource				= 6;
			public const long NOBudgetFormulaKey				= 7;
		};

		#region Constructors

		public ManageJournalSetupApplet()
		{
		}
		#endregion Constructors
		
		#region Protected Properties
		protected override String PageUrl
		{
			// The page is resolved under PagePath, the same base used for the user controls
			// swapped into uccDetailInfo.
			get{ return PagePath + @"/ManageJournalSetup.aspx"; }
		}

		protected String SessionPopupSource
		{
			// Session key scoped to this applet instance, so two open copies of the page do not
			// overwrite each other's popup source; BillingBgtNo writes it and OnFormulaPopupClosed
			// reads and removes it.
			get{ return VContext.InstanceId + "_SOURCE"; }
		}

		#endregion Protected Properties
		
		#region Protected Methods
		/// <summary>
		/// Sets the default values for back-end components. Components must have been
		/// added before this is called
		/// </summary>
		protected override Result SetDefaultValues()
		{
			// The base defaults run first, and components are only added when they succeed, so a
			// failed base call leaves CompList without the entries that later handlers look up.
			Result result = base.SetDefaultValues();
			
			this.PageValidationMode = PageValidationMode.HTML;
			if (result.IsSuccess)
			{
				// The single setup component registered under m_Component is reused for every node
				// the user opens; loading another key overwrites its fields in place.
				IJournalSetup JournalSetup = ServerApplication.NewComponent(m_ComponentMoniker, this.CurrentUser) as IJournalSetup;
				this.CompList.Add(JournalSetup, m_Component);

				// Create a collection to work with
				if (result.IsSuccess)
				{
					// The collection registered under m_JournalSetupCollection backs both the tree
					// build in LoadJournalSetupNodes and the completeness test in
					// CheckMatrixRecordsForSetup.
					IJournalSetupCollection collJournalSetup = (IJournalSetupCollection)ServerApplication.NewComponent(m_ComponentCollectionMoniker, this.CurrentUser);
					this.CompList.Add(collJournalSetup, m_JournalSetupCollection);
				}

				// Starts an empty node table keyed by tree node id; CreateDesignatorNode and
				// CreateTypeNode add to it with Hashtable.Add, which throws on a repeated key.
				Hashtable htNodes = new Hashtable();

				SaveStateValue(m_SVhtNodes, htNodes);

				// The enabling flag and both numeric selection ids start at 0, and
				// ShowJournalInformationSwap treats 0 as the blank view.
				SaveStateValue(SVIsEnablingJournals, 0);
				SaveStateValue( _SVSelectedNodeId, 0 );
				SaveStateValue( _SVOriginalSelectedNodeId, 0 );
				SaveStateValue( _SVOriginalSelectedNodeFullId, "" );
			}
			return result;
		}

		protected override void CleanUpStateSettings()
		{
			// Removes the same five state keys that SetDefaultValues created, before the base
			// class runs its own cleanup; OnCloseRule and OnCloseWithoutSave clear the same set
			// before closing.
			ClearStateValue(SVIsEnablingJournals);
			ClearStateValue(m_SVhtNodes);
			ClearStateValue( _SVSelectedNodeId );
			ClearStateValue( _SVOriginalSelectedNodeId );
			ClearStateValue( _SVOriginalSelectedNodeFullId );
			
			base.CleanUpStateSettings ();
		}

		public override Result InitView()
		{
			Result result = this.SetViewPage(PageUrl);
			return result;
		}

		/// <summary>
		/// Loads back end components with required data. Also used to do initial databinding.
		/// </summary>
		protected override Result InitialLoad()
		{
			// Base loading runs first; the tree, the action button and the disabled Save are only
			// set up when it succeeds, otherwise the NORefresh error is appended.
			Result result = base.InitialLoad();

			result += SetViewTabTitle("Journal Entry");

			if (result.IsSuccess)
			{
				result += LoadJournalSetupNodes();
				result += AddActionButton();
				// Save starts disabled. It is enabled only by OnClickNodeModify, by a No reply in
				// OnChangeNodeWithoutSave, or by a changed formula in OnFormulaPopupClosed.
				result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));
			}
			else
				result += new Result(this, ResultCodesApplet.NORefresh, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_UnabletoGenerateTransaction"));

			return result;
		}

		private Result AddActionButton()
		{
			Result result = Result.Success;

			// The button goes at position 0 of the top navigation bar; without that bar no
			// settings are read and a FAILOperation error is returned.
			NavigationBar navBar = FindControl(m_DEFAULT_NAVIGATION_BAR) as NavigationBar;
			
			if(navBar != null)
			{
				// Settings row 1000 holds the global journal switch; OnEnableJournals,
				// OnUpdateJournals and OnDisableJournals use the same key.
				IJournalRunSetup objJournalRunSetup = (IJournalRunSetup)ServerApplication.NewComponent("Welririx.Billing.JournalRunSetup", this.CurrentUser);
				objJournalRunSetup.JournalRunSetupKey = 1000;
                result += objJournalRunSetup.LoadByKey();

				// When the row does not exist it is created with journals disabled and one
				// transaction per commit, so the page then offers the update action.
				if(!objJournalRunSetup.IsLoaded)
				{
					objJournalRunSetup.IsJournalsEnabled = false;
					objJournalRunSetup.NumberOfTransactionsPerCommit = 1;
					result += objJournalRunSetup.Add();
				}
				
				// Both branches build the same Action button and differ only in the menu entry.
				// When journals are on, Disable Runtime Journals calls OnDisableJournals; when
				// they are off, Update Journals Now calls OnUpdateJournals.
				if(objJournalRunSetup.IsJournalsEnabled)
				{
					Button btnAction = new Button();
					btnAction.PredefinedType = Button.PredefinedButtons.Action;
					btnAction.ValidatesPageControls = true;
					navBar.Items.AddButtonAt(0, btnAction);
					AddContextMenuToActionButton(btnAction, "Disable Runtime Journals", "OnDisableJournals" );
				}
				else
				{
					Button btnAction = new Button();
					btnAction.PredefinedType = Button.PredefinedButtons.Action;
					btnAction.ValidatesPageControls = true;
					navBar.Items.AddButtonAt(0, btnAction);
					AddContextMenuToActionButton(btnAction, "Update Journals Now", "OnUpdateJournals" );
				}
			}
			else
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_AddActionButtonNavBarNotFound"));
			return result;
		}

		private bool JournalRunCurrentlyProcessing()
		{
			// Loads every journal run and returns true at the first one whose IsProcessing equals
			// "Y". The comparison is exact, so "y" counts as not processing, and an empty
			// collection gives false.
			bool retVal = false;
			IJournalRunCollection objJournalRunCollection = (IJournalRunCollection) ServerApplication.NewComponent("Welririx.Billing.JournalRunCollection", this.CurrentUser);
			objJournalRunCollection.Load();
			
			foreach(IJournalRun objJournalRun in objJournalRunCollection)
			{
				if(objJournalRun.IsProcessing.Equals("Y"))
				{
					retVal = true;
					break;
				}
			}
			
			return retVal;
		}

		private void AddContextMenuToActionButton( Button btnAction, string p_DisplayText, string p_ServerRule ) 
		{
			// The second argument names the server rule run when the entry is chosen, matching a
			// public method of this class such as OnUpdateJournals.
			MenuCommand muc = new MenuCommand( p_DisplayText, p_ServerRule );
			btnAction.ContextMenu.Add( muc );
		}

		#region Navigation methods
		/// <summary>
		/// Displays the selected node's information
		/// </summary>
		public Result OnSelectNode()
		{
			// Node ids have the form key_designator_type, so split[0] is the setup key. A leaf
			// "12_Deposit_Charge" gives 12 and loads that record, while a root "0_Deposit_0" gives
			// 0 and shows the blank control.
			Result result = Result.Success;

			IComponent JournalSetup = null;
			TreeSelectionState tss = GetControlValue( m_TreeId ) as TreeSelectionState;
			if ( tss != null )
			{
				string strNodeId = string.Empty;
				strNodeId = tss.ActionNodeId.ToString().Trim();
				string[] split = strNodeId.Split('_');

				if( Converter.CastToInt(split[0]) > 0 )
				{
					// The target is saved before any prompt because the YesNo reply arrives later,
					// in OnChangeNodeWithoutSave, which reads it from state.
					SaveStateValue( _SVSelectedNodeId, split[0] );
					JournalSetup = CompList.GetByID(m_Component);
					
					// Unsaved edits on the current record trigger the warning instead of a switch.
					// With no edits the new node is shown at once and becomes the original
					// selection that a later No reply restores.
					if ( JournalSetup != null  && JournalSetup.IsDirty() )
					{
						string strWarning = LoadLocalString("WARNING", typeof(ManageJournalSetupApplet));
						result += OpenMessageBox( strWarning,
							CmdShowMessageBox.MessageBoxType.YesNo,
							new EventDelegate(OnChangeNodeWithoutSave),
							CmdShowMessageBox.MessageBoxButton.Default);
					}
					else
					{
						result += ShowJournalInformationSwap(Converter.CastToInt(split[0]));
						result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));

						SaveStateValue( _SVOriginalSelectedNodeId, split[0] );
						SaveStateValue( _SVOriginalSelectedNodeFullId, strNodeId );
					}
				}
				else
				{
					// Root node branch: same flow as for a leaf, but a clean switch always shows
					// the blank control with key 0.
					SaveStateValue( _SVSelectedNodeId, split[0] );
					JournalSetup = CompList.GetByID(m_Component);
					
					if ( JournalSetup != null  && JournalSetup.IsDirty() )
					{
						string strWarning = LoadLocalString("WARNING", typeof(ManageJournalSetupApplet));
						result += OpenMessageBox( strWarning,
							CmdShowMessageBox.MessageBoxType.YesNo,
							new EventDelegate(OnChangeNodeWithoutSave),
							CmdShowMessageBox.MessageBoxButton.Default);
					}
					else
					{
						result += ShowJournalInformationSwap(0);
						result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));

						SaveStateValue( _SVOriginalSelectedNodeId, split[0] );
						SaveStateValue( _SVOriginalSelectedNodeFullId, strNodeId );
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Displays the selected node's information
		/// </summary>
		public Result ShowJournalInformationSwap( int p_iJournalSetupKey )
		{
			// A key above 0 loads that setup record into the shared component and swaps in the
			// budget numbers control; otherwise the component is cleared and the blank control is
			// shown.
			Result result = Result.Success;
			IJournalSetup journalSetup = (IJournalSetup) CompList.GetByID(m_Component);

			// Determine which user control to display, based on the given node
			if(p_iJournalSetupKey > 0)
			{
				journalSetup.JournalSetupKey = p_iJournalSetupKey;
				result += journalSetup.Load();
				
				if(result.IsSuccess)
				{
					result += SwapView("uccDetailInfo", PagePath + @"/JournalSetupTransTypeBdgtNumbers.ascx");
					// The group box gets designator and type in upper case; for example, Deposit
					// with Charge becomes "DEPOSIT - CHARGE".
					result += SetControlValueContaining( GetDecoratedName( "ebTranGroupType" ), ConvertDesignatorToString(journalSetup.TransactionDesignator).ToUpper() + " - " + ConvertTypeToString(journalSetup.TransactionType).ToUpper());
				}
			}
			else
			{// Blank node
				result += journalSetup.Clear();
				result += SwapView("uccDetailInfo", PagePath + @"/JournalSetupBlank.ascx");
			}

			return result;
		}

		public string ConvertDesignatorToString( TransactionDesignator p_eDesignator )
		{
			// Maps a designator to the label used for tree roots and the group box; a value with
			// no case returns an empty string.
			String returnString = "";
			switch( p_eDesignator )
			{
				case TransactionDesignator.Account:
					returnString = "Account";
					break;
				case TransactionDesignator.BudgetBillingSettle:
					returnString = "Budget Billing Settle";
					break;
				case TransactionDesignator.Deposit:
					returnString = "Deposit";
					break;
				case TransactionDesignator.Discount:
					returnString = "Discount";
					break;
				case TransactionDesignator.Interest:
					returnString = "Interest";
					break;
				case TransactionDesignator.Overpay:
					returnString = "Overpay";
					break;
				case TransactionDesignator.PaymentResolution:
					returnString = "Payment Resolution";
					break;
				case TransactionDesignator.Penalty:
					returnString = "Penalty";
					break;
				case TransactionDesignator.PenaltyInterest:
					returnString = "Penalty Interest";
					break;
				case TransactionDesignator.Principal:
					returnString = "Principal";
					break;
				case TransactionDesignator.Surcharge:
					returnString = "Surcharge";
					break;
			}
			return returnString;
		}
		public string ConvertTypeToString( TransactionType p_eTranType )
		{
			// Same mapping for transaction types, with the same labels CreateTypeNode gives the
			// leaves; an unmatched value returns an empty string.
			String returnString = "";
			switch( p_eTranType )
			{
				case TransactionType.Adjustment:
					returnString = "Adjustment";
					break;
				case TransactionType.Apply:
					returnString = "Apply";
					break;
				case TransactionType.Charge:
					returnString = "Charge";
					break;
				case TransactionType.Credit:
					returnString = "Credit";
					break;
				case TransactionType.DropBalance:
					returnString = "Drop Balance";
					break;
				case TransactionType.Payment:
					returnString = "Payment";
					break;
				case TransactionType.PaymentAdjustment:
					returnString = "Payment Adjustment";
					break;
				case TransactionType.Refund:
					returnString = "Refund";
					break;
				case TransactionType.Resolution:
					returnString = "Resolution";
					break;
				case TransactionType.Round:
					returnString = "Round";
					break;
				case TransactionType.Transfer:
					returnString = "Transfer";
					break;
				case TransactionType.Rebate:
					returnString = "Rebate";
					break;
				case TransactionType.Reallocate:
					returnString = "Reallocate";
					break;
			}
			return returnString;
		}


		public Result OnCloseRule()
		{
			Result result = Result.Success;

			// With unsaved edits the close waits for the user's reply in OnCloseWithoutSave;
			// otherwise state is cleared and the page closes at once through DefaultCloseRule.
			IComponent comp = null;
			
			comp = CompList.GetByID( m_Component);
			if ( comp != null  && comp.IsDirty() )
			{
				string strWarning = LoadLocalString("WARNING", typeof(ManageJournalSetupApplet));
				result += OpenMessageBox( strWarning,
										  CmdShowMessageBox.MessageBoxType.YesNo,
										  new EventDelegate(OnCloseWithoutSave),
										  CmdShowMessageBox.MessageBoxButton.Default);
			}
			else
			{
				this.ClearStateValue(SVIsEnablingJournals);
				this.ClearStateValue(m_SVhtNodes);
				ClearStateValue( _SVSelectedNodeId );
				ClearStateValue( _SVOriginalSelectedNodeId );
				ClearStateValue( _SVOriginalSelectedNodeFullId );
				return DefaultCloseRule();
			}
			
			return result;
		}

		/// <summary>
		/// Displays the selected node's information
		/// </summary>
		public Result OnChangeNodeWithoutSave( params Object[] p_parameters )
		{
			// The first parameter is the button text from the message box; only "Yes" discards the
			// edits, and any other text keeps them.
			Result result = Result.Success;

			if ( p_parameters != null && p_parameters.Length > 0 )
			{
				if(Converter.CastToString(p_parameters[0]).Equals("Yes"))
				{
					object oNodeKey = GetStateValue( _SVSelectedNodeId );
					// The stored id is the string cut from the node id, so Convert.ChangeType
					// turns "12" into 12 before the record is loaded.
					int iNodeKey = (int)System.Convert.ChangeType(oNodeKey, typeof(int));
					result += ShowJournalInformationSwap( iNodeKey );
					TreeSelectionState tss = GetControlValue( m_TreeId ) as TreeSelectionState;
					// The node now shown becomes the original selection, and the pending id is
					// cleared since the switch is done.
					SaveStateValue( _SVOriginalSelectedNodeId, oNodeKey );
					SaveStateValue( _SVOriginalSelectedNodeFullId, tss.ActionNodeId.ToString().Trim() );
					ClearStateValue( _SVSelectedNodeId );
				}
				else
				{
					// No keeps the edited record, so Save is re-enabled and the tree selection and
					// focus move back to the node last shown, found by its full id.
					result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", false));
					object oNodeKey = GetStateValue( _SVOriginalSelectedNodeFullId );
					result  = Page.AddCommand(new CmdTreeSelectNode(m_TreeId, Convert.ToString(oNodeKey)));
					result  = Page.AddCommand(new CmdTreeSetFocusNode(m_TreeId, Convert.ToString(oNodeKey)));
				}
			}

			return result;
		}

		public Result OnCloseWithoutSave( params Object[] p_parameters )
		{
			Result result = Result.Success;
			// Only a "Yes" reply closes the page and clears its state; any other reply, a null
			// array or an empty array leaves the page open and returns success.
			if ( p_parameters != null && p_parameters.Length > 0 )
			{
				if(Converter.CastToString(p_parameters[0]).Equals("Yes"))
				{
					this.ClearStateValue(SVIsEnablingJournals);
					this.ClearStateValue(m_SVhtNodes);
					ClearStateValue( _SVSelectedNodeId );
					ClearStateValue( _SVOriginalSelectedNodeId );
					ClearStateValue( _SVOriginalSelectedNodeFullId );
					return DefaultCloseRule();
				}
			}
			return result;
		}

		/// <summary>
		/// Loops through the journal setup collection, and create a node for each entry.
		/// </summary>
		private Result LoadJournalSetupNodes()
		{
			// Load(true) fills the collection; a failed load or no data leaves the tree empty and
			// returns the load's result.
			Result result = Result.Success;

			IJournalSetupCollection collJournalSetup = (IJournalSetupCollection)CompList.GetByID(m_JournalSetupCollection);
			result += collJournalSetup.Load(true);

			// Keep track of the transaction designators we have already processed, to avoid creating 
			// more than one top-level node
			ArrayList alDesignators = new ArrayList();

			if ( result.IsSuccess && !result.IsNoDataFound )
			{
				foreach(IJournalSetup journalSetup in collJournalSetup)
				{
					// A root is created the first time a designator appears, before its first
					// leaf, because each leaf is attached to the parent id "0_designator_0". For
					// rows Deposit/Charge, Deposit/Payment and Interest/Charge, this gives two
					// roots and three leaves.
					if ( !alDesignators.Contains(journalSetup.TransactionDesignator) )
					{
						result += CreateDesignatorNode(journalSetup.TransactionDesignator);
						if ( result.IsSuccess )
						{
							alDesignators.Add(journalSetup.TransactionDesignator);
						}
					}

					if (result.IsSuccess)
					{
						result += this.CreateTypeNode(journalSetup.TransactionType, journalSetup.TransactionDesignator, journalSetup.JournalSetupKey);
					}

					// The first failure adds a FAILOperation error and stops the loop, so later
					// records get no nodes.
					if ( !result.IsSuccess )
					{
						result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_FailedtoLoadTransaction"));
						break;
					}
				}
			}

			return result;
		}

		private Result CreateDesignatorNode( TransactionDesignator p_eDesignator )
		{
			Result result = Result.Success;

			// The label is the node text, while the node id uses the enum name through string
			// concatenation; PaymentResolution gives id "0_PaymentResolution_0" and text "Payment
			// Resolution".
			string ID = ConvertDesignatorToString(p_eDesignator);

			TreeNodeWeb tnwLevel0Node = new TreeNodeWeb("0_" + p_eDesignator + "_0", ID);
			tnwLevel0Node.IconUrl = "none";

			// The table is read, extended and written back to state on each call, so it must
			// already have been stored by SetDefaultValues.
			Hashtable htNodes = GetStateValue(m_SVhtNodes) as Hashtable;
			htNodes.Add(tnwLevel0Node.NodeId, tnwLevel0Node);
			SaveStateValue(m_SVhtNodes, htNodes);
		
			result += Page.AddCommand(new CmdAddRootTreeNode(m_TreeId, tnwLevel0Node));

			return result;
		}

		private Result CreateTypeNode( TransactionType p_eTranType, TransactionDesignator p_eTranDes, int p_iJournalSetupKey )
		{
			Result result = Result.Success;

			string strFile = "";
			string strName = "";
			// Every case sets the icon to "none" and only the label differs; an unmatched type
			// leaves both empty.
			switch( p_eTranType )
			{
				case TransactionType.Adjustment:
					strFile = "none";
					strName = "Adjustment";
					break;
				case TransactionType.Apply:
					strFile = "none";
					strName = "Apply";
					break;
				case TransactionType.Charge:
					strFile = "none";
					strName = "Charge";
					break;
				case TransactionType.Credit:
					strFile = "none";
					strName = "Credit";
					break;
				case TransactionType.DropBalance:
					strFile = "none";
					strName = "Drop Balance";
					break;
				case TransactionType.Payment:
					strFile = "none";
					strName = "Payment";
					break;
				case TransactionType.PaymentAdjustment:
					strFile = "none";
					strName = "Payment Adjustment";
					break;
				case TransactionType.Refund:
					strFile = "none";
					strName = "Refund";
					break;
				case TransactionType.Resolution:
					strFile = "none";
					strName = "Resolution";
					break;
				case TransactionType.Round:
					strFile = "none";
					strName = "Round";
					break;
				case TransactionType.Transfer:
					strFile = "none";
					strName = "Transfer";
					break;
				case TransactionType.Rebate:
					strFile = "none";
					strName = "Rebate";
					break;
				case TransactionType.Reallocate:
					strFile = "none";
					strName = "Reallocate";
					break;
			}

			// The leaf id joins key, designator and type; key 12 with Deposit and Charge gives
			// "12_Deposit_Charge", and OnSelectNode and OnClickNodeModify read the leading key
			// back.
			TreeNodeWeb tnwLevel2Node = new TreeNodeWeb(p_iJournalSetupKey + "_" + p_eTranDes + "_" + p_eTranType, strName);
			tnwLevel2Node.IconUrl = strFile;
			tnwLevel2Node.MightHaveChildren = false;
			// The Modify entry runs OnClickNodeModify, the only node path that also enables
			// editing.
			tnwLevel2Node.ContextMenu.Add(new MenuCommand("Modify","OnClickNodeModify"));

			Hashtable htNodes = GetStateValue(m_SVhtNodes) as Hashtable;
			htNodes.Add(tnwLevel2Node.NodeId, tnwLevel2Node);
			SaveStateValue(m_SVhtNodes, htNodes);

			// Added as a child of the designator root created earlier in LoadJournalSetupNodes.
			result += Page.AddCommand(new CmdAddTreeNode(m_TreeId, "0_" + p_eTranDes + "_0", tnwLevel2Node, false));

			return result;
		}

		/// <summary>
		/// Displays the selected edit node's information for modification
		/// </summary>
		public Result OnClickNodeModify()
		{
			// Unlike OnSelectNode, no dirty check is made. A leaf is reloaded and shown with Save
			// and both budget number boxes enabled, while a root shows the blank view with Save
			// disabled.
			Result result = Result.Success;

			TreeSelectionState tss = GetControlValue( m_TreeId ) as TreeSelectionState;
			string strNodeId = NullDefault.StringDefault;
			if ( tss != null )
			{
				strNodeId = string.Empty;
				strNodeId = tss.ActionNodeId.ToString().Trim();
				string[] split = strNodeId.Split('_');

				if( Converter.CastToInt(split[0]) > 0 )
				{
					IJournalSetup JournalSetup = CompList.GetByID(m_Component) as IJournalSetup;
					if( JournalSetup != null)
					{
						JournalSetup.JournalSetupKey = Converter.CastToInt(split[0]);
						JournalSetup.LoadByKey();

						result += ShowJournalInformationSwap(Converter.CastToInt(split[0]));
						// The opened node becomes the original selection that a No reply in
						// OnChangeNodeWithoutSave returns to.
						SaveStateValue( _SVOriginalSelectedNodeId, split[0] );
						SaveStateValue( _SVOriginalSelectedNodeFullId, strNodeId );
						result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", false));
						result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebDebitBudgetNo"), "enabled", true));
						result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCreditBudgetNo"), "enabled", true));
					}
				}
				else
				{
					result += ShowJournalInformationSwap(0);
					result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));
				}
			}

			return result;
		}
		
		#endregion methods

		#region Footer Button methods
		public override Result DefaultSaveRule()
		{
			// Saving runs only when both formulas validate. The record is then updated inside a
			// transaction named "UpdateJournal", which is committed on success or rolled back with
			// a NumbersAlreadyModified error.
			Result result = Result.Success;
			bool isDebitFormulaValid = false, isCreditFormulaValid = false;
			result += ValidateFormulasForSave(out isDebitFormulaValid, out isCreditFormulaValid);
			if(result.IsSuccess && isDebitFormulaValid != false && isCreditFormulaValid != false)
			{
				IJournalSetup journalSetup = (IJournalSetup) CompList.GetByID(m_Component);
				if( journalSetup != null)
				{
					result += journalSetup.BeginTransaction("UpdateJournal");
					result += journalSetup.Update();
					if ( result.IsSuccess )
					{
						result += journalSetup.CommitTransaction("UpdateJournal");
					}
					else
					{
						result += journalSetup.RollBackTransaction("UpdateJournal");
						result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_NumbersAlreadyModified"));
					}

					// After any attempt with valid formulas, both budget boxes and Save are
					// disabled again, so another edit needs Modify first.
					result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebDebitBudgetNo"), "enabled", false));
					result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCreditBudgetNo"), "enabled", false));
					result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));
				}
				else
					result += new Result(this, ResultCodesApplet.NOJournalSetup, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_UnabletoLoadObj"));
			}
			else if(!isDebitFormulaValid)
			{
                // Debit is checked first, so when both formulas fail, only the debit box gets a
                // message.
                result += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName("ebDebitBudgetNo"), ServerApplication.Strings.LoadLocalString("DebitValFailed", this)));
			}
			else if(!isCreditFormulaValid)
			{
                result += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName("ebCreditBudgetNo"), ServerApplication.Strings.LoadLocalString("CreditValFailed", this)));
			}
			else
			{
                result += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ValidateBudgetNumberFailed", this));
			}
			
			return result;
		}

		public Result ValidateFormulasForSave(out bool isDebitFormulaValid, out bool isCreditFormulaValid)
		{
			Result result = Result.Success;

			IJournalSetup journalSetup = (IJournalSetup) CompList.GetByID(m_Component);
			
			// Both flags stay false when either control returns null, which sends DefaultSaveRule
			// to the debit message.
			isDebitFormulaValid = false;isCreditFormulaValid = false;

			object objDebFormula = GetControlValue(GetDecoratedName("ebDebitBudgetNo"));
			object objCreFormula = GetControlValue(GetDecoratedName("ebCreditBudgetNo"));
			string strDebFormula = "",strCreFormula = "";

			if (objDebFormula != null) 
				strDebFormula = objDebFormula.ToString();
			if (objCreFormula != null) 
				strCreFormula = objCreFormula.ToString();

			// 1 is the key used for an empty formula, and CheckMatrixRecordsForSetup treats any
			// key of 1 or less as unset.
			int iDebitFormulaID = 1, iCreditFormulaID = 1;

			if(objDebFormula != null && objCreFormula != null)  
			{
				// A blank box is valid and resets the formula to key 1; typed text must match a
				// handler display name.
				if( strDebFormula.Trim().Equals("") )// if debit is left blank
				{
					isDebitFormulaValid = true;
					journalSetup.DebitBudgetNumberFormula.Clear();
					journalSetup.DebitBudgetNumberFormula.HandlerKey = iDebitFormulaID;  // set to blank if no handler key specified
				}
				else
				{
					// On a match the handler key is stored and the formula reloaded from it; on no
					// match the component's formula is left as it was.
					isDebitFormulaValid = ValidateFormulaID(strDebFormula, out iDebitFormulaID);
					if( isDebitFormulaValid )
					{
						journalSetup.DebitBudgetNumberFormula.HandlerKey = iDebitFormulaID;
						journalSetup.DebitBudgetNumberFormula.Load();
					}
				}

				if( strCreFormula.Trim().Equals("") )// if credit is left blank
				{
					isCreditFormulaValid = true;
					journalSetup.CreditBudgetNumberFormula.Clear();
					journalSetup.CreditBudgetNumberFormula.HandlerKey = 1; // set to blank if no handler key specified
				}
				else
				{
					isCreditFormulaValid = ValidateFormulaID(strCreFormula, out iCreditFormulaID);
					if( isCreditFormulaValid )
					{
						journalSetup.CreditBudgetNumberFormula.HandlerKey = iCreditFormulaID;
						journalSetup.CreditBudgetNumberFormula.Load();
					}
				}
			}
			return result;
		}

		private bool ValidateFormulaID( string p_sHandlerDisplayName, out int iHandlerKey )
		{
			bool retBool = false;
			// Stays 1 when no handler matches.
			iHandlerKey = 1;

			IJournalSetup journalSetup = (IJournalSetup) CompList.GetByID(m_Component);
			//---------------------------------------------------------------
			//  Get the WelririxEvent that corresponds to this journalSetup
			//---------------------------------------------------------------
			string strEventName = "";
			// Deposit and Interest setups use the DT event and every other designator the AT
			// event; BillingBgtNo makes the same choice, so the popup lists the handlers this
			// check accepts.
			if (journalSetup.TransactionDesignator == TransactionDesignator.Deposit
				|| journalSetup.TransactionDesignator == TransactionDesignator.Interest)
			{
				strEventName = "DTBudgetNumberFormula";
			}
			else
			{
				strEventName = "ATBudgetNumberFormula";
			}

			IWelririxEvent evt = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, this.CurrentUser);
			// The event is found by the family and component names taken from m_ComponentMoniker,
			// together with the event name.
			evt.ProductFamilyName = Moniker.GetFamilyName(m_ComponentMoniker);
			evt.BusinessObjectName = Moniker.GetCompName(m_ComponentMoniker);
			evt.Name = strEventName;
			evt.Load();

			foreach (IEventHandler handler in evt.AssociatedEvents)
			{
				// String.Equals is ordinal and case-sensitive, so "Main" does not match "main";
				// the first match wins.
				if (handler.HandlerDisplayName.Equals(p_sHandlerDisplayName))
				{
					retBool = true;
					iHandlerKey = handler.HandlerKey;
					break;
				}
			}

			return retBool;
		}

		public Result BillingBgtNo()
		{
			Result result = Result.Success;

			string strEventName = "";
			// Records which control raised the popup, so OnFormulaPopupClosed can write the chosen
			// name into the right box.
			VContext.Session[SessionPopupSource] = VContext.SourceID;

			IJournalSetup journalSetup = (IJournalSetup) CompList.GetByID( m_Component);
			
			//Get the WelririxEvent that corresponds to this journalSetup
			if (journalSetup.TransactionDesignator == TransactionDesignator.Deposit
				|| journalSetup.TransactionDesignator == TransactionDesignator.Interest)
			{
				strEventName = "DTBudgetNumberFormula";
			}
			else
			{
				strEventName = "ATBudgetNumberFormula";
			}

			// The popup receives the setup moniker and the event name; on close, its grid state is
			// passed to OnFormulaPopupClosed through the delegate.
			result += CallChildApplet("Welririx.Billing.JournalSetupBudgetNumbersGridApplet",
							new EventDelegate(OnFormulaPopupClosed),
							m_ComponentMoniker,
							strEventName,
							"Formula Popup",
							0,
							0,
							0);
			return result;
		}

		public Result OnFormulaPopupClosed(params Object[] p_GridState)
		{
			Result result = Result.Success;
			string strControl = null;

			IJournalSetup journalSetup = (IJournalSetup) CompList.GetByID( m_Component);
			// Read and removed at once, so the source id does not carry over to the next popup.
			if(VContext.Session[SessionPopupSource] != null)
			{
				strControl = (string)VContext.Session[SessionPopupSource];
				VContext.Session.Remove(SessionPopupSource);
			}

			if ( p_GridState != null && p_GridState.Length > 0 && p_GridState[0] is GridState )
			{
				GridState grdState = p_GridState[0] as GridState;
				int iSelectedBudNoKey = 0;
				
				if((grdState != null))
				{
					if(grdState.SelectedKey != null)
					{
						double i;
						// The selected key is parsed as an integer in the invariant culture; "17"
						// gives 17, while "17.5" or "abc" fail and add an error.
						if (Double.TryParse(grdState.SelectedKey.ToString(), System.Globalization.NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out i))
						{
							iSelectedBudNoKey = Convert.ToInt32(i);
						}
						else
						{
							result += new Result(this, 4612000, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_KeyRequired"));
						}

						if(result.IsSuccess)
						{
							// Keys of 1 or less are ignored, matching the rule that 1 stands for
							// no formula.
							if(iSelectedBudNoKey > 1)
							{
								if(strControl != null)
								{
									// The side is chosen by whether the stored control id contains
									// the debit or the credit box name. A key equal to the current
									// one changes nothing and leaves Save as it was.
									if (strControl.Contains("ebDebitBudgetNo")) 
									{
										int iDMethod = journalSetup.DebitBudgetNumberFormula.HandlerKey;
										if(!iDMethod.Equals(iSelectedBudNoKey))
										{
											result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", false));
											journalSetup.DebitBudgetNumberFormula.HandlerKey = iSelectedBudNoKey;
											// The box shows the dispName cell of the first
											// selected row, the display name that
											// ValidateFormulaID matches at save time.
											result += SetControlValue(strControl, grdState.SelectedRows[0].Cells["dispName"].Value.ToString());
										}
									}
									else if (strControl.Contains("ebCreditBudgetNo")) 
									{
										int iCMethod = journalSetup.CreditBudgetNumberFormula.HandlerKey;
										if(!iCMethod.Equals(iSelectedBudNoKey))
										{
											result += Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", false));
											journalSetup.CreditBudgetNumberFormula.HandlerKey = iSelectedBudNoKey;
											result += SetControlValue(strControl, grdState.SelectedRows[0].Cells["dispName"].Value.ToString());
										}
									}
								}
								else
								{
									result += new Result(this, ResultCodesApplet.NOFormulaEditorSource, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_UnabletoGetGridSource"));
								}
							}
						}
						else
						{
							result += new Result(this, ResultCodesApplet.NOBudgetFormulaKey, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_UnabletoParseKey"));
						}
					}
				}
				else
				{
					result += new Result(this, ResultCodesApplet.NOFormulaEditorGridState, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_UnabletoGetGridState"));
				}
			}

			return result;
		}
		#endregion Footer methods

		#region Journal Setup methods
		#region OnGenerate methods
		/// <summary>
		/// Schedules a journal run
		/// </summary>
		public Result OnGenerate(ref IJournalRun objJournalRun)
		{
			// The schedule outcome is checked first; on Timeout no run is created and success is
			// returned.
			Result result = Result.Success;
			bool areInputsValid = false;

			JournalRunSchedule objJOURNALRUNScheduleType = JournalRunSchedule.Schedule;

			result += GetJournalRunTimeSchedule(out objJOURNALRUNScheduleType);
			if(result.IsSuccess)
			{
				if(objJOURNALRUNScheduleType != JournalRunSchedule.Timeout)
				{
					result += CreateJournalRun(out areInputsValid, ref objJournalRun);
				}
				else
					areInputsValid = false;
			}
			return result;
		}

		private Result CreateJournalRun(out bool p_AreInputsValid, ref IJournalRun objJournalRun)
		{
			Result result = Result.Success;
			bool valid = true;

			// When page validation fails, nothing is scheduled, and an error is reported.
			if( base.ValidatePageControls() )
			{
				if(objJournalRun == null)
					result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_CreateJournalRunNullComponent"));

				result += ScheduleAndRun(ref objJournalRun, ref valid);

			}
			else
			{
				valid = false;
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_CreateJournalRunNullComponent"));
			}
			
			p_AreInputsValid = valid;

			return result;
		}

		private Result ScheduleAndRun(ref IJournalRun p_objJournalRun, ref bool p_bValid)
		{
			Result result = Result.Success;
			
			if ( result.IsSuccess )
			{
				if ( p_bValid )
				{
					Hashtable hshTask = new Hashtable();

					// Reads the task settings from the batch configuration node named by
					// m_TASKNAME_XMLNode into hshTask, which supplies the server key, task name
					// and commit number.
					result += p_objJournalRun.GetBillingBatchManagerConfigInfo( m_TASKNAME_XMLNode, ref hshTask );

					if ( result.IsSuccess && p_bValid != false )
					{
						result += SetJournalRunTimeSchedule(ref p_objJournalRun);

						if ( result.IsSuccess )
						{
							// A new run starts with no rate and the null default start time,
							// stamped with the current user and local time.
							p_objJournalRun.InitiatedBy = this.CurrentUser.Employee;
							p_objJournalRun.InitiatedDateTime = DateTime.Now;
							p_objJournalRun.AverageTransactionsPerMinute = 0;
							p_objJournalRun.StartOfRunDateTime = NullDefault.DateTimeDefault;
							
							p_objJournalRun.Schedule.Server.ServerKey = Converter.CastToInt(hshTask["ServerKey"]);
							p_objJournalRun.Schedule.Task.TaskName = Converter.CastToString(hshTask["TaskName"]);
							p_objJournalRun.Schedule.Task.TaskType = "1"; //batch
							p_objJournalRun.Schedule.Task.Moniker = m_RUNMoniker;

							// 100 is used unless the configuration gives a non-empty CommitNumber.
							p_objJournalRun.CommitNumber = 100;

							if ( hshTask["CommitNumber"] != null && !Converter.CastToString(hshTask["CommitNumber"]).Trim().Equals(NullDefault.StringDefault))
							{
								p_objJournalRun.CommitNumber = Converter.CastToInt(hshTask["CommitNumber"]);
							}

							// The flag is 1 when the flow began in OnEnableJournals and 0 when it
							// began in OnUpdateJournals; it becomes the boolean argument of
							// ScheduleJournalRun.
							int iIsEnablingJournals = Converter.CastToInt(this.GetStateValue(SVIsEnablingJournals));

							if(iIsEnablingJournals > 0)
							{
								result += p_objJournalRun.ScheduleJournalRun(true);
							}
							else
							{
								result += p_objJournalRun.ScheduleJournalRun(false);
							}
						}

						if ( result.IsSuccess )
						{
							DateTime dateScheduled = p_objJournalRun.Schedule.TimeSchedule.StartingDate;
							// The message shows the start time plus 1.5 minutes, so a run set for
							// 10:00:00 is reported as 10:01:30.
							dateScheduled = dateScheduled.AddMinutes(1.5);
							result += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_RunSuccessfully", dateScheduled), CmdShowMessageBox.MessageBoxType.OK);
						}
						else
							result += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_ScheduleRunFailed", result.Description), CmdShowMessageBox.MessageBoxType.OK);
					}
					else
					{
						// Reached when reading the task configuration fails.
						result += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_ScheduleRunFailInvalidTask"), CmdShowMessageBox.MessageBoxType.OK);
					}
				}
			}
			return result;
		}

		private Result GetJournalRunTimeSchedule(out JournalRunSchedule p_JOURNALRUNScheduleType)
		{
			Result result = Result.Success;
			JournalRunSchedule iJOURNALRUNSchedule = JournalRunSchedule.Schedule;

			DateTime time = NullDefault.DateTimeDefault;

			// Formatting with the "G" pattern and parsing back drops the fractional seconds of the
			// server time.
			DateTime dateNow = Convert.ToDateTime(ServerApplication.GetDateNow().ToString("G"));
			
			if ( result.IsSuccess && time != NullDefault.DateTimeDefault )
			{
				// DateTime.Compare gives -1 when time is earlier than now, and that case is
				// reported as Timeout; every other outcome, including time still at the null
				// default, stays Schedule.
				if (DateTime.Compare(time, dateNow) == -1)
				{
					iJOURNALRUNSchedule = JournalRunSchedule.Timeout;
				}
				else
				{
					iJOURNALRUNSchedule = JournalRunSchedule.Schedule;
				}
			}
			p_JOURNALRUNScheduleType = iJOURNALRUNSchedule;

			return result;
		}

		private Result SetJournalRunTimeSchedule(ref IJournalRun objJournalRun)
		{
			Result result = Result.Success;
			DateTime time = NullDefault.DateTimeDefault;

			if(objJournalRun != null)
			{
				time = ServerApplication.GetDateNow();

				// The run is set to start once, at the current server time.
				objJournalRun.Schedule.TimeSchedule.StartingDate = time;
				objJournalRun.Schedule.TimeSchedule.ScheduleType = TimeScheduleType.Once;
				objJournalRun.Schedule.TimeSchedule.WeekOfMonth = WeekOfMonth.FirstWeek; //the default value
			}
			else
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_SetPenaltyTimeScheduleNullComponent"));

			return result;
		}

		public Result OnEnableJournals()
		{
			// Acts only when journals are off. An incomplete setup gets a message; otherwise the
			// flag is set to 1 and the YesNo reply continues in OnProceedWithEnablingJournals.
			Result result = Result.Success;

			IJournalRunSetup objJournalRunSetup = (IJournalRunSetup)ServerApplication.NewComponent("Welririx.Billing.JournalRunSetup", this.CurrentUser);
			objJournalRunSetup.JournalRunSetupKey = 1000;
			result += objJournalRunSetup.Load();

			if(objJournalRunSetup != null && objJournalRunSetup.IsLoaded)
			{
				if(!objJournalRunSetup.IsJournalsEnabled)
				{
					if ( !CheckMatrixRecordsForSetup() )
					{
						result += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_EntryNotCompleted"));
					}
					else
					{
						SaveStateValue(SVIsEnablingJournals, 1);
						result += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_Continue"), CmdShowMessageBox.MessageBoxType.YesNo, new EventDelegate(this.OnProceedWithEnablingJournals), CmdShowMessageBox.MessageBoxButton.Default);
					}
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, "JournalRunSetup component is null in OnEnableJournals");
			}
			
			return result;
		}

		public Result OnUpdateJournals()
		{
			// Same checks as OnEnableJournals, but with a different message and the flag set to 0,
			// so ScheduleJournalRun later receives false.
			Result result = Result.Success;

			IJournalRunSetup objJournalRunSetup = (IJournalRunSetup)ServerApplication.NewComponent("Welririx.Billing.JournalRunSetup", this.CurrentUser);
			objJournalRunSetup.JournalRunSetupKey = 1000;
            result += objJournalRunSetup.Load();

			if(objJournalRunSetup != null && objJournalRunSetup.IsLoaded)
			{
				if(!objJournalRunSetup.IsJournalsEnabled)
				{
					if ( !CheckMatrixRecordsForSetup() )
					{
						result += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_SetupNotCompleted"));
					}
					else
					{
						SaveStateValue(SVIsEnablingJournals, 0);
						result += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_ScheduleRunNowContinue"), CmdShowMessageBox.MessageBoxType.YesNo, new EventDelegate(this.OnProceedWithEnablingJournals), CmdShowMessageBox.MessageBoxButton.Default);
					}
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ManageJournalSetupApplet_OnUpdateJournalsNullComponent"));
			}
			return result;
		}

		public Result OnDisableJournals()
		{
			Result result = Result.Success;

			// Loads the run settings row 1000, as OnEnableJournals does, and saves the cleared flag.
			IJournalRunSetup objJournalRunSetup = (IJournalRunSetup)ServerApplication.NewComponent("Welririx.Billing.JournalRunSetup", this.CurrentUser);
			objJournalRunSetup.JournalRunSetupKey = 1000;
			result += objJournalRunSetup.Load();
			
			// Only an enabled row is changed and saved; a disabled row is left alone.
			if(objJournalRunSetup.IsJournalsEnabled)
			{
				objJournalRunSetup.IsJournalsEnabled = false;
				result += objJournalRunSetup.Update();
			}

			return result;
		}

		public Result OnProceedWithEnablingJournals(params Object[] p_Response)
		{
			Result result = Result.Success;
			string resp=string.Empty;
			IJournalRun objJournalRun = null;

			// Only an answer of "YES", in any letter case, creates and schedules a run; after
			// success the run viewer applet opens with the new run's key.
			if(p_Response!=null &&  p_Response[0]!=null )
			{
				resp=p_Response[0].ToString().ToUpper();
				if (resp.Equals("YES"))
				{
					objJournalRun = (IJournalRun)ServerApplication.NewComponent(m_RUNMoniker, this.CurrentUser );
					if(objJournalRun != null)
					{
						result += OnGenerate(ref objJournalRun);
					}
					if(result.IsSuccess)
					{
						result += CallChildApplet
							(
							"Welririx.Billing.JournalRunInfoviewerApplet",
							null,
							objJournalRun.JournalRunKey
							);
					}
				}
			}

			return result;
		}

		#endregion OnGenerate methods

		private bool CheckMatrixRecordsForSetup()
		{
			// The setup counts as complete only when every record has both credit and debit
			// handler keys above 1; one record with debit key 1 makes the result false.
			bool retVal = false;

			IJournalSetupCollection collJournalSetup = (IJournalSetupCollection)CompList.GetByID(m_JournalSetupCollection);
			collJournalSetup.Load();

			// With no setup records the check fails.
			if ( collJournalSetup != null && (collJournalSetup.Count > 0) )
			{
				retVal = true;
				foreach ( IJournalSetup journalSetup in collJournalSetup )
				{
					if ( (journalSetup.CreditBudgetNumberFormula.HandlerKey <= 1) ||
						(journalSetup.DebitBudgetNumberFormula.HandlerKey <= 1) )
					{
						retVal = false;
						break;
					}
				}
			}
			return retVal;
		}
		#endregion Journal Setup methods

		#endregion Protected Methods

		#region Members
		/// <summary>
		/// State key for the enabling flag that ScheduleAndRun reads.
		/// </summary>
		private const string	SVIsEnablingJournals	= "IsEnabling";
		// tree ID, must be the same in the ascx
		private const string	m_TreeId = "trTransGroupsTree";
		
		/// <summary>
		/// Control id of the top navigation bar that receives the action button.
		/// </summary>
		private const string	m_DEFAULT_NAVIGATION_BAR	= "NavTop";
		// component
		private const string	m_Component = "JournalSetup";

		// component collection
		private const string	m_JournalSetupCollection = "JournalSetupCollection";

		// component moniker
		private const string	m_ComponentMoniker			= "Welririx.Billing.JournalSetup";

		// component collection
		private const string	m_ComponentCollection		= "JournalSetupCollection";

		// component collection moniker
		private const string	m_ComponentCollectionMoniker = "Welririx.Billing.JournalSetupCollection";
		private const string	m_IconsPath					= @"Billing\Journal Setup\";
		private const string	m_BudgetNumberPopupMoniker  = "Welririx.Billing.JournalSetupTransBgtNumbersPopupApplet";
		/// <summary>
		/// Configuration node name passed to GetBillingBatchManagerConfigInfo.
		/// </summary>
		private const string	m_TASKNAME_XMLNode = "CreateJournalRunInputs";

		// Session variable, holds hashtable of nodes
		private const string	m_SVhtNodes = "SVhtNodes";
		
		/// <summary>
		/// Moniker for journal run components, also set as the task moniker of the scheduled run.
		/// </summary>
		private const string	m_RUNMoniker = "Welririx.Billing.JournalRun";

		/// <summary>
		/// State key for the node chosen while a dirty-check prompt is pending.
		/// </summary>
		private const string _SVSelectedNodeId = "SelectedNodeId";
		/// <summary>
		/// State key for the setup key of the node last shown.
		/// </summary>
		private const string _SVOriginalSelectedNodeId="OriginalSelectedNodeId";
		/// <summary>
		/// Full tree id of that node, used to reselect it in the tree.
		/// </summary>
		private const string _SVOriginalSelectedNodeFullId="OriginalSelectedNodeFullId";
		#endregion
	}
}
