/*
 * Code-behind for the refund credits approval page. It declares the server controls the page uses
 * and leaves Page_Load empty, so it adds no logic of its own.
 */
namespace Welririx.Billing
{
	using System;
	using Welririx.UI.Web;
	using Welririx.Core;
	using Welririx.Core.Applet.Coordinator;
	using Welririx.Core.Applet.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.Billing.BillingCommonApplet;

	/// <summary>
	/// Summary description for RefundCreditsApproval.
	/// </summary>
	/// 
	public class RefundCreditsApproval : Welririx.UI.Web.Controls.Page
	{
		#region Region Controls

		/// <summary>
		/// These protected fields let ASP.NET bind each control in the markup to the field whose
		/// name matches its ID. Renaming a field without changing the markup leaves that field
		/// null.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Welririx.UI.Web.Controls.GroupArea gaRefundCreditsAccountAddress;		
		protected Welririx.UI.Web.Controls.TextTemplate ttApproval;
		protected Welririx.UI.Web.Controls.Label lblApproval;
		protected Welririx.UI.Web.Controls.HTMLComments hcRefundApprovalComments;
		protected Welririx.UI.Web.Controls.NavigationBar nvApproval;
		protected Welririx.UI.Web.Controls.Button btnSubmit;
		protected Welririx.UI.Web.Controls.Button btnSpacer;
		protected Welririx.UI.Web.Controls.Button btnClose;

		#endregion Region Controls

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
