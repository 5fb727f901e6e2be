/*
 * Opens the eligible-for-refund to-do list and checks its grid, paging, the Refund Account action
 * and the reload after the wizard closes. Amounts are negative credit sums, and the refund column
 * is their total: for account 100-0002, -135 + -155 + -50 = -340.
 */
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Applet.Coordinator;
using Welririx.Core.TransactionServer;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
  /// <summary>The to-do list of accounts eligible for refund (EligibleForRefundAccountsListApplet).</summary>
  public class ToDoListTests : HostTest
  {
    /// <summary>
    /// The list's grid is looked up on the first window's page, so it can still be read while the
    /// wizard is open on top of it.
    /// </summary>
    private Grid Grid
    {
      get { return AppletHost.FindAll<Grid>(Host.Windows[0].Page).Single(); }
    }

    [Fact]
    public void OpenListsFlaggedAccountsWithTheirNegativeCreditSumsPerKind()
    {
      Ok(Host.OpenToDoList(ToDoList));

      // Columns marked HideAlways are left out, so only the visible captions are compared.
      Assert.Equal(new[] { "Account Number", "Overpayment", "Deposit", "Credit Adjustment", "Refund Amount" },
        Grid.Columns.Where(l_objColumn => !l_objColumn.HideAlways).Select(l_objColumn => l_objColumn.Caption));
      Assert.Equal("Refund Account", Host.Top.Actions.Single().Caption);
      DataRow l_drRow = Grid.Data.Rows[0];
      Assert.Equal("100-0002", l_drRow["AccountNumber"]);
      Assert.Equal(new[] { -135m, -155m, -50m, -340m }, new[] { "Overpayment", "DepositCharge", "CreditAdjustment", "RefundAmount" }.Select(l_sColumn => (decimal)l_drRow[l_sColumn]));
      Assert.Equal(3, Grid.Data.Rows.Count);
    }

    [Fact]
    public void AccountsThatFailToLoadGiveTheFailureAndAnEmptyGrid()
    {
      // Dropping the Accounts table makes the load fail; the grid is then left with no data at
      // all, not an empty table.
      Store.Current.Data.Tables.Remove("Accounts");
      Result l_res = Host.OpenToDoList(ToDoList);

      Assert.Equal("The accounts could not be loaded.", l_res.Description);
      Assert.Null(Grid.Data);
    }

    [Fact]
    public void PagingComputesTheNewPagesAmountsAndShowsUsedUpCreditsAsZero()
    {
      Ok(Host.OpenToDoList(ToDoList));
      Ok(Host.GoToPage(2));

      Assert.Equal(new object[] { "100-0005", "100-0006" }, Grid.Data.Rows.Cast<DataRow>().Select(l_drRow => l_drRow["AccountNumber"]));
      // Account 100-0005 has no credit left, and its amount shows as 0.
      Assert.Equal(0m, RefundAmountOf("100-0005"));
      Assert.Equal(-12000m, RefundAmountOf("100-0006"));
    }

    [Fact]
    public void RefundAccountWarnsUnlessExactlyOneRowIsSelected()
    {
      Ok(Host.OpenToDoList(ToDoList));
      Ok(Host.RunAction("Refund Account"));
      Assert.Equal("Select an account to refund.", LastMessage);

      // Selecting two rows also gives a warning, and no wizard window opens.
      Ok(Host.SelectRows(1, 2));
      Ok(Host.RunAction("Refund Account"));
      Assert.Equal("Select only one account to refund.", LastMessage);
      Assert.Single(Host.Windows);
    }

    [Fact]
    public void RefundAccountOpensTheWizardOnTheSelectedAccount()
    {
      OpenWizard(2);

      Assert.Equal("RefundCredits.aspx", Page);
      Assert.True(Host.Top.IsModal);
      Ok(Host.Click("btnNext"));
      Assert.Equal("100-0003", Value("ebAccountNumber"));
    }

    [Fact]
    public void ClosingTheWizardReloadsTheListWithTheRefundedAmounts()
    {
      ToDetailsPage(1, "Smith", Overpayment75);
      Ok(Host.Click("btnDone"));
      Ok(Host.Click("btnClose"));

      Assert.Single(Host.Windows);
      // The list reloads after Close: -340 plus the approved 75 gives -265.
      Assert.Equal(-265m, RefundAmountOf("100-0002"));
    }
  }
}
