/*
 * Walks the refund wizard page by page: info, the credits tree, the address page with its contact
 * search popup, and the details page. Controls are checked through the host and through the tree
 * or grid found on the top window. Credits are named by shared node-id constants such as
 * Overpayment75. Helpers open the wizard on a list row or carry it to a given page with the chosen
 * credits. Values are compared as the pages show them, including HTML entities and line breaks in
 * labels.
 */
using System.Data;
using System.Linq;
using Welririx.Core.Applet.Coordinator;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Billing.Tests
{
  /// <summary>The refund wizard's pages (ManageRefundCreditsApplet) and its contact search popup.</summary>
  public class WizardTests : HostTest
  {
    /// <summary>
    /// The single tree on the top window's page; Single throws if there is none, so it is read only
    /// while the credits page is open.
    /// </summary>
    private Tree Tree
    {
      get { return AppletHost.FindAll<Tree>(Host.Top.Page).Single(); }
    }

    /// <summary>
    /// Ids of a node's direct children in the tree's own order, which the tests compare exactly.
    /// </summary>
    private string[] Children(string p_sNodeId)
    {
      return Tree.Nodes.Where(l_objNode => l_objNode.ParentId == p_sNodeId).Select(l_objNode => l_objNode.NodeId).ToArray();
    }

    /// <summary>
    /// Reads a radio or check control's value as a bool; the cast throws if the control holds
    /// anything else.
    /// </summary>
    private bool Checked(string p_sId)
    {
      return (bool)((IValueControl)Host.Top.Find(p_sId)).Value;
    }

    #region Info page

    [Fact]
    public void InfoPageOpensTitledForTheAccountWithTheSignedInEmployeeAsRefunder()
    {
      OpenWizard(1);

      Assert.Equal("Refund Account", Host.Top.Title);
      Assert.Equal("RefundCredits.aspx", Page);
      // E100, Pat Lowe, is the signed-in employee the wizard starts with as refunder.
      Assert.Equal("E100", Value("ebRefundedByEmpCode"));
      Assert.Equal("Pat Lowe", Value("ebRefundedByEmpName"));
    }

    [Fact]
    public void RefunderCodeFillsTheNameAndAnUnknownCodeClearsIt()
    {
      OpenWizard(1);
      Ok(Host.SetValue("ebRefundedByEmpCode", "E200"));
      Assert.Equal("Chris Hale", Value("ebRefundedByEmpName"));

      Ok(Host.SetValue("ebRefundedByEmpCode", "E999"));
      // An unknown code blanks the name instead of keeping the previous one.
      Assert.Equal("", Value("ebRefundedByEmpName"));
    }

    [Fact]
    public void ReasonCodeFillsItsDescriptionAndAnEmptyCodeClearsIt()
    {
      OpenWizard(1);
      Ok(Host.SetValue("ebRefundReason", "OVP"));
      Assert.Equal("Overpayment", Value("ebReasonDesc"));
      // A single exact match fills the description without opening a search.
      Assert.Null(Host.Search);

      Ok(Host.SetValue("ebRefundReason", ""));
      Assert.Equal("", Value("ebReasonDesc"));
    }

    [Fact]
    public void ReasonCodeMatchingSeveralOpensTheSystemSearchWhoseRowFillsCodeAndDescription()
    {
      OpenWizard(1);
      Ok(Host.SetValue("ebRefundReason", "OV"));

      // OV matches both OVP and OVPX, so the system search opens and the description stays empty
      // until a row is chosen; Choose counts from 1, so 2 picks OVPX.
      Assert.Equal(new object[] { "OVP", "OVPX" }, Host.Search.Rows.Rows.Cast<DataRow>().Select(l_drRow => l_drRow["Code"]));
      Assert.Equal("", Value("ebReasonDesc"));
      Ok(Host.Choose(2));
      Assert.Equal("OVPX", Value("ebRefundReason"));
      Assert.Equal("Overpayment, cross-account", Value("ebReasonDesc"));
    }

    [Fact]
    public void PriorityPopupButtonOpensTheSearchWindowAndTheRowChosenFillsCodeAndDescription()
    {
      OpenWizard(1);
      // Clicking the priority box's popup button opens the search with all three priorities.
      Ok(Host.Click("ebRefundPriority"));

      Assert.Equal("Refund Priorities", Host.Search.Title);
      Assert.Equal(3, Host.Search.Rows.Rows.Count);
      Ok(Host.Choose(2));
      Assert.Equal("URG", Value("ebRefundPriority"));
      Assert.Equal("Urgent", Value("ebPriorityDesc"));
    }

    #endregion

    #region Credits page

    [Fact]
    public void NextShowsTheCreditsByFamilyThenGroupWithOneCheckboxACredit()
    {
      OpenWizard(1);
      Ok(Host.Click("btnNext"));

      Assert.Equal("RefundCreditsAccount.aspx", Page);
      // The levels are: root, CreditNode, billing family, credit group, and then one checkable
      // node per credit.
      Assert.Equal(new[] { "CreditNode" }, Children(Tree.RootId));
      Assert.Equal(new[] { "CreditNode_Utility", "CreditNode_CDR" }, Children("CreditNode"));
      Assert.Equal(new[] { CdrOverpayment20 }, Children("CreditNode_CDR_Overpayments"));
      // Group ids use the group caption as written, so the space in 'Deposit Adjustments' is part
      // of the id.
      Assert.Equal(new[] { "CreditNode_Utility_AccountAdjustments", "CreditNode_Utility_Overpayments", "CreditNode_Utility_Deposits", "CreditNode_Utility_Deposit Adjustments" }, Children("CreditNode_Utility"));
      Assert.Equal(new[] { Overpayment75, EscrowOverpayment40 }, Children("CreditNode_Utility_Overpayments"));
      Assert.Equal(new[] { Adjustment50 }, Children("CreditNode_Utility_AccountAdjustments"));
      Assert.True(Tree.FindNode(Adjustment50).HasCheckBox);
      Assert.Equal("100-0002", Value("ebAccountNumber"));
    }

    [Fact]
    public void UnbilledOverpaymentsGoUnderTheCurrentBillsFamily()
    {
      // The unbilled overpayment's own family is set to CDR, yet it is listed under Utility and no
      // CDR node appears.
      Table("Overpayments").Select("PayKey = 5")[0]["BillingFamily"] = (int)BillingFamily.CDR;
      OpenWizard(3);
      Ok(Host.Click("btnNext"));

      Assert.Equal(new[] { "CreditNode_Utility" }, Children("CreditNode"));
      Assert.Contains("CreditNode_Utility_Overpayments_5_1_1_1_35", Children("CreditNode_Utility_Overpayments"));
    }

    [Fact]
    public void UtilityAdjustmentsShowAloneWhenACdrAdjustmentIsListedFirst()
    {
      // Moves adjustment 3 to CDR and adds a Utility adjustment 9 of -5 on account 4; only the new
      // one is listed under Utility adjustments, and its id ends with its key and amount, 9 and 5.
      Table("CreditAdjustments").Select("AdjustmentKey = 3")[0]["BillingFamily"] = (int)BillingFamily.CDR;
      DataRow l_drAdjustment = Table("CreditAdjustments").NewRow();
      l_drAdjustment["AdjustmentKey"] = 9;
      l_drAdjustment["AccountKey"] = 4;
      l_drAdjustment["BillingFamily"] = (int)BillingFamily.Utility;
      l_drAdjustment["AvailableAmount"] = -5m;
      Table("CreditAdjustments").Rows.Add(l_drAdjustment);
      OpenWizard(3);
      Ok(Host.Click("btnNext"));

      Assert.Equal(new[] { "CreditNode_Utility_AccountAdjustments_9_5" }, Children("CreditNode_Utility_AccountAdjustments"));
    }

    [Fact]
    public void AccountWithNoCreditLeftShowsCreditsAloneWithNextDisabledAndLosesItsFlag()
    {
      // Row 1 of list page 2 is account 100-0005, whose credits are used up.
      ListPage = 2;
      OpenWizard(1);
      Ok(Host.Click("btnNext"));

      Assert.Equal(new[] { "CreditNode" }, Children(Tree.RootId));
      Assert.Empty(Children("CreditNode"));
      // With no credits to choose, Next fails, and this account's credit flag is cleared while
      // another account's flag stays set.
      Assert.False(Host.Click("btnNext").IsSuccess);
      Assert.False((bool)Table("Accounts").Select("AccountKey = 5")[0]["CreditFlag"]);
      Assert.True((bool)Table("Accounts").Select("AccountKey = 2")[0]["CreditFlag"]);
    }

    [Fact]
    public void NextWithNoCreditCheckedSaysSoAndStays()
    {
      OpenWizard(1);
      Ok(Host.Click("btnNext"));
      Ok(Host.Click("btnNext"));

      Assert.Equal("Select at least one credit to refund.", LastMessage);
      Assert.Equal("RefundCreditsAccount.aspx", Page);
    }

    #endregion

    #region Address page and contact search

    [Fact]
    public void AddressPageSummarisesEligibleRequestedEscrowAndRemainingAmounts()
    {
      ToAddressPage(1, Overpayment75, EscrowOverpayment40);

      Assert.Equal("RefundCreditsAccountAddress.aspx", Page);
      // 340 is the account's full refund amount, 115 = 75 + 40 is requested, and the 40 escrow
      // credit is shown by family and group, leaving 75 to pay out.
      Assert.Equal("Account 100-0002: $340.00 eligible for refund.", Value("lblAccountVal"));
      Assert.Equal("Customer requests a refund of $115.00.", Value("lblCustomerRequestedAmount"));
      Assert.Equal(new[] { "Utility", "&nbsp;Overpayments&nbsp;", "$40.00", "&nbsp;must be refunded to escrow" },
        new[] { "lblEscrowBFVal_0", "lblEscrowModeVal_0", "lblEscrowAmountVal_0", "lblEscrowMustVal_0" }.Select(Value));
      Assert.Equal("The remaining $75.00 will be refunded to:", Value("lblRemainingRefundVal"));
      Assert.True(Shown("ebCustomerLastName") && Shown("ebMailingAddress1"));
    }

    [Fact]
    public void NameAndAddressBoxesHideWhenAllGoesToEscrow()
    {
      // With only the escrow credit chosen, nothing is left to pay out, so the payee and address
      // boxes are hidden.
      ToAddressPage(1, EscrowOverpayment40);

      Assert.False(Shown("ebCustomerLastName"));
      Assert.False(Shown("ebContactType"));
      Assert.False(Shown("ebMailingAddress1"));
      Assert.False(Shown("ttRemainingRefunds"));
    }

    [Fact]
    public void RefundedToSearchOpensThePopupOnTheTypedValuesAndListsOnlyUnexpiredMatches()
    {
      ToAddressPage(1, Overpayment75);
      Ok(Host.SetValue("ebCustomerLastName", "Smi"));
      Ok(Host.SetValue("ebCity", "Springfield"));
      // The popup opens with the values typed on the address page as its criteria.
      Ok(Host.Click("btnSearchContact"));

      Assert.Equal("RefundCreditsContactSearchPage.aspx", Page);
      Assert.Equal("Smi", Value("ebSearchLastName"));
      Assert.Equal("Springfield", Value("ebSearchCity"));
      Grid l_objGrid = AppletHost.FindAll<Grid>(Host.Top.Page).Single();
      // Only contacts 2 and 3 are listed for Smi in Springfield.
      Assert.Equal(new object[] { 2, 3 }, l_objGrid.Data.Rows.Cast<DataRow>().Select(l_drRow => l_drRow["ContactKey"]));
    }

    [Fact]
    public void PopupClearsItsCriteriaAndSearchesAgainOnDemand()
    {
      ToAddressPage(1, Overpayment75);
      Ok(Host.SetValue("ebCustomerLastName", "Jones"));
      Ok(Host.Click("btnSearchContact"));
      // Clear empties the criteria, and a new search with no criteria then lists all four
      // contacts.
      Ok(Host.Click("btnClear"));
      Assert.Equal("", Value("ebSearchLastName"));

      Ok(Host.Click("btnSearch"));
      Assert.Equal(4, AppletHost.FindAll<Grid>(Host.Top.Page).Single().Data.Rows.Count);
    }

    [Fact]
    public void ChosenContactFillsNameContactTypeAndMailingAddress()
    {
      ToAddressPage(1, Overpayment75);
      Ok(Host.SetValue("ebCustomerLastName", "Smithers"));
      Ok(Host.Click("btnSearchContact"));
      // Selecting a row closes the popup and copies that contact back onto the address page.
      Ok(Host.SelectRows(1));

      Assert.Equal("RefundCreditsAccountAddress.aspx", Page);
      Assert.Equal(new[] { "Smithers", "Mary", "B", "Customer" }, new[] { "ebCustomerLastName", "ebCustomerFirstName", "ebCustomerMI", "ebContactType" }.Select(Value));
      Assert.Equal(new[] { "40 Oak Ave", "Apt 2", "Springfield", "IL", "62702", "USA" },
        new[] { "ebMailingAddress1", "ebMailingAddress2", "ebCity", "ebStateProvince", "ebZipPC", "ebCountry" }.Select(Value));
    }

    #endregion

    #region Details page and Previous

    [Fact]
    public void DetailsPageOffersTheMailedCheckAndTheChosenContactsEscrowAndBankAccounts()
    {
      ToDetailsPage(1, "Smith", Overpayment75, EscrowOverpayment40);

      Assert.Equal("RefundCreditsAccountDetails.aspx", Page);
      // Escrow credits are shown with the escrow account number, while the remaining 75 is paid by
      // whichever radio is chosen below; the mailed check is chosen by default.
      Assert.Equal("&nbsp;refunded to escrow account #&nbsp;ESC-1001", Value("lblEscrowAccountVal_0"));
      Assert.Equal("Refund $75.00 by:", Value("lblRemainingRefund"));
      Assert.True(Checked("rbMailAddress"));
      // The mailed-check radio is labelled 'Smith,John', and the address is joined with <br/>.
      Assert.Equal("Smith,John", ((Welririx.UI.Web.Controls.RadioButton)Host.Top.Find("rbMailAddress")).Text);
      Assert.Equal("12 Main St<br/>Springfield,IL 62701<br/>USA", Value("lblAddress"));
      Assert.False(Checked("rbEscrowAccount_2"));
      Assert.NotNull(Host.Top.Find("rbBankAccount_2"));
      Assert.NotNull(Host.Top.Find("rbBankAccount_3"));
    }

    [Fact]
    public void ChoosingARadioSetsThePaymentMethodAndItsAccount()
    {
      ToDetailsPage(1, "Smith", Overpayment75);
      // Choosing a bank account radio clears the mailed check, and that account's key, 3, is saved
      // as IdentityBankingKey.
      Ok(Host.Click("rbBankAccount_3"));
      Assert.False(Checked("rbMailAddress"));
      Ok(Host.Click("btnDone"));

      DataRow l_drPayment = Table("RefundPayments").Rows.Cast<DataRow>().Single();
      Assert.Equal((int)RefundMethod.BankAccount, l_drPayment["PaymentMethod"]);
      Assert.Equal(3, l_drPayment["IdentityBankingKey"]);
    }

    [Fact]
    public void ChoosingTheMailedCheckAgainMakesTheContactsNameThePayee()
    {
      ToDetailsPage(1, "Smith", Overpayment75);
      Ok(Host.Click("rbEscrowAccount_2"));
      // Going back to the mailed check after escrow 2 saves escrow key 1 and the payee as 'Smith
      // John A', not the 'Smith,John' saved when the default is kept.
      Ok(Host.Click("rbMailAddress"));
      Ok(Host.Click("btnDone"));

      DataRow l_drPayment = Table("RefundPayments").Rows.Cast<DataRow>().Single();
      Assert.Equal((int)RefundMethod.MailingAddress, l_drPayment["PaymentMethod"]);
      Assert.Equal(1, l_drPayment["EscrowAccountKey"]);
      Assert.Equal("Smith John A", l_drPayment["RefundCheckIssuedTo"]);
    }

    [Fact]
    public void PreviousGoesBackAPageAtATimeKeepingCreditsAndRefundedTo()
    {
      ToDetailsPage(1, "Smith", Overpayment75);
      // Each Previous goes back one page and keeps the contact, the contact type and the checked
      // credits.
      Ok(Host.Click("btnPrevious"));
      Assert.Equal("RefundCreditsAccountAddress.aspx", Page);
      Assert.Equal("Smith", Value("ebCustomerLastName"));
      Assert.Equal("Customer", Value("ebContactType"));

      Ok(Host.Click("btnPrevious"));
      Assert.Equal(TreeCheckedState.Checked, Tree.FindNode(Overpayment75).CheckedState);
      Assert.Equal(TreeCheckedState.Unchecked, Tree.FindNode(Adjustment50).CheckedState);

      Ok(Host.Click("btnPrevious"));
      Assert.Equal("RefundCredits.aspx", Page);
      Ok(Host.Click("btnPrevious"));
      // The first page has no earlier page, so Previous fails there.
      Assert.False(Host.Click("btnPrevious").IsSuccess);
    }

    #endregion
  }
}
