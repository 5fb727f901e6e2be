/*
 * Code-behind for the RefundCreditsAccountDetails page, with an empty Page_Load handler.
 */
using System;

namespace Welririx.Billing
{
    public partial class RefundCreditsAccountDetails : Welririx.UI.Web.Controls.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
