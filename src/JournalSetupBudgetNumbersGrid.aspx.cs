namespace Welririx.Billing
{
	using System;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web;
	using Welririx.UI.Web.FormFramework;
	using Welririx.Core;

	/// <summary>
	/// Code-behind for the formula popup; the paired applet fills CalcGrid and reads its state back
	/// by the control name "CalcGrid".
	/// </summary>
	public class JournalSetupBudgetNumbersGrid : Page
	{
		protected GridColumn intName;
		protected NavigationBar PageNavBar;
		protected Button button1;
		protected Button button2;
		protected Button button3;
		protected Grid CalcGrid;

        /// <summary>
        /// Gets for external Hyperlink rendering iteration
        /// </summary>
        public Welririx.UI.Web.Controls.Grid SelectionGrid
        {
            get
            {
                // The applet reaches the grid through this property, so it must keep returning
                // CalcGrid.
                return CalcGrid;
            }
        }		

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

        /// <summary>
        /// Page initialization code. Note, 'AutoEventWireup' in the aspx page MUST be set to false.
        /// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
