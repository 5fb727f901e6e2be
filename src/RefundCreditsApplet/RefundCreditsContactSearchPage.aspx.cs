/*
 * Code-behind for the contact search page that RefundCreditsContactSearchPopupApplet opens as a
 * modal window through its PageUrl. The class only declares the search boxes, result grid, columns
 * and buttons, and its Page_Load is empty. The applet reads and writes these controls by ID, so
 * its name constants must match these names.
 */
namespace Welririx.Billing
{
	using System;
	using Welririx.Core;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	/// <summary>
	/// Summary description for RefundCreditsContactSearchPage.
	/// </summary>
	/// 
	public class RefundCreditsContactSearchPage : Welririx.UI.Web.Controls.Page
	{
		#region Controls
		
		private Welririx.UI.Web.Controls.GroupArea			GroupArea1;			
		/// <summary>
		/// The applet's SetCriteria fills the last name, first name, city, state and zip boxes from
		/// saved state. PerformSearch turns each non-blank box into a Like filter, and
		/// OnClickClearContactDetails blanks them.
		/// </summary>
		private Welririx.UI.Web.Controls.EditBox				ebSearchLastName;
		private Welririx.UI.Web.Controls.EditBox				ebSearchCity;
		private Welririx.UI.Web.Controls.EditBox				ebSearchState;
		private Welririx.UI.Web.Controls.EditBox				ebSearchZip;
		private Welririx.UI.Web.Controls.EditBox				ebSearchDayPhone;
		private Welririx.UI.Web.Controls.EditBox				ebSearchEvePhone;
		private Welririx.UI.Web.Controls.EditBox				ebSearchEmail;
		private Welririx.UI.Web.Controls.EditBox				ebSearchFirstName;
		/// <summary>
		/// The applet reads this grid's value as a GridState. It refreshes the grid after a search
		/// and closes the popup with it once a row is selected.
		/// </summary>
		private Welririx.UI.Web.Controls.Grid					grdContacts;
		private Welririx.UI.Web.Controls.GridColumn			gContactKey;						
		private Welririx.UI.Web.Controls.GridColumn			gLastName;
		private Welririx.UI.Web.Controls.GridColumn			gFirstName;
		private Welririx.UI.Web.Controls.GridColumn			gAddress1;
		private Welririx.UI.Web.Controls.GridColumn			gCity;
		private Welririx.UI.Web.Controls.GridColumn			gState;
		private Welririx.UI.Web.Controls.GridColumn			gZip;
		private Welririx.UI.Web.Controls.GridColumn			gDayPhone;
		private Welririx.UI.Web.Controls.GridColumn			gIdentity;
		private Welririx.UI.Web.Controls.EditBox				ebSearchLst4;
		private Welririx.UI.Web.Controls.NavigationBar		nbContactDetail;
		private Welririx.UI.Web.Controls.Button				btnSearch;
		private Welririx.UI.Web.Controls.Button				btnSpacer;
		private Welririx.UI.Web.Controls.Button				btnClear;
		private Welririx.UI.Web.Controls.Button				btnClose;
		#endregion

		#region Room to Grow

		#endregion Room to Grow

		#region Methods

		/// <summary>
		/// Page_Load event handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		#endregion Methods
	}
}
