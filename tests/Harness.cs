using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Applet.Coordinator;
using Welririx.Core.TransactionServer;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
  /// <summary>A fresh host on the sample store for each test, signed in as E100 (approval limit $100) unless told otherwise.</summary>
  public abstract class HostTest
  {
    protected const string ToDoList = "Welririx.Billing.EligibleForRefundAccountsListApplet";
    protected const string RefundTask = "Welririx.Billing.RefundCreditsTaskManagerApplet";
    protected const string Overpayment75 = "CreditNode_Utility_Overpayments_2_1_1_1_75";
    protected const string EscrowOverpayment40 = "CreditNode_Utility_Overpayments_3_ESC-1001_2_5001_40";
    protected const string Adjustment50 = "CreditNode_Utility_AccountAdjustments_2_50";
    protected const string Deposit100 = "CreditNode_Utility_Deposits_2_1_1_100";
    protected const string CdrOverpayment20 = "CreditNode_CDR_Overpayments_8_1_1_1_20";

    /// <summary>
    /// xUnit builds a new instance of the test class for each test, so every test gets its own
    /// host.
    /// </summary>
    protected readonly AppletHost Host;

    protected HostTest() : this("E100")
    {
    }

    protected HostTest(string p_sEmployeeID)
    {
      // The sample file is read again for every host, so rows a test adds or changes are not seen
      // by the next test.
      Host = new AppletHost(Store.Load(Store.SampleFile), p_sEmployeeID);
    }

    protected static void Ok(Result p_res)
    {
      // The result's Description becomes the assertion message when a step fails.
      Assert.True(p_res.IsSuccess, p_res.Description);
    }

    protected string Value(string p_sId)
    {
      // A missing id or a control that is not an IValueControl throws here, because the cast gives
      // null or fails.
      return Converter.CastToString(((IValueControl)Host.Top.Find(p_sId)).Value);
    }

    protected bool Shown(string p_sId)
    {
      var l_objControl = Host.Top.Find(p_sId);
      // Unlike Value, a missing id gives false instead of throwing.
      return l_objControl != null && AppletHost.IsShown(l_objControl);
    }

    protected string LastMessage
    {
      get { return Host.Messages.Count == 0 ? null : Host.Messages.Last().Text; }
    }

    protected string Page
    {
      // Only the file name counts, so "~/x/Refund.aspx" gives "Refund.aspx".
      get { return System.IO.Path.GetFileName(Host.Top.Url); }
    }

    protected static DataTable Table(string p_sName)
    {
      return Store.Current.Data.Tables[p_sName];
    }

    /// <summary>The to-do list's grid rows: account number to the refund amount E computed.</summary>
    protected decimal RefundAmountOf(string p_sAccountNumber)
    {
      // Single throws unless the first window's page holds exactly one grid.
      Grid l_objGrid = AppletHost.FindAll<Grid>(Host.Windows[0].Page).Single();
      // This throws when the account number is on no row or on more than one row.
      return l_objGrid.Data.Rows.Cast<DataRow>().Where(l_drRow => (string)l_drRow["AccountNumber"] == p_sAccountNumber).Select(l_drRow => (decimal)l_drRow["RefundAmount"]).Single();
    }

    /// <summary>The page of the to-do list that OpenWizard picks its row on.</summary>
    protected int ListPage = 1;

    /// <summary>Opens the wizard on row p_iRow of the to-do list's page ListPage.</summary>
    protected void OpenWizard(int p_iRow)
    {
      Ok(Host.OpenToDoList(ToDoList));
      // Page 1 is the page the list opens on, so paging is asked for only beyond it.
      if (ListPage > 1) Ok(Host.GoToPage(ListPage));
      Ok(Host.SelectRows(p_iRow));
      Ok(Host.RunAction("Refund Account"));
    }

    /// <summary>Opens the wizard on row p_iRow and checks the credits, up to the address page.</summary>
    protected void ToAddressPage(int p_iRow, params string[] p_sNodes)
    {
      OpenWizard(p_iRow);
      // The nodes are checked only after the first Next.
      Ok(Host.Click("btnNext"));
      foreach (string l_sNode in p_sNodes) Ok(Host.Check(l_sNode, true));
      Ok(Host.Click("btnNext"));
    }

    /// <summary>Up to the details page, with the contact of that last name chosen in the popup.</summary>
    protected void ToDetailsPage(int p_iRow, string p_sLastName, params string[] p_sNodes)
    {
      ToAddressPage(p_iRow, p_sNodes);
      // A null last name skips the popup and keeps the address page as it is.
      if (p_sLastName != null)
      {
        Ok(Host.SetValue("ebCustomerLastName", p_sLastName));
        Ok(Host.Click("btnSearchContact"));
        Ok(Host.SelectRows(1));
      }
      Ok(Host.Click("btnNext"));
    }
  }
}
