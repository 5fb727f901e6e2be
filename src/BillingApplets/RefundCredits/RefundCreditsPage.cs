/*
 * Supplies the RefundCredits page class; Page_Load is empty and adds no behaviour.
 */
using System;

namespace Welririx.Billing
{
    public partial class RefundCredits : Welririx.UI.Web.Controls.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
