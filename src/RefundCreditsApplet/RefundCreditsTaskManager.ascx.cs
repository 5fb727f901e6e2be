namespace Welririx.Billing
{
	using System;
	using Welririx.UI.Web.Controls;

	/// <summary>
	/// Summary description for RefundCreditsTaskManager.
	/// </summary>
	/// 
	public class RefundCreditsTaskManager : System.Web.UI.UserControl
	{
		#region Controls

		/// <summary>
		/// These protected fields bind by ID to the controls in this user control's markup. The
		/// edit boxes below hold the criteria for a new bill run.
		/// </summary>
		protected Welririx.UI.Web.Controls.GroupArea gaBillRun;		
		//New Bill Run Criteria
		protected Welririx.UI.Web.Controls.DropDownBox ddRunType;
		protected Welririx.UI.Web.Controls.EditBox ebCreditExceeding;
		protected Welririx.UI.Web.Controls.EditBox ebGroup;
		protected Welririx.UI.Web.Controls.EditBox ebSubGroup;
		protected Welririx.UI.Web.Controls.EditBox ebBillingCycle;
		protected Welririx.UI.Web.Controls.EditBox ebAccountArea;
		protected Welririx.UI.Web.Controls.EditBox ebAccountClass;

		#endregion Controls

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
