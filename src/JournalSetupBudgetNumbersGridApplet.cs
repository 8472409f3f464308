namespace Welririx.Billing
{
	using System;
	using Welririx.Core;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;
	using Welririx.UI.Web.FormFramework;

	/// <summary>
	/// Child applet behind the formula popup. Owner, event name, selected ident and the three
	/// access IDs travel between calls as state values, not fields.
	/// </summary>
	public class JournalSetupBudgetNumbersGridApplet : ChildVisualApplet
	{
		#region "Events"
		#endregion		
		
		/// <summary>
		/// User Defined properties
		/// </summary>
		#region "Properties"
		
		protected override string PageUrl
		{
			get
			{
				return this.PagePath + "/JournalSetupBudgetNumbersGrid.aspx";
			}
		}
		#endregion
	
		#region "Methods"
		
		public JournalSetupBudgetNumbersGridApplet()
		{
		}
	
		/// <summary>
		/// Sets the default property values for this applet.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result r = Result.Success;

			// get defaults from the base class.
			r = base.SetDefaultValues();

			// Done
			return r;
		}

		/// <summary>
		/// this function will clean up the session 
		/// variables in case of a fatal error
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			// Clears every key the InitView overloads save, so a failed popup leaves no stale
			// owner, event or access rights behind.
			this.ClearStateValue("owner");
			this.ClearStateValue("event");
			this.ClearStateValue("selIdent");
			this.ClearStateValue("AddAccess");
			this.ClearStateValue("UpdAccess");
			this.ClearStateValue("DelAccess");
		}
	
		/// <summary>
		/// Initialize state member variables from saved state.
		/// </summary>
		protected override Result RetrieveStateSettings()
		{
			Result r = base.RetrieveStateSettings();			
			return r;
		}

		/// <summary>
		/// Saves state members to the Page.  This saved state is availble during postbacks.
		/// </summary>
		protected override void SaveStateSettings(bool final)
		{
			// Save the baseclass's state items.
			base.SaveStateSettings(final);
		}
		
		public Result InitView(string owner, string evtName)
		{
			// Opens with the fixed title and ident -1, but saves no access IDs; InitialLoad
			// then reads them as 0.
			return InitView(false, owner, evtName, -1, "");
		}
		public Result InitView(string owner, string evtName, string sPopupTitle)
		{
			return InitView(true, owner, evtName, -1, sPopupTitle);
		}
		/// <summary>
		/// Saves only owner, event and ident. The access IDs come from an earlier save, as in
		/// the overload below, or are read as 0.
		/// </summary>
		public Result InitView(bool bUseTitle, string owner, string evtName, int selectedIdent, string sPopupTitle)
		{
			Result res = Result.Success;
			try
			{
				// Open this modal window (that is, show it).
				if( bUseTitle == true) 
				{
					res = OpenModalWindow(this.PageUrl, 600, 286, sPopupTitle);
				}
				else
				{
					res = OpenModalWindow(this.PageUrl, 600, 286, "Formula Popup");
				}

				// Save off any state values we need when we next show this applet.
				this.SaveStateValue("owner", owner);
				this.SaveStateValue("event", evtName);
				this.SaveStateValue("selIdent", selectedIdent);
			}
			catch(Exception e)
			{
				// Handle non-Result errors (these are often exceptions).
				OpenErrorBox(e);
			}

			return res;		
		}
		/// <summary>
		/// Stores the access IDs first, then opens through the four-argument path, which leaves
		/// them in place.
		/// </summary>
		public Result InitView(string owner, string evtName, string sPopupTitle, int nAddAccess, int nUpdAccess, int nDelAccess)
		{
			Result res = Result.Success;
			
			this.SaveStateValue("AddAccess", nAddAccess);
			this.SaveStateValue("UpdAccess", nUpdAccess);
			this.SaveStateValue("DelAccess", nDelAccess);

			// The selected ident is always -1 from this overload.
			res = InitView(true, owner, evtName, -1, sPopupTitle);

			return res;
		}
		public Result InitView(bool bUseTitle, string owner, string evtName, int selectedIdent, string sPopupTitle, int nAddAccess, int nUpdAccess, int nDelAccess)
		{
			Result res = Result.Success;
			try
			{
				// Open this modal window (that is, show it).
				if( bUseTitle == true) 
				{
					res = OpenModalWindow(this.PageUrl, 600, 286, sPopupTitle);
				}
				else
				{
					res = OpenModalWindow(this.PageUrl, 600, 286, ServerApplication.Strings.LoadLocalString("JournalSetupBudgetNumbersGridApplet_FormulaPopup"));
				}

				// Save off any state values we need when we next show this applet.
				this.SaveStateValue("owner", owner);
				this.SaveStateValue("event", evtName);
				this.SaveStateValue("selIdent", selectedIdent);
				this.SaveStateValue("AddAccess", nAddAccess);
				this.SaveStateValue("UpdAccess", nUpdAccess);
				this.SaveStateValue("DelAccess", nDelAccess);

			}
			catch(Exception e)
			{
				// Handle non-Result errors (these are often exceptions).
				OpenErrorBox(e);
			}

			return res;
		}

		/// <summary>
		/// Set up the controls with their initial values.  This is not called during postbacks.
		/// </summary>
		protected override Result InitialLoad()
		{
			string owner;
			string evtName;
			int selectedIdent;
			int nAddAccess;
			int nUpdAccess;
			int nDelAccess;
		
			Result res = Result.Success;
			// The casts expect the keys saved by an InitView overload; an access ID that none
			// saved is read as 0.
			owner = (string)GetStateValue("owner");
			evtName = (string)GetStateValue("event");
			selectedIdent	= (int)GetStateValue("selIdent");
			nAddAccess = Converter.CastToInt(this.GetStateValue("AddAccess"));
			nUpdAccess = Converter.CastToInt(this.GetStateValue("UpdAccess"));
			nDelAccess = Converter.CastToInt(this.GetStateValue("DelAccess"));

			// Assumes this applet is always hosted on JournalSetupBudgetNumbersGrid; any other
			// page gives null here.
			JournalSetupBudgetNumbersGrid pg = Page as JournalSetupBudgetNumbersGrid;

			System.Data.DataTable dt  = new System.Data.DataTable();
			dt.Columns.Add("dispName");
			dt.Columns.Add("intName");
				
			IWelririxEvent evt;
			// Rebuilds the event from the owner moniker (family and component name) plus the event
			// name so its handlers can be listed.
			evt = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, this.CurrentUser);
			evt.ProductFamilyName	= Welririx.Core.Business.Moniker.GetFamilyName(owner);
			evt.BusinessObjectName	= Welririx.Core.Business.Moniker.GetCompName(owner);
			evt.Name				= evtName;
			res = evt.Load();
			// On a failed load the grid gets no data and no access IDs, and the failed Result is
			// returned.
			if(res.IsSuccess)
			{
				evt.AssociatedEvents.Load();
				IEventHandlerCollection ecl= evt.AssociatedEvents;

				foreach ( IEventHandler ev in ecl)
				{
					System.Data.DataRow dr = dt.NewRow();
					// The handler key is the row key (KeyColumn "intName"), and
					// OnDeleteCalculation parses it back as an int.
					dr["intName"] = ev.HandlerKey;
					dr["dispName"] = ev.HandlerDisplayName;
					dt.Rows.Add(dr);
				}
				
			pg.SelectionGrid.AddData(dt);
			pg.SelectionGrid.KeyColumn = "intName";
			pg.SelectionGrid.AddAccessID =	nAddAccess;
			pg.SelectionGrid.EditAccessID =	nUpdAccess;
			pg.SelectionGrid.DeleteAccessID =	nDelAccess;
			}

			
			return res;
		}
	
		/*
		 *	To Edit the selected Calculation in the grid
		*/
		public Result EditCalculation(string methodName)
		{
			Result res = Result.Success;
			
			string owner;
			string evtName;

			owner = (string)GetStateValue("owner");
			evtName = (string)GetStateValue("event");
			GridState gs = (GridState)this.GetControlValue("CalcGrid");

			string appletName = "Welririx.EventMaintenance.CodeEventApplet";

			EventDelegate refreshDelegate = new EventDelegate(RefreshGrid);
			object[] parms = new object[5];
			parms[0] = owner;
			parms[1] = evtName;
			parms[2] = "component";
			parms[3] = "";
			parms[4] = methodName;

			// CodeEventApplet gets five arguments here and three in CodeNewCalculation; the fifth
			// names the method to edit. RefreshGrid reloads the rows when the child returns.
			res = this.CallChildApplet(appletName, refreshDelegate, parms);

			return res;
		}// end EditCalculation
		
		/*
		 *	To Add the new Calculation in the pipeline grid
		*/
		public Result CodeNewCalculation()
        {
			Result res = Result.Success;
			
			string owner;
			string evtName;

			owner = (string)GetStateValue("owner");
			evtName = (string)GetStateValue("event");
			
			string appletName = "Welririx.EventMaintenance.CodeEventApplet";
			EventDelegate refreshDelegate = new EventDelegate(RefreshGrid);
			object[] parms = new object[3];
			parms[0] = owner;
			parms[1] = evtName;
			parms[2] = "component";

			res = this.CallChildApplet(appletName, refreshDelegate, parms);

			return res;
		}// end CodeNewCalculation


		public Result OnNavSelect()
		{
			GridState gs = (GridState)this.GetControlValue("CalcGrid");
			
			object[] retVal = new object[1];
			retVal[0] = gs;
			// Hands the whole grid state back to the caller that opened the popup.
			Result res = this.CloseModalView(retVal);
			return res;
		}// end OnNavSelect

		public Result OnCloseRule()
		{
			return this.CloseModalView();
		}// end OnCloseRule

		/*
		 *	This will be used to delete a Calculations from the event as well as from schema
		*/
		public Result OnDeleteCalculation()
		{
			Result res = Result.Success;
			string owner;
			string evtName;
		
			owner = (string)GetStateValue("owner");
			evtName = (string)GetStateValue("event");

			GridState gs = (GridState) this.GetControlValue("CalcGrid");

			// Only the first deleted key is handled; it must parse as an int, or Int32.Parse
			// throws.
			int selID = Int32.Parse(gs.DeletedKeys[0].ToString());
			IEventHandler evh = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", null, this.CurrentUser);
			evh.HandlerKey = selID;
			res = evh.Load();

			// Loads every journal setup so the formula can be checked against all of them.
			IJournalSetupCollection collJournalSetup = (IJournalSetupCollection)ServerApplication.NewComponent("Welririx.Billing.JournalSetupCollection", this.CurrentUser);
			collJournalSetup.Load();
			bool ok= true;
			foreach ( IJournalSetup journalSetup in  collJournalSetup)
			{
				// The formula stays if any setup uses it as its credit or its debit budget-number
				// formula; one match stops the scan.
				if (journalSetup.CreditBudgetNumberFormula.HandlerKey.Equals(selID) ||
					(journalSetup.DebitBudgetNumberFormula.HandlerKey).Equals(selID))
				{
					ok = false;
					break;
				}
			}
			if (ok)
			{
				// The handler is deleted only if its load succeeded. The transaction is committed
				// only if BeginTransaction and Delete both succeed; otherwise, or on an exception,
				// it is rolled back, and an exception is reported as an error.
				if (res.IsSuccess)
				{
					res = res + evh.BeginTransaction();

					try
					{
						res = res + evh.Delete();
					    if ( res.IsSuccess )
					    {
						    evh.CommitTransaction();
					    }
					    else
					    {
						    evh.RollBackTransaction();    
					    }
					}
					catch(Exception e)
					{
						evh.RollBackTransaction();
						res += new Result(this, ManageJournalSetupApplet.ResultCodesApplet.FAILOperation, ResultSeverity.Error, e.Message);
					}
				}
			}
			else
			{
				OpenMessageBox(ServerApplication.Strings.LoadLocalString("JournalSetupBudgetNumbersGridApplet_CannotDeleteRecord"));
				// The grid has already dropped the row, so reloading it puts the kept formula back
				// on screen.
				res = res + RefreshGrid(null);

			}
			return res;
		}// end OnDeleteCalculation	

		/// <summary>
		/// Event delegate for child applets; the arguments are ignored and the rows are rebuilt
		/// from saved state.
		/// </summary>
		public Result RefreshGrid(params object[] parms)
		{
			Result res = Result.Success;
			string owner;
			string evtName;
			int selectedIdent;

			owner = (string)GetStateValue("owner");
			evtName = (string)GetStateValue("event");
			selectedIdent	= (int)GetStateValue("selIdent");

			GridState gs = (GridState)this.GetControlValue("CalcGrid");

			System.Data.DataTable dt  = new System.Data.DataTable();
			dt.Columns.Add("dispName");
			dt.Columns.Add("intName");
				
			IWelririxEvent evt;
			evt = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, this.CurrentUser);
			evt.ProductFamilyName	= Welririx.Core.Business.Moniker.GetFamilyName(owner);
			evt.BusinessObjectName	= Welririx.Core.Business.Moniker.GetCompName(owner);
			evt.Name				= evtName;
			res = evt.Load();
			if(res.IsSuccess)
			{
				evt.AssociatedEvents.Load();
				IEventHandlerCollection ecl= evt.AssociatedEvents;

				foreach ( IEventHandler ev in ecl)
				{
					System.Data.DataRow dr = dt.NewRow();
					dr["intName"] = ev.HandlerKey;
					dr["dispName"] = ev.HandlerDisplayName;
					dt.Rows.Add(dr);
				}
			}
			
			// Replaces the grid rows with the reloaded list. On a failed event load this is an
			// empty table.
			gs.AddData(dt, false);

			return res;
		}

		#endregion
	}
}
