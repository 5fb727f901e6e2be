/*
 * Drives the refund wizard to its details page, presses Done and checks what the save leaves in
 * the Refunds, RefundPayments, RefundApprovals and Overpayments tables, and in the approval window
 * that follows. Results are read back from the same tables the save writes to. Refunds within the
 * employee's limit are stored as approved at once. Larger ones are held until Submit. Missing
 * setup rows, or an amount above every approval level, stop the save with a message and keep the
 * details page open.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Welririx.Billing.Tests
{
  /// <summary>Saving a refund (ManageRefundCreditsApplet.OnClickFinalSave), its approval window and closing the wizard.</summary>
  public class SaveTests : HostTest
  {
    /// <summary>
    /// Copies the named table's rows into an array so LINQ calls such as Single and Select can be
    /// used on them; an empty table gives an empty array.
    /// </summary>
    private static DataRow[] Rows(string p_sTable)
    {
      return Table(p_sTable).Rows.Cast<DataRow>().ToArray();
    }

    [Fact]
    public void MailedCheckWithoutPayeeOrAddressShowsValidateMailingAddressAndSavesNothing()
    {
      // Passing null instead of a contact name is what makes Done fail here with the
      // mailing-address message.
      ToDetailsPage(1, null, Overpayment75);
      Ok(Host.Click("btnDone"));

      Assert.Equal("Enter a complete mailing address (address line 1, city, state and ZIP).", LastMessage);
      Assert.Equal("RefundCreditsAccountDetails.aspx", Page);
      Assert.Empty(Rows("Refunds"));
    }

    [Fact]
    public void RefundWithinTheEmployeesLimitIsApprovedStoredAtOnceAndItsCreditIsNoLongerAvailable()
    {
      ToDetailsPage(1, "Smith", Overpayment75);
      Ok(Host.Click("btnDone"));

      DataRow l_drRefund = Rows("Refunds").Single();
      Assert.Equal((int)ApprovalStatus.Approved, l_drRefund["Status"]);
      Assert.Equal(75m, l_drRefund["RefundAmount"]);
      Assert.Equal("Smith,John", Rows("RefundPayments").Single()["RefundCheckIssuedTo"]);
      // The whole 75 of this overpayment is refunded, so its available amount falls to zero once
      // the refund is approved.
      Assert.Equal(0m, Table("Overpayments").Select("PayKey = 2")[0]["AvailableAmount"]);
      Assert.Equal("RefundCreditsApproval.aspx", Page);
      Assert.Equal("&nbsp;The refund of $75.00 has been approved.", Value("lblApproval"));
      // After an approved save only Close is left; Submit, Cancel and the comment area are for the
      // pending case.
      Assert.False(Shown("btnSubmit") || Shown("btnCancel") || Shown("GroupAreaComments"));
      Assert.True(Shown("btnClose"));
    }

    [Fact]
    public void FamiliesBecomeTwoRefundsAndEscrowCreditsAPaymentOfTheirOwn()
    {
      // The employee ID is switched to E200 before the wizard opens, and the approval checks below
      // apply to that employee.
      Host.User.Employee.EmployeeID = "E200";
      ToDetailsPage(1, "Smith", Overpayment75, EscrowOverpayment40, CdrOverpayment20);
      Ok(Host.Click("btnDone"));

      // Utility credits 75 + 40 make one refund of 115 and the CDR credit another of 20, in that
      // order; the label below shows their sum, 115 + 20 = 135.
      Assert.Equal(new[] { 115m, 20m }, Rows("Refunds").Select(l_drRow => (decimal)l_drRow["RefundAmount"]));
      DataRow[] l_drPayments = Rows("RefundPayments");
      // There are three payment rows, and exactly one of them goes to escrow account key 2, with
      // an empty address line.
      Assert.Equal(3, l_drPayments.Length);
      DataRow l_drEscrow = l_drPayments.Single(l_drRow => (int)l_drRow["EscrowAccountKey"] == 2);
      Assert.Equal(new object[] { 40m, (int)RefundMethod.EscrowAccount, "" }, new[] { l_drEscrow["PayAmount"], l_drEscrow["PaymentMethod"], l_drEscrow["AddressLine1"] });
      Assert.Equal(0m, Table("Overpayments").Select("PayKey = 8")[0]["AvailableAmount"]);
      Assert.Equal("&nbsp;The refund of $135.00 has been approved.", Value("lblApproval"));
    }

    [Fact]
    public void RefundAboveTheLimitWaitsForASupervisorAndSubmitStoresItWithTheComments()
    {
      // 75 + 50 = 125 is above the limit, so Done stores nothing and waits for Submit in the
      // approval window.
      ToDetailsPage(1, "Smith", Overpayment75, Adjustment50);
      Ok(Host.Click("btnDone"));

      Assert.Empty(Rows("Refunds"));
      Assert.Equal("&nbsp;Utility refund of $125.00 requires supervisor approval at level Supervisor.", Value("lblApproval"));
      Assert.False(Shown("btnClose"));
      Ok(Host.SetValue("hcRefundApprovalComments", "Please approve"));
      Ok(Host.Click("btnSubmit"));

      Assert.Equal((int)ApprovalStatus.Pending, Rows("Refunds").Single()["Status"]);
      Assert.Equal("Please approve", Rows("RefundApprovals").Single()["SubmissionComments"]);
      Assert.Single(Host.Windows);
      // Even a pending refund lowers the list's refund amount: -340 plus the 125 submitted gives
      // -215.
      Assert.Equal(-215m, RefundAmountOf("100-0002"));
    }

    [Fact]
    public void SubmitPutsTheCommentsOnTheCdrRefundWhenOnlyItWaits()
    {
      // Gives CDR overpayment 8 an available amount of -150, matching the 150 at the end of the
      // node id below; only one approval row is then expected, and it must carry the comments.
      Table("Overpayments").Select("PayKey = 8")[0]["AvailableAmount"] = -150m;
      ToDetailsPage(1, "Smith", Overpayment75, "CreditNode_CDR_Overpayments_8_1_1_1_150");
      Ok(Host.Click("btnDone"));
      Ok(Host.SetValue("hcRefundApprovalComments", "Please approve"));
      Ok(Host.Click("btnSubmit"));

      Assert.Equal("Please approve", Rows("RefundApprovals").Single()["SubmissionComments"]);
    }

    [Fact]
    public void AdvancedRefundSystemChangesTheUtilityApprovalWording()
    {
      // With the RefundAdvSystem switch on, the 'at level Supervisor' part of the message is
      // dropped.
      Table("FeatureSwitches").Select("Name = 'RefundAdvSystem'")[0]["Activated"] = true;
      ToDetailsPage(1, "Smith", Overpayment75, Adjustment50);
      Ok(Host.Click("btnDone"));

      Assert.Equal("&nbsp;Utility refund of $125.00 requires supervisor approval.", Value("lblApproval"));
    }

    [Theory]
    [InlineData(1, Overpayment75, "RefundLineItemSetups", "BillingFamily = 1", "No refund line item is set up for Utility billing.")]
    [InlineData(1, CdrOverpayment20, "RefundLineItemSetups", "BillingFamily = 2", "No refund line item is set up for CDR billing.")]
    [InlineData(1, Overpayment75, "BillTypes", "BillingFamily = 1", "No bill type is defined for Utility refunds.")]
    [InlineData(1, Overpayment75, "ApprovalLevels", "BillingFamily = 1", "No refund approval levels are defined.")]
    public void MissingApprovalSetupShowsItsMessageAndStoresNothing(int p_iRow, string p_sNode, string p_sTable, string p_sFilter, string p_sMessage)
    {
      // Removes every matching setup row, so the save fails on that single gap and shows the
      // message from the theory row.
      foreach (DataRow l_drRow in Table(p_sTable).Select(p_sFilter)) l_drRow.Delete();
      ToDetailsPage(p_iRow, "Smith", p_sNode);
      Ok(Host.Click("btnDone"));

      Assert.Equal(p_sMessage, LastMessage);
      Assert.Empty(Rows("Refunds"));
      Assert.Equal("RefundCreditsAccountDetails.aspx", Page);
    }

    [Fact]
    public void AmountAboveEveryApprovalLevelIsRefused()
    {
      // Uses the second list page, whose row 2 is account 100-0006 with its 12000 credit.
      ListPage = 2;
      ToDetailsPage(2, "Jones", "CreditNode_CDR_Overpayments_7_1_1_1_12000");
      Ok(Host.Click("btnDone"));

      Assert.Equal("The amount to refund is not valid.", LastMessage);
      Assert.Empty(Rows("Refunds"));
    }

    [Fact]
    public void CloseWhileApprovalIsPendingClosesOnlyTheApprovalWindow()
    {
      ToDetailsPage(1, "Smith", Adjustment50, Deposit100);
      Ok(Host.Click("btnDone"));
      // Runs the close rule directly while approval is still pending; the wizard window stays open
      // beside the list, so two windows remain.
      Ok(Host.Rule("OnClickApprovalClose"));

      Assert.Equal("RefundCreditsAccountDetails.aspx", Page);
      Assert.Equal(2, Host.Windows.Count);
    }

    [Fact]
    public void CancelClosesTheWizard()
    {
      OpenWizard(1);
      Ok(Host.Click("btnCancel"));

      Assert.Single(Host.Windows);
      Assert.Null(Host.Top.Url);
    }

    [Fact]
    public void AfterASaveSavingAgainOrGoingBackSaysAlreadyRefunded()
    {
      // Done with approval pending, followed by Cancel, leaves that approval unsubmitted; a second
      // Done, and then Previous, both treat the credits as already refunded.
      ToDetailsPage(1, "Smith", Adjustment50, Deposit100);
      Ok(Host.Click("btnDone"));
      Ok(Host.Click("btnCancel"));
      Ok(Host.Click("btnDone"));
      Assert.Equal("These credits have already been refunded.", LastMessage);
      Host.Messages.Clear();

      Ok(Host.Click("btnPrevious"));
      Assert.Equal("These credits have already been refunded.", LastMessage);
      Assert.Equal("RefundCreditsAccountDetails.aspx", Page);
      // Nothing is stored because the pending refund was never submitted, yet the wizard still
      // refuses to refund the same credits again.
      Assert.Empty(Rows("Refunds"));
      Assert.Empty(Table("RefundApprovals").Rows.Cast<DataRow>());
    }
  }
}
