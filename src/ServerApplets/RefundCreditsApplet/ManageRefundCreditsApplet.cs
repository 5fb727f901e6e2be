/*
 * Runs a refund wizard inside a modal window. It has four pages (account info, a checkbox tree of
 * credits, a refunded-to name and address page, and a payout-method page) and then an approval
 * page. The applet state holds, between postbacks, the current page name, the checked tree node
 * IDs, the refunded-to name, the approval flags and the amounts. RenderPageControls redraws
 * whichever page that state names. The Account, Refund and RefundPayment components registered in
 * SetDefaultValues carry the data, and InitView must run first. Each checked node ID encodes
 * family, credit kind, key, escrow data and amount, and SaveRefund parses these IDs into refunds,
 * payments and items.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using Welririx.AccessControl;
using Welririx.ActivityLog;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Validation;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Billing
{
  /// <summary>
  /// Applet for Refund Credit
  /// </summary>
  public class ManageRefundCreditsApplet : ChildVisualApplet
  {
    #region Nested Types
    /// <summary>
    /// Result codes specific to this applet
    /// </summary>
    public struct ResultCodesApplet
    {
      /// <summary>
      /// NULL component error while invoking the App Server
      /// </summary>
      public static long NULLComponent = 0;
      /// <summary>
      /// Failed to load error while invoking the App Server
      /// </summary>
      public static long FAILEDLoad = 1;
      /// <summary>
      /// Control Not Found error while invoking the App Server
      /// </summary>
      public static long NOTFOUNDControl = 2;
      /// <summary>
      /// Failed Operation error while invoking the App Server
      /// </summary>
      public static long FAILEDOperation = 3;

    }

    #endregion

    #region Private Constants
    /// <summary>
    /// resource file Refund constnat
    /// </summary>
    private const string m_REFUND = "Refund";
    /// <summary>
    /// resource file Refund Payment constnat
    /// </summary>
    private const string m_REFUNDPAYMENT = "RefundPayment";
    /// <summary>
    /// resource file Account constnat
    /// </summary>
    private const string m_ACCOUNT = "Account";
    #endregion
    #region Public Constants
    /// <summary>
    /// this constant is for Refund Component Mokier.
    /// </summary>
    public const string m_REFUNDMoniker = "Welririx.Billing.Refund";

    /// <summary>
    /// this constant is for Account Component Mokier.
    /// </summary>
    public const string m_ACCOUNTMoniker = "Welririx.Billing.Account";

    /// <summary>
    /// this constant is for Contact Component Mokier.
    /// </summary>
    public const string m_CONTACTMoniker = "Welririx.Resources.Contact";

    /// <summary>
    /// this constant is for Refund Credits Contact Search Popup Applet Mokier.
    /// </summary>
    public const string m_REFUNDCREDITSCONTACTSEARCHPOPUPMoniker = "Welririx.Billing.RefundCreditsContactSearchPopupApplet";

    /// <summary>
    /// this constant is for EscrowAccounts Component Mokier.
    /// </summary>
    public const string m_ESCROWACCOUNTSMoniker = "Welririx.Resources.EscrowAccountCollection";

    #endregion
    #region Private Constants
    /// <summary>
    /// this constant is for Refund Approval Component Mokier.
    /// </summary>
    private const string m_REFUNDAPPROVALMoniker = "Welririx.Billing.RefundApproval";

    /// <summary>
    /// this constant is for Refund Item Component Mokier.
    /// </summary>
    private const string m_REFUNDITEMMoniker = "Welririx.Billing.RefundItem";

    /// <summary>
    /// this constant is for Refund Payment Component Mokier.
    /// </summary>
    private const string m_REFUNDPAYMENTMoniker = "Welririx.Billing.RefundPayment";

    /// <summary>
    /// this constant is for Contact Identity Component Mokier.
    /// </summary>
    private const string m_CONTACTIDENTITYMoniker = "Welririx.Resources.ContactIdentity";

    /// <summary>
    /// Relative Path for child page RefundCredits.aspx
    /// </summary>
    private const string m_REFUNDCREDITSINFO = "/RefundCredits.aspx";

    /// <summary>
    /// Relative Path for child page RefundCreditsAccount.aspx
    /// </summary>
    private const string m_REFUNDCREDITSACCOUNT = "/RefundCreditsAccount.aspx";

    /// <summary>
    /// Relative Path for child page RefundCreditsAccountAddress.aspx
    /// </summary>
    private const string m_REFUNDCREDITSACCOUNTADDRESS = "/RefundCreditsAccountAddress.aspx";

    /// <summary>
    /// Relative Path for child page RefundCreditsAccountDetails.aspx
    /// </summary>
    private const string m_REFUNDCREDITSACCOUNTDETAILS = "/RefundCreditsAccountDetails.aspx";

    /// <summary>
    /// Relative Path for child page RefundCreditsApproval.aspx
    /// </summary>
    private const string m_REFUNDCREDITSAPPROVAL = "/RefundCreditsApproval.aspx";
    /// <summary>
    /// State variale to represent current page
    /// </summary>
    private const string m_SVCURRENTPAGE = "CurrentPage";
    /// <summary>
    /// State variale to represent selected Ids of TreeNode
    /// </summary>
    private const string m_SVSELECTEDNODESIDS = "SelectedNodeIDs";
    /// <summary>
    /// State variale to represent final approval page
    /// </summary>
    private const string m_SVAPPROVALPAGE = "ApprovalPage";
    /// <summary>
    /// State variale to represent whether utility approval is needed
    /// </summary>
    private const string m_SVUTILAPPROVALFLAG = "UtilApprovalFlag";
    /// <summary>
    /// State variale to represent whether cdr approval is needed
    /// </summary>
    private const string m_SVCDRAPPROVALFLAG = "CDRApprovalFlag";
    /// <summary>
    /// State variale to represent total utility refund amount
    /// </summary>
    private const string m_SVUTILITYREFUNDAMOUNT = "UtilityRefundAmount";
    /// <summary>
    /// State variale to represent total cdr refund amount
    /// </summary>
    private const string m_SVCDRREFUNDAMOUNT = "CDRRefundAmount";
    /// <summary>
    /// State variale to represent total refund amount
    /// </summary>
    private const string m_SVTOTALREFUNDAMOUNT = "TotalRefundAmount";
    /// <summary>
    /// State variale to represent customerName
    /// </summary>
    private const string m_SVREFUNDEDTO = "RefundedTo";
    /// <summary>
    /// State variale to represent identity key of refunded to
    /// </summary>
    private const string m_SVIDENTITYKEY = "IdentityKey";
    /// <summary>
    /// State variale to represent approval level
    /// </summary>
    private const string m_SVAPPROVALLEVEL = "ApprovalLevel";
    /// <summary>
    /// State variale to represent cdr approval level
    /// </summary>
    private const string m_SVCDRAPPROVALLEVEL = "CDRApprovalLevel";
    /// <summary>
    /// State variale to represent whether the credit has already been refunded
    /// </summary>
    private const string m_SVALREADYREFUNDEDFLAG = "AlreadyRefundedFlag";
    /// <summary>
    /// Control ID of tree control
    /// </summary>
    private const string m_UCCREFUNDCREDITSACCOUNT = "uccRefundCreditsAccount";
    /// <summary>
    /// Tree Node ID of root Tree Node
    /// </summary>
    private const string m_ROOT = "Root";
    /// <summary>
    ///Tree node ID of creidt node in the tree
    /// </summary>
    private const string m_CREDITSNODE = "CreditNode";
    /// <summary>
    /// Tree Node ID of bill type
    /// </summary>
    private const string m_BILLTYPETree = "treeRefundCreditAccount";
    /// <summary>
    /// Tree Node ID of return button
    /// </summary>
    private const string m_PREVIOUSButton = "btnPrevious";
    /// <summary>
    /// Tree Node ID of next button
    /// </summary>
    private const string m_NEXTButton = "btnNext";
    /// <summary>
    /// Tree Node ID of done button
    /// </summary>
    private const string m_DONEButton = "btnDone";
    /// <summary>
    /// Deductions EditBox 
    /// </summary>
    private const string m_REFUNDEDBYEMPCODEEditBox = "ebRefundedByEmpCode";
    /// <summary>
    /// Deductions EditBox 
    /// </summary>
    private const string m_REFUNDEDBYEMPNAMEEditBox = "ebRefundedByEmpName";
    /// <summary>
    /// approval label
    /// </summary>
    private const string m_APPROVALLabel = "lblApproval";
    /// <summary>
    /// final submit button
    /// </summary>
    private const string m_SUBMITButton = "btnSubmit";
    /// <summary>
    /// Refund Approal Comments
    /// </summary>
    private const string m_REFUNDAPPROVALCOMMENTSHtmlComments = "hcRefundApprovalComments";
    /// <summary>
    ///  Customer last name
    /// </summary>
    private const string m_CUSTOMERLASTNAMEEditBox = "ebCustomerLastName";
    /// <summary>
    ///  Contact type
    /// </summary>
    private const string m_CONTACTTYPEEditBox = "ebContactType";
    /// <summary>
    /// Customer fisrt name 
    /// </summary>
    private const string m_CUSTOMERFIRSTNAMEEditBox = "ebCustomerFirstName";
    /// <summary>
    /// Customer Middle name 
    /// </summary>
    private const string m_CUSTOMERMIEditBox = "ebCustomerMI";
    /// <summary>
    /// Grid column LASTNAME.
    /// </summary>
    private const string m_LASTNAMEGridColumn = "gcLastName";

    /// <summary>
    /// Grid column FIRSTNAME.
    /// </summary>
    private const string m_FIRSTNAMEGridColumn = "gcFirstName";

    /// <summary>
    /// Grid column MIDDLENAME.
    /// </summary>
    private const string m_MIDDLENAMEGridColumn = "gcMiddleName";

    /// <summary>
    /// Grid column ADDRESS1.
    /// </summary>
    private const string m_ADDRESS1GridColumn = "gcAddress1";

    /// <summary>
    /// Grid column ADDRESS2.
    /// </summary>
    private const string m_ADDRESS2GridColumn = "gcAddress2";

    /// <summary>
    /// Grid column CITY.
    /// </summary>
    private const string m_CITYGridColumn = "gcCity";

    /// <summary>
    /// Grid column STATE.
    /// </summary>
    private const string m_STATEGridColumn = "gcState";

    /// <summary>
    /// Grid column ZIP.
    /// </summary>
    private const string m_ZIPGridColumn = "gcZip";

    /// <summary>
    /// Grid column COUNTRY.
    /// </summary>
    private const string m_COUNTRYGridColumn = "gcCountry";

    /// <summary>
    /// Grid column CONTACTTYPE.
    /// </summary>
    private const string m_CONTACTTYPEGridColumn = "gcContactType";

    /// <summary>
    /// Grid column CONTACTKEY.
    /// </summary>
    private const string m_CONTACTKEYGridColumn = "gcContactKey";

    /// <summary>
    /// Grid column IDENTITY.
    /// </summary>
    private const string m_IDENTITYGridColumn = "gcIdentity";

    /// <summary>
    /// RadioButton prefix for bank account
    /// </summary>
    private const string m_BANKACCOUNTRadioButton = "rbBankAccount_";
    /// <summary>
    /// RadioButton prefix for escrow account
    /// </summary>
    private const string m_ESCROWACCOUNTRadioButton = "rbEscrowAccount_";
    /// <summary>
    /// RadioButton for Mailing Address
    /// </summary>
    private const string m_MAILADDRESSRadioButton = "rbMailAddress";
    /// <summary>
    /// Textemplate for account Address and date refunded
    /// </summary>
    private const string m_ESCROWGroupArea = "gaEscrow";

    /// <summary>
    /// Text templatue for account info
    /// </summary>
    private const string m_ACCOUNTINFOTextTemplate = "ttAccountInfo";
    /// <summary>
    /// Label for account info
    /// </summary>
    private const string m_ACCOUNTVALLabel = "lblAccountVal";

    /// <summary>
    /// Text templatue for customer requested amount
    /// </summary>
    private const string m_CUSTOMERREQUESTTextTemplate = "ttCustomerRequest";
    /// <summary>
    /// Label for customer requested amount
    /// </summary>
    private const string m_CUSTOMERREQUESTEDAMOUNTLabel = "lblCustomerRequestedAmount";

    /// <summary>
    /// Text templatue for escrow section
    /// </summary>
    private const string m_ESCROWTextTemplate = "ttEscrow_";
    /// <summary>
    /// Label for Escrow Balance Forward Value
    /// </summary>
    private const string m_ESCROWBFVALLabel = "lblEscrowBFVal_";
    /// <summary>
    /// Label for Escrow Mode Value
    /// </summary>
    private const string m_ESCROWMODEVALLabel = "lblEscrowModeVal_";
    /// <summary>
    /// Label for Escrow amount
    /// </summary>
    private const string m_ESCROWAMOUNTVALLabel = "lblEscrowAmountVal_";
    /// <summary>
    /// Label for Escrow must value
    /// </summary>
    private const string m_ESCROWMUSTVALLabel = "lblEscrowMustVal_";
    /// <summary>
    /// Label for Escrow account val
    /// </summary>
    private const string m_ESCROWACCOUNTVALLabel = "lblEscrowAccountVal_";

    /// <summary>
    /// Text templatue if no escrow account
    /// </summary>
    private const string m_NOESCROWTextTemplate = "ttNoEscrow";
    /// <summary>
    /// Label for no escrow account
    /// </summary>
    private const string m_NOESCROWVALLabel = "lblNoEscrowVal";

    /// <summary>
    /// Text templatue for remaining refunds
    /// </summary>
    private const string m_REMAININGREFUNDSTextTemplate = "ttRemainingRefunds";
    /// <summary>
    /// Label for remaining refunds
    /// </summary>
    private const string m_REMAININGREFUNDVALLabel = "lblRemainingRefundVal";


    /// <summary>
    /// Text templatue for remaining refund
    /// </summary>
    private const string m_REMAININGREFUNDTextTemplate = "ttRemainingRefund";
    /// <summary>
    /// Label for remaining refund
    /// </summary>
    private const string m_REMAININGREFUNDLabel = "lblRemainingRefund";

    /// <summary>
    /// Grouparea for escrow refund
    /// </summary>
    private const string m_REFUNDESCROWGroupArea = "gaRefundEscrow";

    /// <summary>
    /// TextTemplate for Mailing Address
    /// </summary>
    private const string m_MAILADDRESSTextTemplate = "ttMailAddress";
    /// <summary>
    /// Label for Mailing Address
    /// </summary>
    private const string m_MAILADDRESSLabel = "lblMailAddress";

    /// <summary>
    /// TextTemplate for Escrow Account
    /// </summary>
    private const string m_ESCROWACCOUNTTextTemplate = "ttEscrowAccount";
    /// <summary>
    /// Label for Escrow Account
    /// </summary>
    private const string m_ESCROWACCOUNTSLabel = "lblEscrowAccounts";

    /// <summary>
    /// TextTemplate for ACH Bank Account
    /// </summary>
    private const string m_ACHBANKACCOUNTTextTemplate = "ttACHBankAccount";
    /// <summary>
    /// Label for ACH Bank Account
    /// </summary>
    private const string m_ACHBANKACCOUNTSLabel = "lblACHBankAccounts";

    /// <summary>
    /// Validation Text Box for Mailing Address 1
    /// </summary>
    private const string m_MAILINGADDRESS1EditBox = "ebMailingAddress1";
    /// <summary>
    /// Validation Text Box for Mailing Address 2
    /// </summary>
    private const string m_MAILINGADDRESS2EditBox = "ebMailingAddress2";
    /// <summary>
    /// Validation Text Box for Mailing City
    /// </summary>
    private const string m_CITYEditBox = "ebCity";
    /// <summary>
    /// Validation Text Box for Mailing State/Province
    /// </summary>
    private const string m_STATEPROVINCEEditBox = "ebStateProvince";
    /// <summary>
    /// Validation Text Box for Mailing Zip/PC
    /// </summary>
    private const string m_ZIPPCEditBox = "ebZipPC";
    /// <summary>
    /// Validation Text Box for Mailing Country
    /// </summary>
    private const string m_COUNTRYEditBox = "ebCountry";

    /// <summary>
    /// Group Area 1 for Mailing Address2
    /// </summary>
    private const string m_REFUNDCREDITSACCOUNTS1GroupArea = "gaRefundCreditsAccounts1";
    /// <summary>
    /// Group Area 2 for Mailing Address2
    /// </summary>
    private const string m_REFUNDCREDITSACCOUNTS2GroupArea = "gaRefundCreditsAccounts2";
    /// <summary>
    /// Group Area 3 for Mailing Address2
    /// </summary>
    private const string m_REFUNDCREDITSACCOUNTS3GroupArea = "gaRefundCreditsAccounts3";
    /// <summary>
    /// Group Area 4 for Mailing Address2
    /// </summary>
    private const string m_REFUNDCREDITSACCOUNTS4GroupArea = "gaRefundCreditsAccounts4";
    /// <summary>
    /// Group Area 5 for Mailing Address2
    /// </summary>
    private const string m_REFUNDCREDITSACCOUNTS5GroupArea = "gaRefundCreditsAccounts5";
    /// <summary>
    /// Group Area 6 for Mailing Address2
    /// </summary>
    private const string m_REFUNDCREDITSACCOUNTS6GroupArea = "gaRefundCreditsAccounts6";

    /// <summary>
    /// Control ID for refund reason edit box.
    /// </summary>
    private const string REFUND_REASON_EDITBOX = "ebRefundReason";

    /// <summary>
    /// Control ID for refund priority edit box.
    /// </summary>
    private const string REFUND_PRIORITY_EDITBOX = "ebRefundPriority";

    /// <summary>
    /// Control ID for refund priority description edit box.
    /// </summary>
    private const string REFUND_PRIORITY_DESC_EDITBOX = "ebPriorityDesc";

    /// <summary>
    /// Control ID for refund reason description edit box.
    /// </summary>
    private const string REFUND_REASON_DESC_EDITBOX = "ebReasonDesc";

    #endregion

    #region Resource Constants

    #region Validation messages.
    /// <summary>
    /// Message ID for "Sucessfully Approved" .
    /// </summary>
    private const string m_HASSUCCESSFULYAPPROVED = "HasSuccessfulyApproved";
    /// <summary>
    /// Message ID for "Supervisor approval required for utility refund amount" .
    /// </summary>
    private const string m_SUPERVISORAPPROVALREQUIREDFORUTILITY = "SupervisorApprovalRequiredForUtility";

    /// <summary>
    /// Message ID for "Supervisor approval required for utility refund amount" of advanced refund system.
    /// </summary>
    private const string m_SUPERVISORAPPROVALREQUIREDFORUTILITYADVANCED = "AdvSupervisorApprovalRequiredForUtility";
    /// <summary>
    /// Message ID for "Supervisor approval required for  cdr refund amount" .
    /// </summary>
    private const string m_SUPERVISORAPPROVALREQUIREDFORCDR = "SupervisorApprovalRequiredForCDR";

    /// <summary>
    ///Message ID for "Refund Accounts" .
    /// </summary>
    private const string m_REFUNDACCOUNTS = "RefundAccounts";

    /// <summary>
    ///Message ID for "Must Be Refunded To Escrow" .
    /// </summary>
    private const string m_MUSTREFUNDEDTOESCROW = "MustRefundedToEscrow";

    /// <summary>
    ///Message ID for Refunded To Escrow Account .
    /// </summary>
    private const string m_REFUNDEDTOESCROWACCOUNT = "RefundedToEscrowAccount";

    /// <summary>
    ///Message ID for "No Refunds To Escrow" .
    /// </summary>
    private const string m_NOREFUNDSTOESCROW = "NoRefundsToEscrow";

    /// <summary>
    ///Message ID for "Account Info" .
    /// </summary>
    private const string m_ACCOUNTINFO = "AccountInfo";

    /// <summary>
    ///Message ID for "Customer Requests" .
    /// </summary>
    private const string m_CUSTOMERREQUESTS = "CustomerRequests";

    /// <summary>
    ///Message ID for "Remaining Refunded To" .
    /// </summary>
    private const string m_REMAININGREFUNDEDTO = "RemainingRefundedTo";
    /// <summary>
    ///Message ID for "Send Refund To".
    /// </summary>
    private const string m_SENDREFUNDTO = "SendRefundTo";
    /// <summary>
    ///Message ID for "Mail Check To".
    /// </summary>
    private const string m_MAILCHECKTO = "MailCheckTo";
    /// <summary>
    ///Message ID for "Escrow".
    /// </summary>
    private const string m_ESCROW = "Escrow";

    /// <summary>
    ///Message ID for ACH Bank Transfer .
    /// </summary>
    private const string m_ACHBANKTRANSFER = "ACHBankTransfer";
    /// <summary>
    ///Message ID for Account Adjustments .
    /// </summary>
    private const string m_ADJUSTMENTNODEID = "AccountAdjustments";
    /// <summary>
    ///Message ID for Overpayments .
    /// </summary>
    private const string m_OVERPAYMENTS = "Overpayments";

    /// <summary>
    ///Message ID for Deposits .
    /// </summary>
    private const string m_DEPOSITS = "Deposits";

    /// <summary>
    ///Message ID for Deposit Adjustments .
    /// </summary>
    private const string m_DEPOSITADJUSTMENTS = "Deposit Adjustments";

    /// <summary>
    ///Message ID for Credits.
    /// </summary>
    private const string m_INITIALDEPOSITS = "Initial Deposits";

    /// <summary>
    ///Message ID for credits option not been selected.
    /// </summary>
    private const string m_CREDITSNOTSELECTED = "CreditsNotSelected";

    /// <summary>
    ///Message ID for missing mailing address information.
    /// </summary>
    private const string m_VALIDATEMAILINGADDRESS = "ValidateMailingAddress";

    /// <summary>
    ///Message ID for missing utility line item setup.
    /// </summary>
    private const string m_NOLINEITEMSETUPFORUTILITY = "NoLineItemSetupForUtility";

    /// <summary>
    ///Message ID for missing cable line item setup.
    /// </summary>
    private const string m_NOLINEITEMSETUPFORCDR = "NoLineItemSetupForCDR";

    /// <summary>
    ///Message ID for missing mailing address information.
    /// </summary>
    private const string m_OVERPAYBATCHANDTRACEVAL = "OverPayBatchAndTraceVal";

    /// <summary>
    ///Message ID for maximum amount to be refund.
    /// </summary>
    private const string m_INVALIDAMOUNTTOREFUND = "InvalidAmountToRefund";

    /// <summary>
    ///Message ID for Credits.
    /// </summary>
    private const string m_CREDITS = "Credits";

    /// <summary>
    ///Message ID for Approvals.
    /// </summary>
    private const string m_APPROVAL = "Approval";

    /// <summary>
    ///Message ID for already refunded.
    /// </summary>
    private const string m_ALREADYREFUNDED = "AlreadyRefunded";
    #endregion

    #region Validation fields
    /// <summary>
    ///Page Width.
    /// </summary>
    const int m_PAGEWIDTH = 650;

    /// <summary>
    ///Page Height.
    /// </summary>
    const int m_PAGEHEIGHT = 525;

    /// <summary>
    ///Title for the Page.
    /// </summary>
    private const string m_TITLEPage = "TITLEPage";

    /// <summary>
    ///Close Parent Window Label.
    /// </summary>
    private const string m_CLOSEPARENTWINDOW = "CloseParentWindow";

    /// <summary>
    ///BillType Key.
    /// </summary>
    private const string m_BILLINGFAMILY = "BillingFamily";

    /// <summary>
    ///BillType Key.
    /// </summary>
    private const string m_BILLTYPEKEY = "BillTypeKey";

    /// <summary>
    ///Adjustment Key.
    /// </summary>
    private const string m_ADJUSTMENTKEY = "AdjustmentKey";

    /// <summary>
    ///Pay key.
    /// </summary>
    private const string m_PAYKEY = "PayKey";

    /// <summary>
    ///Escrow Transaction Number.
    /// </summary>
    private const string m_ESCROWTRANSACTIONNUMBER = "EscrowTransactionNumber";

    /// <summary>
    ///Escrow Account Number.
    /// </summary>
    private const string m_ESCROWACCOUNTNUMBER = "EscrowAccountNumber";

    /// <summary>
    ///Escrow Account Key.
    /// </summary>
    private const string m_ESCROWACCOUNTKEY = "EscrowAccountKey";

    /// <summary>
    ///Deposit Charge Key.
    /// </summary>
    private const string m_DEPOSITCHARGEKEY = "DepositChargeKey";

    /// <summary>
    ///Deposit Adjustment Key.
    /// </summary>
    private const string m_DEPOSITADJUSTMENTKEY = "DepositAdjustmentKey";

    /// <summary>
    ///Total Amount.
    /// </summary>
    private const string m_TRANSACTIONAMOUNT = "TransactionAmount";

    /// <summary>
    ///Description.
    /// </summary>
    private const string m_DESCRIPTION = "Description";

    /// <summary>
    ///Mode.
    /// </summary>
    private const string m_MODE = "Mode";

    /// <summary>
    ///Amount.
    /// </summary>
    private const string m_AMOUNT = "Amount";

    /// <summary>
    ///Accounts Group.
    /// </summary>
    private const string m_ACCOUNTSGROUP = "AccountsGroup";
    /// <summary>
    ///Line Item Setup.
    /// </summary>
    private const string m_LINEITEMSETUP = "LineItemSetup";

    /// <summary>
    ///TraceNo.
    /// </summary>
    private const string m_TRACENO = "TraceNo";

    /// <summary>
    ///BatchNo.
    /// </summary>
    private const string m_BATCHNO = "BatchNo";

    #endregion
    #endregion

    #region Private Constants

    /// <summary>
    /// Account Adjustment Node Icon
    /// </summary>
    private const string m_ADJUSTMENTTreeNodeIconURL = @"AssetManagement\AssetValuation\Journal Setup\20x20_Adjust.gif";

    /// <summary>
    /// Overpayments Node Icon
    /// </summary>
    private const string m_OVERPAYMENTSTreeNodeIconURL = @"CDR\20x20_AdditionalDeposit.gif";

    /// <summary>
    /// Deposits Node Icon
    /// </summary>
    private const string m_DEPOSITSTreeNodeIconURL = @"Billing\Setup\LineItem\20x20_Deposits.gif";

    /// <summary>
    /// Billing Family Node Icon
    /// </summary>
    private const string m_BILLINGFAMILYTreeNodeIconURL = @"Billing\Setup\BillType\20x20_RootFolder.gif";

    /// <summary>
    /// Grouped Node Icon
    /// </summary>
    private const string m_GROUPADJUSTMENTTreeNodeIconURL = @"Billing\Setup\LineItem\20x20_DepositAdjustment_Group.gif";

    /// <summary>
    /// Grouped Node Icon
    /// </summary>
    private const string m_OVERPAYMENTSFORUTILITYTreeNodeIconURL = @"WorkOrder\20x20_SupportedAssets.gif";

    /// <summary>
    /// Grouped Node Icon
    /// </summary>
    private const string m_GROUPDEPOSITSTreeNodeIconURL = @"Billing\Setup\LineItem\20x20_DepositsGroup.gif";
    #endregion

    #region Overridden methods

    /// <summary>
    /// This method will return the path to the page
    /// define in the subclass.
    /// </summary>
    protected override string PageUrl
    {
      // The wizard's first page is returned as the applet page, so InitView opens the modal window
      // on the same relative path that it also stores as the initial current-page state.
      get
      {
        // PagePath is prefixed so that the same relative constants can be compared with the
        // current-page state and also used as real URLs in SetViewPage.
        return PagePath + m_REFUNDCREDITSINFO;
      }
    }

    /// <summary>
    /// to clean up the state variable settings.
    /// </summary>
    protected override void CleanUpStateSettings()
    {
      // Clears every state key this class writes, thirteen in all, so a later InitView starts
      // without a stale page, tree selection, approval flags, amounts, refunded-to name or
      // already-refunded flag from an earlier run.
      ClearStateValue(m_SVCURRENTPAGE);
      ClearStateValue(m_SVSELECTEDNODESIDS);
      ClearStateValue(m_SVUTILAPPROVALFLAG);
      ClearStateValue(m_SVCDRAPPROVALFLAG);
      ClearStateValue(m_SVAPPROVALPAGE);
      ClearStateValue(m_SVUTILITYREFUNDAMOUNT);
      ClearStateValue(m_SVCDRREFUNDAMOUNT);
      ClearStateValue(m_SVTOTALREFUNDAMOUNT);
      ClearStateValue(m_SVREFUNDEDTO);
      ClearStateValue(m_SVIDENTITYKEY);
      ClearStateValue(m_SVAPPROVALLEVEL);
      ClearStateValue(m_SVCDRAPPROVALLEVEL);
      ClearStateValue(m_SVALREADYREFUNDEDFLAG);
      // The base cleanup runs after the applet's own keys are cleared.
      base.CleanUpStateSettings();
    }

    /// <summary>
    /// Overriding SetDefaultValue of Applet Base.
    /// </summary>
    /// <returns>Result</returns>
    protected override Result SetDefaultValues()
    {
      // Each component is created only if everything before it succeeded, so one failure leaves
      // the later components unregistered and the returned Result carries the NULLComponent error
      // for the first one that came back null.
      Result l_res = Result.Success;
      l_res += base.SetDefaultValues();
      if (l_res.IsSuccess)
      {
        // The Account is registered under the Account ID. InitView loads it by key, and SaveRefund
        // and OnClickFinalSubmit later fill and save its Refunds collection.
        IAccount l_objAccount = NewComponent(m_ACCOUNTMoniker, CurrentUser) as IAccount;
        if (l_objAccount != null)
        {
          CompList.Add(l_objAccount, m_ACCOUNT);
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
             "Account object found null in SetDefaultValues().");
        }

        if (l_res.IsSuccess)
        {
          // The Refund component is the working record for the whole wizard. Its
          // Account.AccountKey, RefundedBy, Reason, Priority and Comments are read by the page
          // handlers, and SaveRefund reuses it as the utility refund.
          IRefund l_objRefund = NewComponent(m_REFUNDMoniker, CurrentUser) as IRefund;
          if (l_objRefund != null)
          {
            CompList.Add(l_objRefund, m_REFUND);
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "Refund object found null in SetDefaultValues().");
          }
        }

        if (l_res.IsSuccess)
        {
          // This RefundPayment is created through ServerApplication rather than the applet's own
          // NewComponent. It holds the refunded-to address, the contact and the payout method the
          // user picks, and AddRefundPayments copies it into every new payment it creates.
          IRefundPayment l_objRefundPayment = Welririx.Core.ServerApplication.NewComponent(m_REFUNDPAYMENTMoniker, CurrentUser) as IRefundPayment;
          if (l_objRefundPayment != null)
          {
            CompList.Add(l_objRefundPayment, m_REFUNDPAYMENT);
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "RefundPayment object found null in SetDefaultValues().");
          }
        }
      }
      return l_res;
    }

    /// <summary>
    /// OnLoad of the Applet
    /// </summary>
    /// <returns>NetResult</returns>
    protected override Result InitialLoad()
    {
      // The page to draw depends on whether SwapApproval has already switched the wizard to its
      // approval page.
      Result l_res = Result.Success;

      // The base load runs first; the applet's own rendering happens only if it succeeded.
      l_res += base.InitialLoad();
      if (l_res.IsSuccess)
      {
        // Only SwapApproval writes this key, always with true, and OnClickApprovalClose clears it.
        // While it is stored, every load draws the approval variant instead of the wizard page
        // named by the current-page state.
        object l_objApproval = GetStateValue(m_SVAPPROVALPAGE);
        if (l_objApproval != null)
        {
          // The stored value is unboxed as bool, which matches the only value SwapApproval saves.
          l_res += RenderPageControls((bool)l_objApproval);
        }
        else
        {
          l_res += RenderPageControls();
        }
      }
      return l_res;
    }

    /// <summary>
    /// To initialize the view.
    /// </summary>
    /// <param name="p_iAccountkey">Account Key</param>
    /// <returns>Result</returns>
    public Result InitView(int p_iAccountkey)
    {
      // Must run before any page handler. It opens the modal window, loads the account, copies the
      // account key into the refund, and seeds the current-page and already-refunded state that
      // OnClickNext, OnClickPrevious and OnClickFinalSave read.
      Result l_res = Result.Success;

      string l_sMessage = NullDefault.StringDefault;
      // The localized RefundAccounts text becomes the modal window title. If server strings are
      // unavailable, LoadMessages leaves the message ID itself as the title.
      l_res += LoadMessages(m_REFUNDACCOUNTS, out l_sMessage);

      if (l_res.IsSuccess)
      {
        l_res += OpenModalWindow(PageUrl, m_PAGEWIDTH, m_PAGEHEIGHT, l_sMessage);
      }
      if (l_res.IsSuccess)
      {
        // Unlike the refund lookup below, a missing Account component here adds no error; loading
        // is simply skipped.
        IAccount l_objAccount = CompList.GetByID(m_ACCOUNT) as IAccount;
        if (l_objAccount != null)
        {
          l_objAccount.AccountKey = p_iAccountkey;
          l_res += l_objAccount.LoadByKey();
        }
      }

      if (l_res.IsSuccess)
      {
        IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;

        if (l_objRefund != null)
        {
          // The refund's account key is the one value that later handlers use to rebuild fresh
          // Account objects and to load the credits tree, so it must be in place before the first
          // OnClickNext.
          l_objRefund.Account.AccountKey = p_iAccountkey;

        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
         "Refund object found null in InitView().");
        }

        if (l_res.IsSuccess)
        {

          // The wizard starts on the info page. OnClickPrevious and OnClickFinalSave unbox the
          // already-refunded flag directly as bool, so seeding it with false here keeps those
          // casts valid.
          SaveStateValue(m_SVCURRENTPAGE, m_REFUNDCREDITSINFO);
          SaveStateValue(m_SVALREADYREFUNDEDFLAG, false);
        }
      }

      return l_res;
    }
    #endregion

    #region Rule Methods

    /// <summary>
    /// This method will close the modal window
    /// </summary>
    /// <returns>Result</returns>
    public override Result DefaultCancelRule()
    {
      // Cancel closes the modal wizard. Nothing has reached the account at this point unless
      // SaveRefund or OnClickFinalSubmit has already called AddRefunds.
      return CloseModalView();
    }

    /// <summary>
    /// When selecting next button on controls or credits page
    /// </summary>
    /// <returns>Result</returns>
    public Result OnClickNext()
    {
      // Advances the wizard by one page, choosing the step from the current-page state.
      Result l_res = Result.Success;
      // When page validation fails, nothing moves and Success is returned, so the user stays on
      // the same page.
      if (ValidatePageControls())
      {
        // A fresh Account is built from the refund's key on every Next. It is separate from the
        // registered Account component, so reconciling and updating it here does not touch the
        // object that SaveRefund later fills with refunds.
        IAccount l_objAccount = NewComponent(m_ACCOUNTMoniker) as IAccount;
        if (l_objAccount != null)
        {
          IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
          if (l_objRefund != null)
          {
            l_objAccount.AccountKey = l_objRefund.Account.AccountKey;
            l_res += l_objAccount.LoadByKey();

            string l_sCurrentPageID = Welririx.Core.Converter.CastToString(GetStateValue(m_SVCURRENTPAGE));

            // Enabling the Previous button
            l_res += Page.AddCommand(new CmdSetInternalButtonDisabled(m_PREVIOUSButton, false));

            // Leaving the info page: an account flagged with credits is reconciled first. If
            // reconciliation used up every credit, the account is reloaded and its credit flag
            // turned off. The account is then updated either way, and the wizard moves to the tree
            // page.
            if (l_sCurrentPageID.Equals(m_REFUNDCREDITSINFO))
            {
              if (l_objAccount.HasCredits)
              {
                l_res += l_objAccount.ReconcileAccount(NullDefault.DateTimeDefault);
                // if all credits are alread reconciled and no longer avilable turn off the creditflag
                if (l_res.IsSuccess && !l_objAccount.HasCredits)
                {
                  // This is an assignment, not +=, so the reload result replaces the reconcile
                  // result. The Update below runs only if this reload and TurnCreditFlagOff
                  // succeed.
                  l_res = l_objAccount.Load();
                  l_res += l_objAccount.TurnCreditFlagOff();
                }
              }
              if (l_res.IsSuccess)
              {
                l_res += l_objAccount.Update();
              }
              if (l_res.IsSuccess)
              {
                // The current page is saved before SetViewPage, so that the next InitialLoad
                // renders the credits tree for the new page.
                SaveStateValue(m_SVCURRENTPAGE, m_REFUNDCREDITSACCOUNT);
                l_res += SetViewPage(PagePath + m_REFUNDCREDITSACCOUNT);
              }
            }
            else if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNT))
            {
              bool l_bTreeNodeSelection = NullDefault.BoolDefault;
              // The out value is true when no node is checked. In that case the saved selection is
              // cleared and the user stays on the tree page with the CreditsNotSelected message.
              l_res += GetRefundTreeState(out l_bTreeNodeSelection);

              if (l_res.IsSuccess)
              {
                if (!l_bTreeNodeSelection)
                {
                  // At least one credit is checked and its IDs are now in state, which the address
                  // page reads to compute escrow and remaining amounts.
                  SaveStateValue(m_SVCURRENTPAGE, m_REFUNDCREDITSACCOUNTADDRESS);
                  l_res += SetViewPage(PagePath + m_REFUNDCREDITSACCOUNTADDRESS);
                }
                else
                {
                  // An empty delegate name in DisplayMessage means an information box, not a
                  // Yes/No question.
                  l_res += DisplayMessage(m_CREDITSNOTSELECTED, NullDefault.StringDefault);
                }
              }
            }
            else if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTADDRESS))
            {
              // CASS address standardization runs only for users holding the CASS Certification
              // server license; otherwise the address is taken as entered.
              if (CurrentUser.HasPurchasedServerLicense("CASS Certification"))
              {
                // The address checked is the one on the registered RefundPayment, which the
                // contact popup or the address boxes filled.
                IRefundPayment l_objRefundPayment = CompList.GetByID(m_REFUNDPAYMENT) as IRefundPayment;
                if (l_objRefundPayment != null)
                {
                  if (l_objRefundPayment.AddressLine1.Length > NullDefault.IntDefault ||
                    l_objRefundPayment.AddressLine2.Length > NullDefault.IntDefault ||
                    l_objRefundPayment.City.Length > NullDefault.IntDefault ||
                    l_objRefundPayment.State.Length > NullDefault.IntDefault ||
                    l_objRefundPayment.ZIP.Length > NullDefault.IntDefault)
                  {
                    // if not all values are empty call CASS validation
                    l_res += ValidateRefundPaymentAddress();
                    if (l_res.IsSuccess)
                    {
                      // Validation passed and the payment now carries the standardized values, so
                      // the details page is entered with them.
                      l_res += SetRefundState();
                    }
                    else
                    {

                      // A failed validation does not block the user; it turns into a question
                      // whose Yes answer continues anyway.
                      string l_sConfirmMessage = NullDefault.StringDefault;
                      l_res += Strings.LoadLocalString(ref l_sConfirmMessage, this, "InvalidPostalAddress");

                      // The validation failure description is shown first, followed by the
                      // localized InvalidPostalAddress prompt, separated by a blank line.
                      string l_sMessage = l_res.Description + "\n\n" + l_sConfirmMessage;
                      // Assigning the message box result drops the validation failure from l_res.
                      // Answering Yes sends control to OnConfirmSaveRefund, which enters the
                      // details page with the address as typed.
                      l_res = OpenMessageBox(l_sMessage,
                                 new EventDelegate(OnConfirmSaveRefund),
                                 CmdShowMessageBox.MessageBoxButton.YesNo);
                    }
                  }
                  else
                  {
                    // When every address field is at or below the length default, CASS is skipped
                    // and the details page opens directly.
                    l_res += SetRefundState();
                  }
                }
                else
                {

                  l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                     "RefundPayment object found null in OnClickNext().");
                }
              }
              else
              {
                // Without the license, the address goes forward unvalidated.
                l_res += SetRefundState();
              }
            }
          }
          else
          {

            // A missing Refund component means the account key cannot be read, so nothing else is
            // attempted.
            l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "Refund object found null in OnClickNext().");
          }
        }
        else
        {

          l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
             "Account object found null in OnClickNext().");
        }
      }
      return l_res;
    }


    /// <summary>
    /// To set the wizard state before going to next page
    /// </summary>
    /// <returns>Result</returns>
    private Result SetRefundState()
    {
      // Shared step into the payout page, used by the address branch of OnClickNext and by
      // OnConfirmSaveRefund.
      Result l_res = Result.Success;

      // The current page is saved first, so that any later render, even after a failure below,
      // treats the wizard as being on the details page.
      SaveStateValue(m_SVCURRENTPAGE, m_REFUNDCREDITSACCOUNTDETAILS);
      // Captures the name and contact-type boxes into the refunded-to state string that the
      // details page splits again for the payee.
      l_res += SetRefundedToOnSaveState();
      if (l_res.IsSuccess)
      {
        // RefreshContactKey drops the chosen contact when the name boxes were edited after picking
        // it, so the payout page offers escrow and bank options only for a contact whose name
        // still matches.
        l_res += RefreshContactKey();
        if (l_res.IsSuccess)
        {
          l_res += SetViewPage(PagePath + m_REFUNDCREDITSACCOUNTDETAILS);
        }
      }
      return l_res;
    }

    /// <summary>
    /// When selecting previous button on custromer request or remaining refund page
    /// </summary>
    /// <returns>Result</returns>
    public Result OnClickPrevious()
    {
      // Steps back one page. Once SaveRefund has set the already-refunded flag, going back is
      // refused with the AlreadyRefunded message, so a saved refund cannot be edited and submitted
      // again from earlier pages.
      Result l_res = Result.Success;

      // if credits is already refunded then dont proceed previous
      bool l_bIsRefunded = (bool)GetStateValue(m_SVALREADYREFUNDEDFLAG);
      // The flag is unboxed directly; InitView seeds it with false, so it is present for the whole
      // wizard run.
      if (l_bIsRefunded)
      {
        l_res += DisplayMessage(m_ALREADYREFUNDED, NullDefault.StringDefault);
        return l_res;
      }

      string l_sCurrentPageID = Welririx.Core.Converter.CastToString(GetStateValue(m_SVCURRENTPAGE));

      IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
      if (l_objRefund != null)
      {
        // On the first page there is nowhere to go back to, so only the Previous button is
        // disabled.
        if (l_sCurrentPageID.Equals(m_REFUNDCREDITSINFO))
        {
          // Disabling the Previous button
          l_res += Page.AddCommand(new CmdSetInternalButtonDisabled(m_PREVIOUSButton, true));
        }
        else if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNT))
        {
          bool l_bTreeNodeSelection = NullDefault.BoolDefault;
          // The tree's checked nodes are saved to state before leaving, so RenderChildNodes can
          // check them again when the user returns to the tree page.
          l_res += GetRefundTreeState(out l_bTreeNodeSelection);
          if (l_res.IsSuccess)
          {
            // Unlike OnClickNext, moving back does not require any node to be checked.
            SaveStateValue(m_SVCURRENTPAGE, m_REFUNDCREDITSINFO);
            l_res += SetViewPage(PagePath + m_REFUNDCREDITSINFO);
          }
        }
        else if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTADDRESS))
        {
          // Leaving the address page backwards still records the typed refunded-to name and
          // re-checks the contact key, so both survive a later Next.
          l_res += SetRefundedToOnSaveState();
          if (l_res.IsSuccess)
          {
            l_res += RefreshContactKey();
            if (l_res.IsSuccess)
            {
              IAccount l_objAccount = NewComponent(m_ACCOUNTMoniker) as IAccount;
              if (l_objAccount != null)
              {
                l_objAccount.AccountKey = l_objRefund.Account.AccountKey;

                // Back on the tree page, the render reads the saved selection and marks those
                // nodes checked.
                SaveStateValue(m_SVCURRENTPAGE, m_REFUNDCREDITSACCOUNT);
                l_res += SetViewPage(PagePath + m_REFUNDCREDITSACCOUNT);
              }
              else
              {
                l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "Account object found null in OnClickPrevious().");
              }
            }
          }
        }
        else if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTDETAILS))
        {
          // Back from the payout page to the address page. Nothing is recomputed here, because the
          // address page rebuilds its escrow summary from the saved node IDs.
          SaveStateValue(m_SVCURRENTPAGE, m_REFUNDCREDITSACCOUNTADDRESS);
          l_res += SetViewPage(PagePath + m_REFUNDCREDITSACCOUNTADDRESS);
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "Null Refund object in OnClickPrevious().");
      }
      return l_res;
    }

    /// <summary>
    /// When changing value in refund by control
    /// </summary>
    /// <param name="p_objParams">Parameters List</param>
    /// <returns>Result</returns>
    public Result OnChangeRefundBy(params object[] p_objParams)
    {
      // Looks up the employee typed into the refunded-by code box and shows the name. An empty
      // code, a failed lookup or a no-data result each clear the name box.
      Result l_res = Result.Success;

      // The code box value is read through its decorated client name and converted with ToString.
      string l_sEmpID = GetControlValue(GetDecoratedName(m_REFUNDEDBYEMPCODEEditBox)).ToString();
      if (l_sEmpID.Length > 0)
      {
        IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
        if (l_objRefund != null)
        {
          // Setting EmployeeID on the refund's RefundedBy makes the typed employee the one saved
          // with the refund, even when the lookup then finds no data.
          l_objRefund.RefundedBy.EmployeeID = l_sEmpID;
          l_res += l_objRefund.RefundedBy.LoadByID();
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
             "Refund component is nul in OnChangeRefundBy().");
        }

        if (l_res.IsSuccess)
        {
          // A successful call that finds no row still counts as success, so no-data is tested
          // separately to blank the name instead of showing a stale one.
          if (!l_res.IsNoDataFound)
          {
            l_res += SetControlValue(GetDecoratedName(m_REFUNDEDBYEMPNAMEEditBox), l_objRefund.RefundedBy.Name);
          }
          else
          {
            l_res += SetControlValue(GetDecoratedName(m_REFUNDEDBYEMPNAMEEditBox), NullDefault.StringDefault);
          }
        }
        else
        {
          l_res += SetControlValue(GetDecoratedName(m_REFUNDEDBYEMPNAMEEditBox), NullDefault.StringDefault);
        }
      }
      else
      {
        l_res += SetControlValue(GetDecoratedName(m_REFUNDEDBYEMPNAMEEditBox), NullDefault.StringDefault);
      }

      return l_res;

    }

    /// <summary>
    /// Set the values for the refunded to when selecting from popup window
    /// </summary>
    /// <param name="p_objParams">Parameter List</param>
    /// <returns>Result</returns>
    public Result OnCloseRefundedToPopup(params object[] p_objParams)
    {
      // Callback from the contact search popup. The first parameter is taken as the popup's
      // GridState, and only its first selected row is used. That row fills the name and
      // contact-type boxes, the refunded-to state, the stored identity key, the payment's address
      // and contact key, and the contact on the refund's account.
      Result l_res = Result.Success;
      if (p_objParams != null)
      {
        if (p_objParams.Length > 0)
        {
          // A null parameter array reports an error, but an empty array or a grid with no selected
          // row returns Success with nothing changed.
          GridState l_objGridState = p_objParams[0] as GridState;
          if (l_objGridState.SelectedRows.Count > 0)
          {
            IRefundPayment l_objRefundPayment = CompList.GetByID(m_REFUNDPAYMENT) as IRefundPayment;
            if (l_objRefundPayment != null)
            {
              // SetControlValueContaining targets the control whose ID contains the given name, so
              // the boxes are found without their decorated prefix.
              l_res += SetControlValueContaining(m_CUSTOMERLASTNAMEEditBox, l_objGridState.SelectedRows[0].Cells[m_LASTNAMEGridColumn].Value);
              l_res += SetControlValueContaining(m_CUSTOMERFIRSTNAMEEditBox, l_objGridState.SelectedRows[0].Cells[m_FIRSTNAMEGridColumn].Value);
              l_res += SetControlValueContaining(m_CUSTOMERMIEditBox, l_objGridState.SelectedRows[0].Cells[m_MIDDLENAMEGridColumn].Value);
              l_res += SetControlValueContaining(m_CONTACTTYPEEditBox, l_objGridState.SelectedRows[0].Cells[m_CONTACTTYPEGridColumn].Value);
              // The refunded-to string is rebuilt from the boxes just set, giving
              // last_first_middle_contacttype.
              l_res += SetRefundedToOnSaveState();

              Object l_oIdentityKey = l_objGridState.SelectedRows[0].Cells[m_IDENTITYGridColumn].Value;
              // The identity key is stored even if setting the boxes failed. RefreshContactKey
              // later compares that identity's names with the boxes to decide whether the contact
              // still applies.
              SaveStateValue(m_SVIDENTITYKEY, l_oIdentityKey);
              if (l_res.IsSuccess)
              {
                // The address is copied only when the name updates succeeded, so a failed control
                // update leaves the earlier address on the payment.
                l_objRefundPayment.AddressLine1 = Converter.CastToString(l_objGridState.SelectedRows[0].Cells[m_ADDRESS1GridColumn].Value);
                l_objRefundPayment.AddressLine2 = Converter.CastToString(l_objGridState.SelectedRows[0].Cells[m_ADDRESS2GridColumn].Value);
                l_objRefundPayment.City = Converter.CastToString(l_objGridState.SelectedRows[0].Cells[m_CITYGridColumn].Value);
                l_objRefundPayment.State = Converter.CastToString(l_objGridState.SelectedRows[0].Cells[m_STATEGridColumn].Value);
                l_objRefundPayment.ZIP = Converter.CastToString(l_objGridState.SelectedRows[0].Cells[m_ZIPGridColumn].Value);
                l_objRefundPayment.Country = Converter.CastToString(l_objGridState.SelectedRows[0].Cells[m_COUNTRYGridColumn].Value);
                // The contact key set here is what RenderAccountsDetailsSection tests against 1 to
                // decide whether escrow and bank options are offered.
                l_objRefundPayment.Contact.ContactKey = Converter.CastToInt(l_objGridState.SelectedRows[0].Cells[m_CONTACTKEYGridColumn].Value);
              }
            }
            else
            {
              l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                 "RefundPayment object found null in OnCloseRefundedToPopup().");
            }
            if (l_res.IsSuccess)
            {
              // The refund's account contact receives the same contact key as the payment.
              IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
              if (l_objRefund != null)
              {
                l_objRefund.Account.Contacts.Contact = Converter.CastToInt(l_objGridState.SelectedRows[0].Cells[m_CONTACTKEYGridColumn].Value);
              }
              else
              {
                l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                   "Refund object found null in OnCloseRefundedToPopup().");
              }
            }
          }
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "Contact object found null in OnCloseRefundedToPopup().");
      }

      return l_res;
    }

    /// <summary>
    /// Invoking contact search popup for selecting the refunded to contact.
    /// </summary>
    /// <returns>Result</returns>
    public Result OnSelectRefundedToPopup()
    {
      // Opens the contact search popup seeded with the typed last name, first name and contact
      // type, plus the city, state and ZIP already on the payment. OnCloseRefundedToPopup receives
      // the chosen row.
      Result l_res = Result.Success;

      IRefundPayment l_objRefundPayment = CompList.GetByID(m_REFUNDPAYMENT) as IRefundPayment;
      if (l_objRefundPayment != null)
      {
        string l_sLastName = Welririx.Core.Converter.CastToString(GetControlValueContaining(m_CUSTOMERLASTNAMEEditBox));
        string l_sFirstName = Welririx.Core.Converter.CastToString(GetControlValueContaining(m_CUSTOMERFIRSTNAMEEditBox));
        string l_sContactType = Welririx.Core.Converter.CastToString(GetControlValueContaining(m_CONTACTTYPEEditBox));
        // The popup applet is named by its moniker. The delegate ties the popup's close event back
        // to this applet.
        l_res += CallChildApplet(m_REFUNDCREDITSCONTACTSEARCHPOPUPMoniker,
                new EventDelegate(OnCloseRefundedToPopup), l_sLastName, l_sFirstName, l_objRefundPayment.City, l_objRefundPayment.State, l_objRefundPayment.ZIP, l_sContactType);
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
              "Refund Payment object found null in OnSelectRefundedToPopup().");
      }
      return l_res;
    }

    /// <summary>
    /// Setting the value of the radio button to saverefund object.
    /// </summary>
    /// <returns>Result</returns>
    public Result OnSelectIdRadioButton()
    {
      // Handles every payout radio button built by RenderAccountsDetailsSection. The source
      // control ID tells which button fired: the text after rbBankAccount_ or rbEscrowAccount_ is
      // a key, and any other ID means the mailing-address option.
      Result l_res = Result.Success;
      int l_iIndex = NullDefault.IntDefault;

      IRefundPayment l_objRefundPayment = CompList.GetByID(m_REFUNDPAYMENT) as IRefundPayment;
      if (l_objRefundPayment != null)
      {
        string l_sBankAccountPrefix = m_BANKACCOUNTRadioButton;
        string l_sEscrowAccountPrefix = m_ESCROWACCOUNTRadioButton;
        // VContext.SourceID is the client ID of the control that posted back. It may carry a
        // decorated prefix, which is why the prefix is located with IndexOf rather than assumed to
        // start the ID.
        string l_sID = VContext.SourceID;

        // The bank prefix is tested first; an ID containing neither prefix falls through to the
        // mailing option.
        if (l_sID.Contains(m_BANKACCOUNTRadioButton))
        {
          // Example: a source ID ending in rbBankAccount_57 gives the substring 57, so
          // IdentityBankingKey becomes 57. The escrow key is set to 1, the value this code uses
          // where no key applies since keys are tested with > 1, and the check payee and date are
          // cleared.
          l_iIndex = l_sID.IndexOf(l_sBankAccountPrefix);
          l_sID = l_sID.Substring(l_iIndex + l_sBankAccountPrefix.Length);
          l_objRefundPayment.BankAccount.IdentityBankingKey = Welririx.Core.Converter.CastToInt(l_sID);
          l_objRefundPayment.EscrowAccount.EscrowAccountKey = 1;
          l_objRefundPayment.RefundCheckIssuedTo = NullDefault.StringDefault;
          l_objRefundPayment.RefundCheckIssuedDateTime = NullDefault.DateTimeDefault;
          l_objRefundPayment.PaymentMethod = RefundMethod.BankAccount;

        }
        else if (l_sID.Contains(m_ESCROWACCOUNTRadioButton))
        {
          // Same parsing for escrow: rbEscrowAccount_45 selects escrow key 45 and resets the bank
          // key to 1.
          l_iIndex = l_sID.IndexOf(l_sEscrowAccountPrefix);
          l_sID = l_sID.Substring(l_iIndex + l_sEscrowAccountPrefix.Length);
          l_objRefundPayment.EscrowAccount.EscrowAccountKey = Welririx.Core.Converter.CastToInt(l_sID);
          l_objRefundPayment.BankAccount.IdentityBankingKey = 1;
          l_objRefundPayment.RefundCheckIssuedTo = NullDefault.StringDefault;
          l_objRefundPayment.RefundCheckIssuedDateTime = NullDefault.DateTimeDefault;
          // The payment method recorded here is what AddRefundPayments copies into the
          // account-level payment when SaveRefund runs.
          l_objRefundPayment.PaymentMethod = RefundMethod.EscrowAccount;
        }
        else
        {
          // Mailing option: both account keys go back to 1 and the check payee is rebuilt from the
          // refunded-to state.
          l_objRefundPayment.EscrowAccount.EscrowAccountKey = 1;
          l_objRefundPayment.BankAccount.IdentityBankingKey = 1;
          l_objRefundPayment.PaymentMethod = RefundMethod.MailingAddress;

          object l_oRefundedTo = GetStateValue(m_SVREFUNDEDTO);
          if (l_oRefundedTo != null)
          {
            string l_sRefundedTo = Welririx.Core.Converter.CastToString(l_oRefundedTo);
            // All segments except the last are joined with spaces, which drops the contact type:
            // Smith_John_Q_Owner becomes Smith John Q after trimming.
            string[] l_sRefundedToName = l_sRefundedTo.Split('_');
            l_sRefundedTo = NullDefault.StringDefault;
            for (int l_iCount = 0; l_iCount < l_sRefundedToName.Length - 1; l_iCount++)
            {
              l_sRefundedTo += l_sRefundedToName[l_iCount] + " ";
            }
            l_objRefundPayment.RefundCheckIssuedTo = l_sRefundedTo.Trim();
          }
        }
      }
      else
      {
        l_res = new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
              "RefundPayment object found null in OnSelectIdRadioButton().");
      }

      return l_res;
    }

    /// <summary>
    /// Final submit for saving refund datails to database
    /// </summary>
    /// <returns>Result</returns>
    public Result OnClickFinalSubmit()
    {
      // Submit button of the approval page, used when approval is still pending. The comments text
      // goes onto the refunds that SaveRefund placed on the account, then AddRefunds saves them
      // and the parent wizard window is closed.
      Result l_res = Result.Success;
      IAccount l_objAccount = CompList.GetByID(m_ACCOUNT) as IAccount;
      if (l_objAccount != null)
      {
        // The comments control is found by partial ID; a null value means the control is missing,
        // and then nothing is saved.
        object l_oApprovalControl = GetControlValueContaining(m_REFUNDAPPROVALCOMMENTSHtmlComments);
        if (l_oApprovalControl != null)
        {
          string l_sApprovalComments = Converter.CastToString(l_oApprovalControl);

          // The break means the comments are written only to the first approval in each refund's
          // approval collection.
          foreach (IRefund l_objRefund in l_objAccount.Refunds)
          {
            foreach (IRefundApproval l_objRefundApproval in l_objRefund.RefundApprovals)
            {
              l_objRefundApproval.SubmissionComments.Text = l_sApprovalComments;
              break;
            }
          }
        }
        else
        {
          // Without the comments control nothing is saved; the NOTFOUNDControl error is returned
          // and the window stays open.
          l_res = new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
               "Submition Comments not found in OnClickFinalSubmit().");
        }

        if (l_res.IsSuccess)
        {
          // AddRefunds saves every refund that SaveRefund put in the account's Refunds collection,
          // including any pending approvals attached to them.
          l_res += l_objAccount.AddRefunds();

        }

        if (l_res.IsSuccess)
        {
          // The CloseParentWindow name passed here matches the public method of the same name in
          // this class.
          l_res += CloseModalView(m_CLOSEPARENTWINDOW);
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
             "Account object found null in OnClickFinalSubmit().");

      }
      return l_res;
    }

    /// <summary>
    /// Close the dialog window from the Parent window.
    /// </summary>
    /// <returns>Result</returns>
    public Result CloseParentWindow()
    {
      // Closes the modal view that this applet opened.
      Result l_res = Result.Success;
      l_res += CloseModalView();
      return l_res;
    }

    /// <summary>
    /// Actually close the window
    /// </summary>
    /// <returns>Result</returns>
    public Result OnClickApprovalClose()
    {
      // Close button of the approval page. When both approval flags are true, the refund was saved
      // without approval, so the whole wizard closes. Otherwise only the approval window closes
      // and the approval-page flag is cleared, so the wizard's next load draws its normal page
      // again.
      Result l_res = Result.Success;
      object l_oUtilApprovalflag = GetStateValue(m_SVUTILAPPROVALFLAG);
      object l_oCDRApprovalFlag = GetStateValue(m_SVCDRAPPROVALFLAG);

      // If either flag is missing from state, nothing happens and Success is returned.
      if (l_oUtilApprovalflag != null && l_oCDRApprovalFlag != null)
      {
        // Both flags true corresponds to the state in which RenderPageControls(bool) showed the
        // Close button and hid Submit.
        if ((bool)l_oUtilApprovalflag && (bool)l_oCDRApprovalFlag)
        {
          l_res += CloseModalView(m_CLOSEPARENTWINDOW);
        }
        else
        {
          // The flag is cleared before closing, so InitialLoad stops rendering the approval
          // variant.
          ClearStateValue(m_SVAPPROVALPAGE);
          l_res += CloseWindow();
        }
      }

      return l_res;
    }

    /// <summary>
    ///  Save the refund to the database after verifying the checkbox and mailing address text box is empty or not
    /// </summary>
    /// <returns>Result</returns>
    public Result OnClickFinalSave()
    {
      Result l_res = Result.Success;

      IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
      bool l_bProceed = true;

      if (l_objRefund != null)
      {
        // The radio button value is looked up by partial ID and unboxed as bool. The escrow and
        // bank options skip the address check entirely.
        object l_objMailAddress = GetControlValueContaining(m_MAILADDRESSRadioButton);
        if (l_objMailAddress != null && (bool)l_objMailAddress)
        {
          IRefundPayment l_objRefundpayment = CompList.GetByID(m_REFUNDPAYMENT) as IRefundPayment;
          if (l_objRefundpayment != null)
          {
            // The payee checked here is the one OnSelectIdRadioButton or GetMailAddress wrote into
            // RefundCheckIssuedTo.
            if (l_objRefundpayment.RefundCheckIssuedTo == NullDefault.StringDefault ||
                l_objRefundpayment.AddressLine1 == NullDefault.StringDefault ||
                l_objRefundpayment.City == NullDefault.StringDefault ||
                l_objRefundpayment.State == NullDefault.StringDefault ||
                l_objRefundpayment.ZIP == NullDefault.StringDefault
                )
            {
              // DisplayMessage returns success, so the invalid-address path ends with Success and
              // only l_bProceed keeps SaveRefund from running.
              l_res += DisplayMessage(m_VALIDATEMAILINGADDRESS, NullDefault.StringDefault);
              l_bProceed = false;
            }
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
             "RefundPayment object found null in OnClickFinalSave().");
          }
        }

        if (l_res.IsSuccess)
        {
          if (l_bProceed)
          {
            // The already-refunded flag guards against a second SaveRefund in the same wizard run.
            // After a save it stays true until the state is cleaned up.
            bool l_bIsAlreadyRefunded = (bool)GetStateValue(m_SVALREADYREFUNDEDFLAG);
            if (!l_bIsAlreadyRefunded)
            {
              l_res += SaveRefund(l_objRefund);
            }
            else
            {
              l_res += DisplayMessage(m_ALREADYREFUNDED, NullDefault.StringDefault);
            }
          }
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "Null Refund object in OnClickFinalSave().");
      }

      return l_res;
    }

    /// <summary>
    /// To set the reason description when changing the reason value
    /// </summary>
    /// <returns>Result</returns>
    public Result OnReasonChange()
    {

      // Runs when the reason code box changes. A non-blank code loads the reason and shows its
      // description. A failure with result code 2016 is dropped in favour of a system search popup
      // on Refund.Reason.Code. A blank box clears the reason and its description.
      Result l_res = Result.Success;

      IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
      if (l_objRefund != null)
      {
        // The box value is read with ToString, and IsNullOrWhitespace decides which branch runs.
        string l_sReason = GetControlValue(GetDecoratedName(REFUND_REASON_EDITBOX)).ToString();
        if (!l_sReason.IsNullOrWhitespace())
        {
          l_res += l_objRefund.Reason.Load();
          if (l_res.IsSuccess)
          {
            // When the load finds no data, no description is written, so the previous description
            // stays visible.
            if (!l_res.IsNoDataFound)
            {
              l_res += SetControlValue(GetDecoratedName(REFUND_REASON_DESC_EDITBOX), l_objRefund.Reason.Description);
            }
          }
          else if (l_res.Code == 2016)
          {
            // Only this result code is replaced by the popup; any other failure code is returned
            // unchanged.
            l_res = Result.Success;
            l_res += SystemPopupSearch(m_REFUNDMoniker, "Refund.Reason.Code");
          }
        }
        else
        {
          // Clearing the component as well as the description box keeps a blanked reason from
          // being saved with the refund.
          l_objRefund.Reason.Clear();
          l_res += SetControlValueContaining(REFUND_REASON_DESC_EDITBOX, NullDefault.StringDefault);
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
        LoadLocalString("RefundNullOnReasonChange"));
      }

      return l_res;

    }

    /// <summary>
    /// To show the reason popup 
    /// </summary>
    /// <returns>Result</returns>
    public Result OnClickReasonPopup()
    {

      Result l_res = Result.Success;

      // Opens the generic search window configured on the client side; OnCloseReasonPopup handles
      // the chosen row.
      l_res += OpenGenericSearchWindow(OnCloseReasonPopup, true, true);

      return l_res;
    }

    /// <summary>
    /// To get the selected reason from popup. Reason popup window is already set up on the client side
    /// </summary>
    /// <param name="p_oParams">Parameter List</param>
    /// <returns>Result</returns>
    public Result OnCloseReasonPopup(params object[] p_oParams)
    {

      // Takes the Code column of the first selected grid row, loads the reason by that key and
      // shows its description. A null or empty parameter list, or an empty selection, leaves
      // everything unchanged and returns Success.
      Result l_res = Result.Success;

      if (p_oParams != null && p_oParams.Length > 0)
      {
        GridState l_objGridState = p_oParams[0] as GridState;
        if (l_objGridState != null && l_objGridState.SelectedRows.Count > 0)
        {
          IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
          if (l_objRefund != null)
          {
            // The column is addressed by its internal ID Code, not by its position or display
            // caption.
            l_objRefund.Reason.Code = Converter.CastToString(l_objGridState.SelectedRows[0].Cells.GetByInternalColumnID("Code").Value);
            l_res += l_objRefund.Reason.LoadByKey();
            if (l_res.IsSuccess)
            {
              l_res += SetControlValueContaining(REFUND_REASON_DESC_EDITBOX, l_objRefund.Reason.Description);
            }
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
            LoadLocalString("RefundNullOnCloseReasonPopup"));
          }
        }
      }

      return l_res;
    }

    /// <summary>
    /// To set the priority description when changing the priority value
    /// </summary>
    /// <returns>Result</returns>
    public Result OnPriorityChange()
    {

      // Same pattern as OnReasonChange but for the priority code. A non-blank code loads the
      // priority and shows its description; result code 2016 opens a system search on
      // Refund.Priority.Code; a blank box clears both.
      Result l_res = Result.Success;

      IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
      if (l_objRefund != null)
      {
        string l_sPriority = GetControlValue(GetDecoratedName(REFUND_PRIORITY_EDITBOX)).ToString();
        if (!l_sPriority.IsNullOrWhitespace())
        {
          l_res += l_objRefund.Priority.Load();
          if (l_res.IsSuccess)
          {
            if (!l_res.IsNoDataFound)
            {
              l_res += SetControlValue(GetDecoratedName(REFUND_PRIORITY_DESC_EDITBOX), l_objRefund.Priority.Description);
            }
          }
          else if (l_res.Code == 2016)
          {
            // As with the reason, the failure is discarded and replaced by the popup's result.
            l_res = Result.Success;
            l_res += SystemPopupSearch(m_REFUNDMoniker, "Refund.Priority.Code");
          }
        }
        else
        {
          // A blank priority is cleared on the component so that it is not saved with the refund.
          l_objRefund.Priority.Clear();
          l_res += SetControlValueContaining(REFUND_PRIORITY_DESC_EDITBOX, NullDefault.StringDefault);
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
        LoadLocalString("RefundNullOnPriorityChange"));
      }

      return l_res;

    }

    /// <summary>
    /// To show the priority popup 
    /// </summary>
    /// <returns>Result</returns>
    public Result OnClickPriorityPopup()
    {

      Result l_res = Result.Success;

      // Same search window as the reason popup, with the localized ApprovalPriorityPopupTitle as
      // its caption.
      l_res += OpenGenericSearchWindow(OnClosePriorityPopup, true, true, LoadLocalString("ApprovalPriorityPopupTitle"));

      return l_res;
    }

    /// <summary>
    /// To get the selected priority from popup. Reason popup window is already set up on the client side
    /// </summary>
    /// <param name="p_oParams">Parameter List</param>
    /// <returns>Result</returns>
    public Result OnClosePriorityPopup(params object[] p_oParams)
    {

      // Mirrors OnCloseReasonPopup: the Code column of the first selected row selects the
      // priority, which is loaded by key, and its description is shown.
      Result l_res = Result.Success;

      if (p_oParams != null && p_oParams.Length > 0)
      {
        GridState l_objGridState = p_oParams[0] as GridState;
        if (l_objGridState != null && l_objGridState.SelectedRows.Count > 0)
        {
          IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
          if (l_objRefund != null)
          {
            l_objRefund.Priority.Code = Converter.CastToString(l_objGridState.SelectedRows[0].Cells.GetByInternalColumnID("Code").Value);
            l_res += l_objRefund.Priority.LoadByKey();
            if (l_res.IsSuccess)
            {
              l_res += SetControlValueContaining(REFUND_PRIORITY_DESC_EDITBOX, l_objRefund.Priority.Description);
            }
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
            LoadLocalString("RefundNullOnClosePriorityPopup"));
          }
        }
      }

      return l_res;
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Adding refund items to the refund payment objects.
    /// </summary>
    /// <param name="p_objRefund">Refund Object</param>
    /// <param name="p_sSelectedNode">selected node from the tree control</param>
    /// <returns>Result</returns>
    private Result AddRefundItems(IRefund p_objRefund, string p_sSelectedNode)
    {
      // Turns one checked tree node ID into a RefundItem on the refund itself, which is used for
      // account-level credits. Segment 2 names the credit group, segment 3 holds the key and the
      // last segment holds the amount.
      Result l_res = Result.Success;

      IRefundItem l_objRefundItem = NewComponent(m_REFUNDITEMMoniker, CurrentUser) as IRefundItem;
      // A new item is created for each node, so the same credit appears once for every time its
      // node ID is passed.
      if (l_objRefundItem != null)
      {
        // Group names are compared case-insensitively. Example: in
        // CreditNode_F_AccountAdjustments_812_40.5, where F is the family text, segment 2 is
        // AccountAdjustments, so AdjustmentKey becomes 812 and Amount 40.5. A segment 2 matching
        // none of the four groups still yields an item carrying only the amount.
        if (p_sSelectedNode.Split('_')[2].ToUpper().Equals(m_ADJUSTMENTNODEID.ToUpper()))
        {
          l_objRefundItem.Adjustment.AdjustmentKey = Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[3]);
        }
        else if (p_sSelectedNode.Split('_')[2].ToUpper().Equals(m_OVERPAYMENTS.ToUpper()))
        {
          l_objRefundItem.Payment.PaymentKey = Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[3]);
        }
        else if (p_sSelectedNode.Split('_')[2].ToUpper().Equals(m_DEPOSITS.ToUpper()))
        {
          l_objRefundItem.DepositCharge.DepositChargeKey = Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[3]);
        }
        else if (p_sSelectedNode.Split('_')[2].ToUpper().Equals(m_DEPOSITADJUSTMENTS.ToUpper()))
        {
          l_objRefundItem.DepositAdjustment.DepositAdjustmentKey = Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[3]);
        }

        // The renderers wrote the amount with Math.Abs, so the item amount is positive. It is
        // parsed as double and then cast to decimal.
        l_objRefundItem.Amount = (decimal)Welririx.Core.Converter.CastToDouble(p_sSelectedNode.Split('_')[p_sSelectedNode.Split('_').Length - 1]);
        l_res = p_objRefund.RefundItems.Add(l_objRefundItem);
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
           "Null RefundItem object in AddRefundItems().");
      }
      return l_res;
    }

    /// <summary>
    /// Adding refund items to the refund payment objects.
    /// </summary>
    /// <param name="p_objRefundPayment">RefundPayment Object</param>
    /// <param name="p_sSelectedNode">selected node from the tree control</param>
    /// <returns>Result</returns>
    private Result AddRefundItems(IRefundPayment p_objRefundPayment, string p_sSelectedNode)
    {
      // Same parsing as the refund overload, but the item goes into a refund payment's own items.
      // AddRefundPayments uses it so that escrow credits travel with the payment for their escrow
      // account.
      Result l_res = Result.Success;

      IRefundItem l_objRefundItem = NewComponent(m_REFUNDITEMMoniker, CurrentUser) as IRefundItem;
      // A missing RefundItem component is reported as an error and no item is added.
      if (l_objRefundItem != null)
      {
        if (p_sSelectedNode.Split('_')[2].ToUpper().Equals(m_ADJUSTMENTNODEID.ToUpper()))
        {
          l_objRefundItem.Adjustment.AdjustmentKey = Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[3]);
        }
        else if (p_sSelectedNode.Split('_')[2].ToUpper().Equals(m_OVERPAYMENTS.ToUpper()))
        {
          l_objRefundItem.Payment.PaymentKey = Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[3]);
        }
        else if (p_sSelectedNode.Split('_')[2].ToUpper().Equals(m_DEPOSITS.ToUpper()))
        {
          l_objRefundItem.DepositCharge.DepositChargeKey = Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[3]);
        }
        else if (p_sSelectedNode.Split('_')[2].ToUpper().Equals(m_DEPOSITADJUSTMENTS.ToUpper()))
        {
          l_objRefundItem.DepositAdjustment.DepositAdjustmentKey = Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[3]);
        }

        l_objRefundItem.Amount = (decimal)Welririx.Core.Converter.CastToDouble(p_sSelectedNode.Split('_')[p_sSelectedNode.Split('_').Length - 1]);
        // The add result replaces l_res rather than being combined with it.
        l_res = p_objRefundPayment.RefundItems.Add(l_objRefundItem);
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
           "RefundItem object found null in AddRefundItems().");
      }
      return l_res;
    }


    /// <summary>
    /// Adding refund payment objects to the refund payment collection in refund object.
    /// </summary>
    /// <param name="p_objRefund">Refund Object</param>
    /// <param name="p_dRefundAmount">RefundAmount</param>
    /// <param name="p_iEscrowAccountKey">Escrow Account Key</param>
    /// <param name="p_sSelectedNode">selected node from the tree control</param>
    /// <returns>Result</returns>
    private Result AddRefundPayments(IRefund p_objRefund, decimal p_dRefundAmount, int p_iEscrowAccountKey, string p_sSelectedNode)
    {
      // Adds money to a refund payment. For an escrow key above 1, an existing payment for the
      // same escrow account is increased and receives the node's item. Otherwise a new payment is
      // built as a copy of the user's selected RefundPayment.
      Result l_res = Result.Success;
      bool l_bRefundPaymentExists = false;

      // Account-level calls pass escrow key 1, which skips the search and always creates a new
      // payment.
      if (p_iEscrowAccountKey > 1)
      {
        // Example: two checked overpayments for escrow key 45, of 10 and 15, end as one payment of
        // 25 holding two items.
        foreach (IRefundPayment l_objRefundPayment in p_objRefund.RefundPayments)
        {
          if (l_objRefundPayment.EscrowAccount.EscrowAccountKey > 1
            && l_objRefundPayment.EscrowAccount.EscrowAccountKey == p_iEscrowAccountKey)
          {
            // The payment found is changed in place, so nothing new is added to the collection.
            l_objRefundPayment.PayAmount = l_objRefundPayment.PayAmount + p_dRefundAmount;
            l_res += AddRefundItems(l_objRefundPayment, p_sSelectedNode);

            l_bRefundPaymentExists = true;
            break;
          }
        }
      }

      // A new payment is made only when no matching escrow payment was found and the earlier steps
      // succeeded.
      if (l_res.IsSuccess && !l_bRefundPaymentExists)
      {
        IRefundPayment l_objRefundPayment = NewComponent(m_REFUNDPAYMENTMoniker, CurrentUser) as IRefundPayment;
        // The registered RefundPayment is the template. It holds the payout method, address and
        // contact chosen in the wizard.
        IRefundPayment l_objSelectedRefundPayment = CompList.GetByID(m_REFUNDPAYMENT) as IRefundPayment;

        if (l_objRefundPayment != null && l_objSelectedRefundPayment != null)
        {
          // The copy carries the payout method, address, payee and contact chosen on the wizard
          // pages.
          l_res += l_objRefundPayment.CopyFrom(l_objSelectedRefundPayment);
          if (l_res.IsSuccess)
          {
            // if new Escrow account of different Billing family than nullout Contact and address information
            if (p_iEscrowAccountKey > 1)
            {
              // Escrow money goes to the escrow account itself, so the copied bank key, address,
              // payee, date and contact are reset and the method is forced to EscrowAccount.
              l_objRefundPayment.EscrowAccount.EscrowAccountKey = p_iEscrowAccountKey;
              l_objRefundPayment.BankAccount.IdentityBankingKey = 1;
              l_objRefundPayment.AddressLine1 = NullDefault.StringDefault;
              l_objRefundPayment.AddressLine2 = NullDefault.StringDefault;
              l_objRefundPayment.City = NullDefault.StringDefault;
              l_objRefundPayment.State = NullDefault.StringDefault;
              l_objRefundPayment.ZIP = NullDefault.StringDefault;
              l_objRefundPayment.Country = NullDefault.StringDefault;
              l_objRefundPayment.RefundCheckIssuedTo = NullDefault.StringDefault;
              l_objRefundPayment.RefundCheckIssuedDateTime = NullDefault.DateTimeDefault;
              l_objRefundPayment.Contact.ContactKey = 1;
              l_objRefundPayment.PaymentMethod = RefundMethod.EscrowAccount;
            }

            // The payment amount is the amount passed in, not any amount copied from the template.
            l_objRefundPayment.PayAmount = p_dRefundAmount;
            // RefundPaymentKey is set to 1, the value this code uses where no key applies.
            l_objRefundPayment.RefundPaymentKey = 1;

            // SaveRefund passes the string default for account-level payments. In that case the
            // refund's already collected items are copied into the payment instead of parsing a
            // node.
            if (p_sSelectedNode != NullDefault.StringDefault)
            {
              l_res += AddRefundItems(l_objRefundPayment, p_sSelectedNode);
            }
            else
            {
              // Account-level items were added to the refund by UpdateRefundPayments before this
              // call, which is why SaveRefund creates the account-level payment only after all
              // nodes are processed.
              l_res += l_objRefundPayment.RefundItems.CopyFrom(p_objRefund.RefundItems);
            }

            if (l_res.IsSuccess)
            {
              // The payment joins the refund only when the items were attached without error.
              l_res += p_objRefund.RefundPayments.Add(l_objRefundPayment);
            }

          }
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
             "Refund Payment object found null in AddRefundPayments().");
        }
      }
      return l_res;
    }
    /// <summary>
    /// Check the available amont in adjustment table
    /// </summary>
    /// <param name="p_dtAdjustment">Account Adjustments Details</param>
    /// <param name="p_bIsAvailable">Account Adjustment Available</param>
    /// <returns>Result</returns>
    private Result CheckAvailableAmountForAdjustment(DataTable p_dtAdjustment, out bool p_bIsAvailable)
    {
      // Reports whether the utility rows of the adjustment table sum below
      // NullDefault.DoubleDefault. Only utility is tested, because the tree shows adjustments only
      // under the utility family node.
      Result l_res = Result.Success;
      bool l_bIsAvailable = NullDefault.BoolDefault;
      if (p_dtAdjustment != null && p_dtAdjustment.Rows.Count > 0)
      {
        // The filter compares the BillingFamily column with the enum's integer value, written as
        // text.
        string l_sUtilityFilterExpression = " BillingFamily = " + Converter.CastToString(Converter.CastToInt(BillingFamily.Utility));
        // With no utility rows the result is false at once. Rows present but summing at or above
        // the default also leave it false.
        if (p_dtAdjustment.Select(l_sUtilityFilterExpression).Length > 0)
        {
          double l_dAvailableAmount = NullDefault.DoubleDefault;
          // DataTable.Compute applies the same filter that Select used above, so the sum covers
          // exactly the utility rows.
          object l_oAmount = p_dtAdjustment.Compute("Sum( AvailableAmount )", l_sUtilityFilterExpression);
          if (l_oAmount != null)
          {
            l_dAvailableAmount = Welririx.Core.Converter.CastToDouble(l_oAmount);
            if (l_dAvailableAmount < NullDefault.DoubleDefault)
            {
              l_bIsAvailable = true;
            }
          }
        }
        else
        {
          l_bIsAvailable = false;
        }
      }

      p_bIsAvailable = l_bIsAvailable;
      return l_res;
    }

    /// <summary>
    /// Check the available amont in Overpayment table
    /// </summary>
    /// <param name="p_dtOverPayment">Account Overpay Details</param>
    /// <param name="p_bIsAvailableForUtility">Utility Available</param>
    /// <param name="p_bIsAvailableForCDR">CDR Available</param>
    /// <returns>Result</returns>
    private Result CheckAvailableAmountForOverPayment(DataTable p_dtOverPayment, out bool p_bIsAvailableForUtility, out bool p_bIsAvailableForCDR)
    {
      // Sums AvailableAmount separately for utility and CDR rows; a family counts as having credit
      // when its sum is below NullDefault.DoubleDefault. RenderRefundCreditsTree runs it after
      // SetBillingFamilyForOverPayment, so unbilled rows are counted under a family.
      Result l_res = Result.Success;
      bool l_bIsAvailableForUtility = NullDefault.BoolDefault;
      bool l_bIsAvailableForCDR = NullDefault.BoolDefault;

      // A null or empty table leaves both flags at the boolean default.
      if (p_dtOverPayment != null && p_dtOverPayment.Rows.Count > 0)
      {
        double l_dAvailableAmount = NullDefault.DoubleDefault;
        string l_sUtilityFilterExpression = " BillingFamily = " + Converter.CastToString(Converter.CastToInt(BillingFamily.Utility));
        string l_sCDRFilterExpression = " BillingFamily = " + Converter.CastToString(Converter.CastToInt(BillingFamily.CDR));
        // Each family is summed independently, so one family's credit never hides or offsets the
        // other's.
        object l_oAmount = p_dtOverPayment.Compute("Sum( AvailableAmount )", l_sUtilityFilterExpression);

        if (l_oAmount != null)
        {
          l_dAvailableAmount = Welririx.Core.Converter.CastToDouble(l_oAmount);
          if (l_dAvailableAmount < NullDefault.DoubleDefault)
          {
            l_bIsAvailableForUtility = true;
          }
        }
        l_oAmount = p_dtOverPayment.Compute("Sum( AvailableAmount )", l_sCDRFilterExpression);

        if (l_oAmount != null)
        {
          l_dAvailableAmount = Welririx.Core.Converter.CastToDouble(l_oAmount);
          if (l_dAvailableAmount < NullDefault.DoubleDefault)
          {
            l_bIsAvailableForCDR = true;
          }
        }
      }
      p_bIsAvailableForUtility = l_bIsAvailableForUtility;
      p_bIsAvailableForCDR = l_bIsAvailableForCDR;
      return l_res;
    }

    /// <summary>
    /// Check the available amont in Deposits table for deposit adjustment
    /// </summary>
    /// <param name="p_dtDeposit">Account Deposit Details</param>
    /// <param name="p_bIsAvailableForUtility">Utility Available</param>
    /// <returns>Result</returns>
    private Result CheckAvailableAmountForDepositAdj(DataTable p_dtDeposit, out bool p_bIsAvailableForUtility)
    {
      // Only utility rows with DepositAdjustmentKey above 1 count here. A TransactionAmount sum
      // below the default switches on the Deposit Adjustments node.
      Result l_res = Result.Success;
      bool l_bIsAvailableForUtility = NullDefault.BoolDefault;

      if (p_dtDeposit != null && p_dtDeposit.Rows.Count > 0)
      {
        double l_dAvailableAmount = NullDefault.DoubleDefault;
        // The key condition keeps plain deposit charge rows, whose adjustment key is 1 or less,
        // out of the adjustment sum.
        string l_sUtilityFilterExpression = @"DepositAdjustmentKey > 1 AND BillingFamily = " +
                                             Converter.CastToString(Converter.CastToInt(BillingFamily.Utility));

        object l_oAmount = p_dtDeposit.Compute("Sum( TransactionAmount )", l_sUtilityFilterExpression);

        if (l_oAmount != null)
        {
          l_dAvailableAmount = Welririx.Core.Converter.CastToDouble(l_oAmount);
          if (l_dAvailableAmount < NullDefault.DoubleDefault)
          {
            l_bIsAvailableForUtility = true;
          }
        }
      }
      p_bIsAvailableForUtility = l_bIsAvailableForUtility;
      return l_res;
    }


    /// <summary>
    /// Check the available amont in Deposits table
    /// </summary>
    /// <param name="p_dtDeposit">Account Deposit Details</param>
    /// <param name="p_bIsAvailableForUtility">Utility Available</param>
    /// <param name="p_bIsAvailableForCDR">CDR Available</param>    
    /// <returns>Result</returns>
    private Result CheckAvailableAmountForDeposit(DataTable p_dtDeposit, out bool p_bIsAvailableForUtility, out bool p_bIsAvailableForCDR)
    {
      // Utility deposits count only rows with DepositChargeKey above 1, while the CDR sum takes
      // every CDR row. Each flag is set when its TransactionAmount sum is below the default.
      Result l_res = Result.Success;

      bool l_bIsAvailableForUtility = NullDefault.BoolDefault;
      bool l_bIsAvailableForCDR = NullDefault.BoolDefault;
      if (p_dtDeposit != null && p_dtDeposit.Rows.Count > 0)
      {
        double l_dAvailableAmount = NullDefault.DoubleDefault;
        // The DepositChargeKey condition separates utility deposit charges from utility deposit
        // adjustments, which CheckAvailableAmountForDepositAdj handles.
        string l_sUtilityFilterExpression = @"DepositChargeKey > 1 AND BillingFamily = " +
                                             Converter.CastToString(Converter.CastToInt(BillingFamily.Utility));
        string l_sCDRFilterExpression = " BillingFamily = " + Converter.CastToString(Converter.CastToInt(BillingFamily.CDR));

        object l_oAmount = p_dtDeposit.Compute("Sum( TransactionAmount )", l_sUtilityFilterExpression);

        if (l_oAmount != null)
        {
          l_dAvailableAmount = Welririx.Core.Converter.CastToDouble(l_oAmount);
          if (l_dAvailableAmount < NullDefault.DoubleDefault)
          {
            l_bIsAvailableForUtility = true;
          }
        }
        l_oAmount = p_dtDeposit.Compute("Sum( TransactionAmount )", l_sCDRFilterExpression);

        if (l_oAmount != null)
        {
          l_dAvailableAmount = Welririx.Core.Converter.CastToDouble(l_oAmount);
          if (l_dAvailableAmount < NullDefault.DoubleDefault)
          {
            l_bIsAvailableForCDR = true;
          }
        }
      }
      p_bIsAvailableForUtility = l_bIsAvailableForUtility;
      p_bIsAvailableForCDR = l_bIsAvailableForCDR;
      return l_res;
    }

    /// <summary>
    /// Calculate the approval required for cable
    /// </summary>
    /// <param name="p_objRefund">Refund Object</param>
    /// <param name="p_dTotalRefundAmount">Total Amount to be refunded</param>
    /// <param name="p_bCDRApprovalFlag">Indicates whether approval for CDR is required or not</param>
    /// <param name="p_bProceed"> Indicates to proceed or stop</param>
    /// <returns>Result</returns>
    private Result CheckApprovalForCDR(IRefund p_objRefund,
                                decimal p_dTotalRefundAmount, out bool p_bCDRApprovalFlag, out bool p_bProceed)
    {
      // Asks a new RefundApproval whether the CDR amount needs approval. p_bProceed becomes false
      // when no amount exists or when CheckApproval fails. p_bCDRApprovalFlag comes back false
      // when a supervisor must approve.
      Result l_res = Result.Success;
      p_bProceed = true;
      p_bCDRApprovalFlag = true;

      // Both outputs start as true, so a missing approval component still reports no approval
      // needed and proceeding allowed, along with the error.
      IRefundApproval l_objRefundApproval = NewComponent(m_REFUNDAPPROVALMoniker, CurrentUser) as IRefundApproval;
      if (l_objRefundApproval != null)
      {
        int l_iLineItemSetupKey = NullDefault.IntDefault;
        bool l_bIsAmountExists = NullDefault.BoolDefault;
        string l_sApprovalLevel = NullDefault.StringDefault;

        // CheckApproval fills the line item setup key, the approval flag, the amount-exists flag
        // and the approval level through ref parameters, and can also change the refund passed by
        // ref.
        l_res += l_objRefundApproval.CheckApproval(BillingFamily.CDR, p_dTotalRefundAmount, ref l_iLineItemSetupKey,
                                                        ref p_bCDRApprovalFlag, ref l_bIsAmountExists, ref l_sApprovalLevel,
                                                        ref p_objRefund);

        if (l_res.IsSuccess)
        {
          // Only a line item setup key above 1 is stored and evaluated. With a key of 1 or less,
          // neither status nor approvals change and proceeding stays true.
          if (l_iLineItemSetupKey > 1)
          {
            p_objRefund.RefundLineItemSetup.LineItemSetupKey = l_iLineItemSetupKey;
            if (l_bIsAmountExists)
            {
              if (!p_bCDRApprovalFlag)
              {
                // The approval level is saved for the approval page message, and a pending
                // approval stamped with the current user and time is attached to the CDR refund.
                SaveStateValue(m_SVCDRAPPROVALLEVEL, l_sApprovalLevel);
                l_objRefundApproval.Status = ApprovalStatus.Pending;
                l_objRefundApproval.SubmissionDateTime = System.DateTime.Now;
                l_objRefundApproval.SubmittedBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                l_res += p_objRefund.RefundApprovals.Add(l_objRefundApproval);
              }
              else
              {
                // No approval needed: the CDR refund is marked approved directly.
                p_objRefund.Status = ApprovalStatus.Approved;
              }
            }
            else
            {
              // An amount that does not exist for approval stops the save and tells the user with
              // the InvalidAmountToRefund message.
              p_bProceed = false;
              l_res += DisplayMessage(m_INVALIDAMOUNTTOREFUND, NullDefault.StringDefault);
            }

          }
        }
        else
        {
          p_bProceed = false;
          // Three specific result codes are turned into messages (NoLineItemSetupForCDR,
          // NoBillTypeDefined with the family name, NoApprovalLevelsDefined), and the failure is
          // replaced by the message result. Any other failure code is returned as is; proceeding
          // is false in every failure case.
          if (l_res.Code.Equals(8985989))
          {
            l_res = Result.Success;
            l_res += DisplayMessage(m_NOLINEITEMSETUPFORCDR, NullDefault.StringDefault);
          }
          else if (l_res.Code.Equals(8985990))
          {
            l_res = Result.Success;
            l_res += DisplayMessage("NoBillTypeDefined", NullDefault.StringDefault, Converter.CastToString(BillingFamily.CDR));
          }
          else if (l_res.Code.Equals(2473970))
          {
            l_res = Result.Success;
            l_res += DisplayMessage("NoApprovalLevelsDefined", NullDefault.StringDefault);
          }
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
              "RefundApproval object found null in CheckApprovalForCDR().");
      }

      return l_res;
    }

    /// <summary>
    /// Used to display the application level message.
    /// </summary>
    /// <param name="sControlID">control in which the error message should show</param>
    /// <param name="sMessageID">Message ID in the resource file</param>
    /// <returns>Result</returns>
    private Result SetLocalValidationMessage(string sControlID, string sMessageID)
    {
      // Moves focus to the given control and then attaches the localized message as its validation
      // text.
      Result l_res = Result.Success;
      string l_sDisplayMessage = NullDefault.StringDefault;

      l_sDisplayMessage = LoadLocalString(sMessageID);

      if (l_res.IsSuccess)
      {
        // Focus is set before the message, so the message appears on the focused control.
        l_res += Page.AddCommand(new CmdSetFocus(sControlID));
      }

      if (l_res.IsSuccess)
      {
        l_res += Page.AddCommand(new CmdSetValidationMsg(sControlID, l_sDisplayMessage));
      }

      return l_res;
    }

    /// <summary>
    /// Displaying a comfirmation message
    /// </summary>
    /// <param name="p_strMsgID">Message ID</param>
    /// <param name="p_sDelegateName">delegate that is invoked when selecting yes or no</param>
    /// <param name="p_sParams">parameter list</param>
    /// <returns>result</returns>
    private Result DisplayMessage(string p_strMsgID, string p_sDelegateName, params string[] p_sParams)
    {
      // Loads localized text with optional format parameters. With the string default as delegate
      // name, an information box titled with the RefundAccounts text opens. Any other name opens a
      // Yes/No question whose answer always goes to OnConfirmSaveRefund, whatever name was passed.
      Result l_res = Result.Success;

      string l_sMessage = NullDefault.StringDefault;

      l_res += Strings.LoadLocalString(ref l_sMessage, this, p_strMsgID, p_sParams);
      if (l_res.IsSuccess)
      {
        // Every call in this class passes the string default, so the information-box branch is the
        // one they reach.
        if (p_sDelegateName.Equals(NullDefault.StringDefault))
        {
          string l_sMsgTitle = NullDefault.StringDefault;
          l_res += LoadMessages(m_REFUNDACCOUNTS, out l_sMsgTitle);

          if (l_res.IsSuccess)
          {
            // The information box is 500 by 280 and titled with the same RefundAccounts text as
            // the wizard window.
            l_res += OpenMessageBox(l_sMessage, CmdShowMessageBox.MessageBoxType.Information, 500, 280, false, l_sMsgTitle, NullDefault.StringDefault);
          }

        }
        else
        {
          // The question box is wired to OnConfirmSaveRefund, which moves on only when the first
          // option is Yes.
          l_res += OpenMessageBox(l_sMessage, CmdShowMessageBox.MessageBoxType.Question,
                          new EventDelegate(OnConfirmSaveRefund), CmdShowMessageBox.MessageBoxButton.YesNo);
        }

        // A failed display adds a FAILEDLoad error on top of the existing failure, so callers see
        // both results.
        if (!l_res.IsSuccess)
        {
          l_res += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                "Display Message failed in DisplayMessage().");
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
              "Unable to read resource file in DisplayMessage().");
      }
      return l_res;
    }

    /// <summary>
    ///OnConfirm saving refund 
    /// </summary>
    ///  <param name="p_objPromptOptions">Prompt Options selected by user</param>
    /// <returns>Result</returns>
    public Result OnConfirmSaveRefund(params object[] p_objPromptOptions)
    {
      // Answer from the invalid-address prompt. Only a first option equal to Yes moves on to the
      // details page; No, or no options at all, leaves the user on the address page with Success.
      Result l_res = Result.Success;
      // The option is compared as text after conversion, so any value whose string form is exactly
      // Yes counts.
      if (p_objPromptOptions != null &&
          p_objPromptOptions.Length > 0 &&
          Converter.CastToString(p_objPromptOptions[0]).Equals("Yes"))
      {
        l_res += SetRefundState();
      }

      return l_res;
    }

    /// <summary>
    /// To get the Customer Name from global variable and set it to the corresponding control
    /// </summary>
    /// <returns>Result</returns>
    private Result GetCustomerName()
    {
      // Refills the name and contact-type boxes from the refunded-to state string built by
      // SetRefundedToOnSaveState, so the address page shows what was typed earlier. Example:
      // Smith_John_Q_Owner sets last name Smith, first John, MI Q and contact type Owner.
      Result l_res = Result.Success;
      object l_oCustomerName = GetStateValue(m_SVREFUNDEDTO);

      if (l_oCustomerName != null)
      {

        string l_sCustomerName = Converter.CastToString(l_oCustomerName);
        // Split on underscore undoes the join in SetRefundedToOnSaveState, which always writes
        // four segments.
        string[] l_sCustomerNameArray = l_sCustomerName.Split('_');
        if (l_sCustomerNameArray.Length > NullDefault.IntDefault)
        {
          if (l_sCustomerNameArray[0] != NullDefault.StringDefault)
          {
            l_res += SetControlValueContaining(m_CUSTOMERLASTNAMEEditBox, l_sCustomerNameArray[0]);
          }

          if (l_sCustomerNameArray.Length > 1)
          {
            l_res += SetControlValueContaining(m_CUSTOMERFIRSTNAMEEditBox, l_sCustomerNameArray[1]);
          }

          if (l_sCustomerNameArray.Length > 2)
          {
            l_res += SetControlValueContaining(m_CUSTOMERMIEditBox, l_sCustomerNameArray[2]);
          }

          if (l_sCustomerNameArray.Length > 2)
          {
            l_res += SetControlValueContaining(m_CONTACTTYPEEditBox, l_sCustomerNameArray[3]);
          }
        }
      }

      return l_res;
    }


    /// <summary>
    /// To get the dynamic GUI based on the group area name sent as parameter
    /// </summary>
    /// <param name="p_sGroupAreaName">group area name for which dynamic GUI is to be built</param>
    /// <param name="p_dgRefundCredit">dynamic gui object</param>
    /// <returns>Result</returns>
    private Result GetDynamicGUI(string p_sGroupAreaName, out DynamicGUI p_dgRefundCredit)
    {
      // Finds a group area by ID, clears its controls and wraps it in a fresh DynamicGUI with that
      // area as parent. If the area is not found, p_dgRefundCredit stays null and Success is
      // returned.
      Result l_res = Result.Success;

      p_dgRefundCredit = null;

      // FindControl returns the server control, and the cast below expects a GroupArea.
      object l_oControl = FindControl(p_sGroupAreaName);
      if (l_oControl != null)
      {
        GroupArea l_objGroupArea = l_oControl as GroupArea;

        // Clearing first makes each render rebuild the area from scratch instead of adding to the
        // controls of an earlier postback.
        l_objGroupArea.Controls.Clear();
        p_dgRefundCredit = new DynamicGUI(l_objGroupArea);
        if (p_dgRefundCredit != null)
        {
          p_dgRefundCredit.SetParent(p_sGroupAreaName);

        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
             " Dynamic GUI not found in GetDynamicGUI().");
        }
      }
      return l_res;
    }

    /// <summary>
    /// To get the Escrow accounts details from the hidden box
    /// </summary>
    /// <param name="p_dTotalAmountEligible">Total amount refunded</param>
    /// <param name="p_dTotalCustRefund">Total requested refund</param>
    /// <param name="p_dtEscrow">dataTable denotes the escrow details</param>
    /// <param name="p_dTotalEscrowAmount">Total escrow amount refunded</param>
    /// <returns>Result</returns>
    private Result GetEscrowAccountsDetails(out Double p_dTotalAmountEligible, out Double p_dTotalCustRefund, out System.Data.DataTable p_dtEscrow, out double p_dTotalEscrowAmount)
    {
      // Rebuilds the escrow totals from the saved tree selection rather than from the database.
      // The requested total sums the last segment of every checked node. Escrow rows are kept for
      // nodes with at least eight segments whose escrow key in segment 5 is above 1. The eligible
      // total comes from the tree page's saved state.
      Result l_res = Result.Success;

      // The output table holds one row per escrow credit: account number, amount, mode and family.
      // RenderEscrowAccountSection later groups these rows for display.
      DataTable l_dtEscrow = new DataTable();
      double l_dTotalAmountEligible = NullDefault.DoubleDefault;
      double l_dTotalCustRefund = NullDefault.DoubleDefault;
      double l_dTotalEscrowAmount = NullDefault.DoubleDefault;
      //Creating data columns
      l_dtEscrow.Columns.Add(m_ESCROWACCOUNTNUMBER, typeof(string));
      l_dtEscrow.Columns.Add(m_AMOUNT, typeof(double));
      l_dtEscrow.Columns.Add(m_MODE, typeof(string));
      l_dtEscrow.Columns.Add(m_BILLINGFAMILY, typeof(string));
      ArrayList l_arrNodeId;

      // GetSelectedNodeIDs always returns a list, empty when nothing was saved.
      l_res += GetSelectedNodeIDs(out l_arrNodeId);


      // With an empty selection, the totals stay at the double default and the table stays empty.
      if (l_res.IsSuccess && l_arrNodeId != null)
      {
        string l_sTransactionAmount = NullDefault.StringDefault;
        double l_dAmount = NullDefault.DoubleDefault;
        string l_sEscrowAccNO = NullDefault.StringDefault;
        string l_sMode = NullDefault.StringDefault;
        string l_sCustomerBillingFamily = NullDefault.StringDefault;

        // Example: checked nodes ending in _10 and _25.5 give a requested total of 35.5, whether
        // or not one of them is an escrow credit.
        foreach (string l_sSelectedItem in l_arrNodeId)
        {
          // Sum refunded toatal.
          l_dTotalCustRefund = l_dTotalCustRefund + (Welririx.Core.Converter.CastToDouble(l_sSelectedItem.Substring(l_sSelectedItem.LastIndexOf('_') + 1)));
          string[] l_sSID = l_sSelectedItem.Split('_');

          // Layout of escrow-capable nodes: 0 CreditNode, 1 family, 2 group, 3 credit key, 4
          // escrow account number, 5 escrow account key, 6 escrow transaction number, 7 amount.
          // Adjustment nodes and deposits without escrow data have fewer segments and never enter
          // here.
          if (l_sSID.Length >= 8)
          {
            // Filler nodes carry 1 in segment 5, so overpayments and deposits without an escrow
            // account are skipped even though they have eight segments.
            if (Welririx.Core.Converter.CastToInt(l_sSID[5]) > 1)
            {

              l_sEscrowAccNO = l_sSID[4];
              l_dAmount = Welririx.Core.Converter.CastToDouble(l_sSID[7]);

              l_dTotalEscrowAmount = l_dTotalEscrowAmount + l_dAmount;
              // Deposits are labelled Initial Deposits and overpayments Overpayments in the Mode
              // column. These labels group the escrow lines on screen.
              if (l_sSID[2].Equals(m_DEPOSITS))
              {
                l_sMode = m_INITIALDEPOSITS;
              }
              else if (l_sSID[2].Equals(m_OVERPAYMENTS))
              {
                l_sMode = m_OVERPAYMENTS;
              }

              // The family column gets the enum's text when segment 1 matches Utility or CDR.
              if (l_sSID[1].Equals(Converter.CastToString(BillingFamily.Utility)))
              {
                l_sCustomerBillingFamily = Converter.CastToString(BillingFamily.Utility);
              }
              else if (l_sSID[1].Equals(Converter.CastToString(BillingFamily.CDR)))
              {
                l_sCustomerBillingFamily = Converter.CastToString(BillingFamily.CDR);
              }

              //Storing the values in output datatable
              l_dtEscrow.Rows.Add(l_sEscrowAccNO, l_dAmount, l_sMode, l_sCustomerBillingFamily);
              // Committing each added row keeps the table unchanged-state, which the later Compute
              // and row loops read as ordinary data.
              l_dtEscrow.AcceptChanges();
            }
          }
        }
      }
      // The eligible total is missing if the tree page was never rendered in this run. That case
      // returns an error while still filling all outputs.
      if (GetStateValue(m_SVTOTALREFUNDAMOUNT) != null)
      {
        l_dTotalAmountEligible = Welririx.Core.Converter.CastToDouble(GetStateValue(m_SVTOTALREFUNDAMOUNT));
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
              "Total refund amount not found in GetEscrowAccountsDetails().");
      }

      p_dTotalCustRefund = l_dTotalCustRefund;
      p_dTotalAmountEligible = l_dTotalAmountEligible;
      p_dtEscrow = l_dtEscrow;
      p_dTotalEscrowAmount = l_dTotalEscrowAmount;


      return l_res;
    }

    /// <summary>
    /// To get the mail address to which will the refund be made
    /// </summary>
    /// <param name="objRefundPayment">Refund Payment object</param>
    /// <param name="mailingAddress">Output variable that holds the mailing address</param>
    /// <param name="customerName">Output variable that holds the customer name</param>
    /// <returns>Result</returns>
    private Result GetMailAddress(IRefundPayment objRefundPayment, out string mailingAddress, out string customerName)
    {
      Result l_res = Result.Success;
      string l_sMailingAddress = NullDefault.StringDefault;
      string l_sCustomerName = NullDefault.StringDefault;

      // Without the refunded-to state the address is not built, and the payee already on the
      // payment is returned unchanged.
      object l_oRefundedTo = GetStateValue(m_SVREFUNDEDTO);
      if (l_oRefundedTo != null)
      {
        string l_sRefundedTo = Welririx.Core.Converter.CastToString(l_oRefundedTo);
        // Only the first two segments are used; middle initial and contact type do not appear in
        // the payee.
        string[] l_sRefundedToName = l_sRefundedTo.Split('_');
        if (l_sRefundedToName.Length > 0)
        {
          if (l_sRefundedToName[0] != NullDefault.StringDefault)
          {
            l_sCustomerName += l_sRefundedToName[0];
          }
          if (l_sRefundedToName.Length > 1)
          {
            if (l_sRefundedToName[1] != NullDefault.StringDefault)
            {
              if (l_sCustomerName != NullDefault.StringDefault)
              {
                // Example: Smith_John_Q_Owner gives Smith,John<br/>. The Remove call below cuts
                // the last five characters, which is the <br/> tag, leaving Smith,John as the
                // payee.
                l_sCustomerName += "," + l_sRefundedToName[1] + "<br/>";
              }
              else
              {
                l_sCustomerName += l_sRefundedToName[1] + "<br/>";
              }
            }
            else
            {
              l_sCustomerName += "<br/>";
            }
          }
        }
        objRefundPayment.RefundCheckIssuedTo = l_sCustomerName.Remove(l_sCustomerName.Length - 5);

        // Each address part is added only when it differs from the string default, so missing
        // parts leave no empty break.
        if (objRefundPayment.AddressLine1 != NullDefault.StringDefault)
        {
          l_sMailingAddress += objRefundPayment.AddressLine1 + "<br/>";
        }
        if (objRefundPayment.AddressLine2 != NullDefault.StringDefault)
        {
          l_sMailingAddress += objRefundPayment.AddressLine2 + "<br/>";
        }
        if (objRefundPayment.City != NullDefault.StringDefault)
        {
          l_sMailingAddress += objRefundPayment.City;
        }
        if (objRefundPayment.State != NullDefault.StringDefault)
        {
          if (objRefundPayment.City != NullDefault.StringDefault)
          {
            // City and state come out as City,State followed by a space, then the ZIP. When the
            // city is missing, the state starts the line without a comma.
            l_sMailingAddress += ("," + objRefundPayment.State + " ");
          }
          else
          {
            l_sMailingAddress += (objRefundPayment.State + " ");
          }
        }
        if (objRefundPayment.ZIP != NullDefault.StringDefault)
        {
          l_sMailingAddress += objRefundPayment.ZIP;
        }
        if (objRefundPayment.Country != NullDefault.StringDefault)
        {
          l_sMailingAddress += "<br/>" + objRefundPayment.Country;
        }
      }
      mailingAddress = l_sMailingAddress;
      // The returned name is read back from the payment, so the caller shows exactly the payee
      // that will be saved.
      customerName = objRefundPayment.RefundCheckIssuedTo == null ? NullDefault.StringDefault : objRefundPayment.RefundCheckIssuedTo;
      return l_res;
    }

    /// <summary>
    /// To get the node Id's of the selected nodes from tree and sum the total refunds
    /// </summary>
    /// <param name="p_bIsNotSelected">state of the tree</param>
    /// <returns>Result</returns>
    private Result GetRefundTreeState(out bool p_bIsNotSelected)
    {
      // Reads the tree control's selection. Checked node IDs are saved to state for the later
      // pages. With none checked, the saved selection is cleared and the out value reports true,
      // meaning nothing is selected.
      Result l_res = Result.Success;

      TreeSelectionState l_oState = null;
      bool l_bIsChecked = NullDefault.BoolDefault;
      // The tree value is found by partial ID and cast to TreeSelectionState.
      object l_oControl = GetControlValueContaining(m_BILLTYPETree);
      if (l_oControl != null)
      {
        l_oState = (TreeSelectionState)l_oControl;
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
              "Tree State object found null in GetRefundTreeState().");
      }

      if (l_res.IsSuccess)
      {
        // CheckedNodeIds is stored as is; GetSelectedNodeIDs and SaveRefund read it back as a
        // StringCollection.
        if (l_oState.CheckedNodeIds.Count > NullDefault.IntDefault)
        {
          SaveStateValue(m_SVSELECTEDNODESIDS, l_oState.CheckedNodeIds);
        }
        else
        {
          ClearStateValue(m_SVSELECTEDNODESIDS);
          l_bIsChecked = true;
        }
      }
      p_bIsNotSelected = l_bIsChecked;
      return l_res;
    }

    /// <summary>
    /// To get the selected node ID's of the refund tree control
    /// </summary>
    /// <param name="p_arrSelectedNodeIDs">outpiut arraylist containig selected nodes</param>
    /// <returns>Result</returns>
    private Result GetSelectedNodeIDs(out ArrayList p_arrSelectedNodeIDs)
    {
      // Copies the saved StringCollection into an ArrayList. With nothing saved the list is empty,
      // never null, so callers can test Contains and loop without a null check.
      Result l_res = Result.Success;
      ArrayList l_arrSelectedItems = new ArrayList();

      object l_oSelectedNodes = GetStateValue(m_SVSELECTEDNODESIDS);
      // The as-less cast turns a missing state value into a null collection, which the check below
      // handles.
      StringCollection l_selectedNode = (StringCollection)l_oSelectedNodes;
      if (l_selectedNode != null)
      {
        foreach (string selectedNode in l_selectedNode)
        {
          l_arrSelectedItems.Add(selectedNode);
        }
      }
      p_arrSelectedNodeIDs = l_arrSelectedItems;
      return l_res;
    }


    /// <summary>
    /// If total eligible amount is less than requested money nullout the mail address
    /// </summary>
    /// <param name="p_bIsAmountExists">check whether there is an amount to be refunded that is still remaining</param>
    /// <returns>Result</returns>
    private Result HideMailingInfo(bool p_bIsAmountExists)
    {
      // Shows or hides the remaining-refunds text and the ten name, contact-type and address boxes
      // together. The first missing control stops further changes and returns NOTFOUNDControl.
      Result l_res = Result.Success;

      // The remaining-refunds template is built by RenderEscrowAccountSection, which runs before
      // this method, so it can be found here.
      object l_oControl = FindControl(m_REMAININGREFUNDSTextTemplate);
      if (l_oControl != null)
      {
        TextTemplate l_objTextTemplate = l_oControl as TextTemplate;
        l_objTextTemplate.Visible = p_bIsAmountExists;
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
              "Remaining fund text template not found in HideMailingInfo().");
      }

      // Each later control is changed only if every earlier one was found.
      if (l_res.IsSuccess)
      {
        object l_oControlCustomerLastName = FindControl(m_CUSTOMERLASTNAMEEditBox);
        if (l_oControlCustomerLastName != null)
        {
          EditBox l_objCustomerLastName = l_oControlCustomerLastName as EditBox;
          l_objCustomerLastName.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer Last name control not found in HideMailingInfo().");
        }
      }
      if (l_res.IsSuccess)
      {
        object l_oControlCustomerFirstName = FindControl(m_CUSTOMERFIRSTNAMEEditBox);
        if (l_oControlCustomerFirstName != null)
        {
          EditBox l_objCustomerFirstName = l_oControlCustomerFirstName as EditBox;
          l_objCustomerFirstName.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer First name control not found in HideMailingInfo().");
        }
      }
      if (l_res.IsSuccess)
      {
        object l_oControlCustomerMI = FindControl(m_CUSTOMERMIEditBox);
        if (l_oControlCustomerMI != null)
        {
          EditBox l_objCustomerMI = l_oControlCustomerMI as EditBox;
          l_objCustomerMI.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer MI name control not found in HideMailingInfo().");
        }
      }
      if (l_res.IsSuccess)
      {
        object l_oControlMailingAddr1 = FindControl(m_MAILINGADDRESS1EditBox);
        if (l_oControlMailingAddr1 != null)
        {
          EditBox l_objMailingAddr1 = l_oControlMailingAddr1 as EditBox;
          l_objMailingAddr1.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer Mailing Address 1 control not found in HideMailingInfo().");
        }
      }
      if (l_res.IsSuccess)
      {
        object l_oControlMailingAddr2 = FindControl(m_MAILINGADDRESS2EditBox);
        if (l_oControlMailingAddr2 != null)
        {
          EditBox l_objMailingAddr2 = l_oControlMailingAddr2 as EditBox;
          l_objMailingAddr2.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer Mailing Address 2 control not found in HideMailingInfo().");
        }
      }
      if (l_res.IsSuccess)
      {
        object l_oControlCity = FindControl(m_CITYEditBox);
        if (l_oControlCity != null)
        {
          EditBox l_objCity = l_oControlCity as EditBox;
          l_objCity.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer city control not found in HideMailingInfo().");
        }
      }
      if (l_res.IsSuccess)
      {
        object l_oControlState = FindControl(m_STATEPROVINCEEditBox);
        if (l_oControlState != null)
        {
          EditBox l_objState = l_oControlState as EditBox;
          l_objState.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer State Province control not found in HideMailingInfo().");
        }
      }
      if (l_res.IsSuccess)
      {
        object l_oControlZIP = FindControl(m_ZIPPCEditBox);
        if (l_oControlZIP != null)
        {
          EditBox l_objZIP = l_oControlZIP as EditBox;
          l_objZIP.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer Zip PC control not found in HideMailingInfo().");
        }
      }
      if (l_res.IsSuccess)
      {
        object l_oControlCountry = FindControl(m_COUNTRYEditBox);
        if (l_oControlCountry != null)
        {
          EditBox l_objCountry = l_oControlCountry as EditBox;
          l_objCountry.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer Country control not found in HideMailingInfo().");
        }
      }

      if (l_res.IsSuccess)
      {
        object l_oControlContactType = FindControl(m_CONTACTTYPEEditBox);
        if (l_oControlContactType != null)
        {
          EditBox l_objContactType = l_oControlContactType as EditBox;
          l_objContactType.Visible = p_bIsAmountExists;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Customer Country control not found in HideMailingInfo().");
        }
      }

      return l_res;
    }


    /// <summary>
    /// To get the localized messages from the resource file of this applet.
    /// </summary>
    /// <param name="p_sMsgId"> MessageId in the resource file </param>
    /// <param name="p_sMessage">Localized message</param>
    /// <param name="p_sParams">Array of Params</param>
    /// <returns>Result</returns>
    private Result LoadMessages(string p_sMsgId, out string p_sMessage, params string[] p_sParams)
    {
      // The message ID itself is the fallback text: p_sMessage starts as the ID and is passed to
      // LoadLocalString only when server strings exist.
      Result l_res = Result.Success;

      p_sMessage = p_sMsgId;
      if (Welririx.Core.ServerApplication.Strings != null)
      {
        l_res += LoadLocalString(ref p_sMessage, p_sMsgId, p_sParams);
      }
      return l_res;
    }

    /// <summary>
    /// To set the page controls based on the page being viewed - Approval page
    /// </summary>
    /// <param name="p_bApprovalFlag">check whether its approval page</param>
    /// <returns>Result</returns>
    private Result RenderPageControls(bool p_bApprovalFlag)
    {

      // Renders the approval page from the flags SwapApproval saved. Both flags true means no
      // approval was needed: Submit and Cancel are hidden, Close is shown, the approved total is
      // displayed and the comments area is hidden. Otherwise the approval label lists a supervisor
      // message for each family that needs approval.
      Result l_res = Result.Success;

      if (p_bApprovalFlag)
      {
        // Both flags are unboxed directly. SwapApproval saves them together with the approval-page
        // flag, so they are present whenever this branch runs.
        object l_oUtilApprovalflag = GetStateValue(m_SVUTILAPPROVALFLAG);
        object l_oCDRApprovalFlag = GetStateValue(m_SVCDRAPPROVALFLAG);
        if ((bool)l_oUtilApprovalflag && (bool)l_oCDRApprovalFlag)
        {
          // Hiding Submit leaves Close as the only action, and OnClickApprovalClose then closes
          // the whole wizard.
          l_res += Page.AddCommand(new CmdSetInternalButtonVisible(m_SUBMITButton, false)); //Final Submit button
          l_res += Page.AddCommand(new CmdSetInternalButtonVisible("btnCancel", false)); // Close Button
          l_res += Page.AddCommand(new CmdSetInternalButtonVisible("btnClose", true)); //Close button visible
          // Without the approval label, the approved message is skipped but the comments are still
          // hidden.
          object l_oApprovalControl = FindControl(m_APPROVALLabel);

          // No approval required the display that the return is approved.
          if (l_oApprovalControl != null)
          {
            object l_oTotalRefundAmount = GetStateValue(m_SVTOTALREFUNDAMOUNT);
            if (l_oTotalRefundAmount != null)
            {
              Label l_objApprovalLabel = l_oApprovalControl as Label;
              if (l_objApprovalLabel != null)
              {

                string l_sMessage = NullDefault.StringDefault;
                // The total is unboxed as decimal. That holds because SwapApproval replaced the
                // tree's double total with a decimal sum before this page opened.
                l_res += LoadMessages(m_HASSUCCESSFULYAPPROVED, out l_sMessage, ((decimal)l_oTotalRefundAmount).ToString("C"));
                if (l_res.IsSuccess)
                {
                  l_objApprovalLabel.SetInnerHtml = true;
                  l_objApprovalLabel.Text = "&nbsp;" + l_sMessage;
                }
              }
              else
              {
                l_res += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                  "Fails to add Label in RenderPageControls().");
              }
            }
            else
            {
              l_res += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                    "Fails to load total refund amount in RenderPageControls().");
            }
          }
          if (l_res.IsSuccess)
          {
            // clean existing comments and hiding it.
            object l_oControlString = FindControl(m_REFUNDAPPROVALCOMMENTSHtmlComments);
            // Comments are hidden because nothing waits for approval, so OnClickFinalSubmit is not
            // used on this page.
            if (l_oControlString != null)
            {
              HTMLComments l_objComments = l_oControlString as HTMLComments;
              if (l_objComments != null)
              {
                l_objComments.Visible = false;
                object l_oRefundApprovalComments = FindControl("GroupAreaComments");
                if (l_oRefundApprovalComments != null)
                {
                  GroupArea l_objRefundApprovalComments = l_oRefundApprovalComments as GroupArea;
                  if (l_objRefundApprovalComments != null)
                  {
                    l_objRefundApprovalComments.Visible = false;
                  }
                }
                else
                {
                  l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                     "Comments GroupArea control for approval comments not found in RenderPageControls().");
                }
              }
            }
            else
            {
              l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                    "HTMLComments control for approval comments not found in RenderPageControls().");
            }
          }
        }
        else
        {
          // With approval pending, Close is hidden so the user leaves through Submit or Cancel.
          l_res += Page.AddCommand(new CmdSetInternalButtonVisible("btnClose", false));
          // if approval needed the display the approval level.
          object l_oApprovalControl = FindControl(m_APPROVALLabel);

          if (l_oApprovalControl != null)
          {
            // needs utility approval
            Label l_objApprovalLabel = l_oApprovalControl as Label;
            // A false utility flag means SaveRefund found that a supervisor must approve the
            // utility amount and attached a pending approval.
            if (!(bool)l_oUtilApprovalflag)
            {
              object l_oUtilityRefundAmount = GetStateValue(m_SVUTILITYREFUNDAMOUNT);
              if (l_oUtilityRefundAmount != null)
              {
                string l_sMessage = NullDefault.StringDefault;
                object l_oApprovalLevel = GetStateValue(m_SVAPPROVALLEVEL);
                if (l_oApprovalLevel != null)
                {
                  // With the RefundAdvSystem feature switch on, the utility message takes only the
                  // amount; otherwise it also names the approval level saved by SaveRefund.
                  IFeatureSwitchesCollection switchesCollection = ServerApplication.NewComponent<IFeatureSwitchesCollection>();
                  bool isFeatureSwitchOn = switchesCollection.IsActivated(BillingFeatureSwitches.RefundAdvSystem);
                  if (isFeatureSwitchOn)
                    l_res += LoadMessages(m_SUPERVISORAPPROVALREQUIREDFORUTILITYADVANCED, out l_sMessage, ((decimal)l_oUtilityRefundAmount).ToString("C"));
                  else
                    l_res += LoadMessages(m_SUPERVISORAPPROVALREQUIREDFORUTILITY, out l_sMessage, ((decimal)l_oUtilityRefundAmount).ToString("C"), Converter.CastToString(l_oApprovalLevel));

                  if (l_res.IsSuccess)
                  {
                    l_objApprovalLabel.SetInnerHtml = true;
                    l_objApprovalLabel.Text = "&nbsp;" + l_sMessage;
                  }
                }
                else
                {
                  l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                     "Approval Level not found in RenderPageControls().");
                }
              }
            }

            // needs cdr approval
            if (!(bool)l_oCDRApprovalFlag)
            {
              // The CDR amount is the including-escrow total that SaveRefund passed to
              // SwapApproval.
              object l_oCDRRefundAmount = GetStateValue(m_SVCDRREFUNDAMOUNT);
              if (l_oCDRRefundAmount != null)
              {
                string l_sMessage = NullDefault.StringDefault;
                object l_oCdrApprovalLevel = GetStateValue(m_SVCDRAPPROVALLEVEL);

                if (l_oCdrApprovalLevel != null)
                {
                  l_res += LoadMessages(m_SUPERVISORAPPROVALREQUIREDFORCDR, out l_sMessage, ((decimal)l_oCDRRefundAmount).ToString("C"), Converter.CastToString(l_oCdrApprovalLevel));
                  if (l_res.IsSuccess)
                  {
                    l_objApprovalLabel.SetInnerHtml = true;
                    // The CDR text is appended after any utility text, so both messages appear
                    // when both families need approval.
                    l_objApprovalLabel.Text = l_objApprovalLabel.Text + "&nbsp;" + l_sMessage;
                  }
                }
                else
                {
                  l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                    "Approval Level not found in RenderPageControls().");
                }
              }
            }
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                  "Label control for approval not found in RenderPageControls().");
          }
        }
      }
      else
      {
        // A false flag falls back to the normal wizard page named in state.
        l_res += RenderPageControls();
      }
      return l_res;
    }

    /// <summary>
    /// To render the account adjustments node and its child nodes if any
    /// </summary>
    /// <param name="p_sBillingTypeNodeId">Acutal Node Id</param>
    /// <param name="p_dtAccountAdjustment">Adjustments data table</param>     
    /// <param name="p_objBillingFamily">CDR or Utility</param>
    /// <param name="p_dTotalRefundAmount">Total refund amount for all the Adjustments</param>
    /// <returns>Result</returns>
    private Result RenderAccountAdjustmentsNodes(string p_sBillingTypeNodeId, DataTable p_dtAccountAdjustment, BillingFamily p_objBillingFamily, out double p_dTotalRefundAmount)
    {
      // Adds one checkbox child per distinct AdjustmentKey in the family, summing AvailableAmount
      // over that key's rows. The child ID is the parent ID plus the key and the absolute total.
      // The label shows the line item setup of the last matching row, the key, and the total as
      // currency.
      Result l_res = Result.Success;

      double l_dTotalRefundAmount = NullDefault.DoubleDefault;
      double l_dTotalAmountPerAdj = NullDefault.DoubleDefault;
      string l_sChildNodeID = NullDefault.StringDefault;
      string l_sAdjLineItemDesc = NullDefault.StringDefault;

      string l_sFilterExpression = NullDefault.StringDefault;
      object l_oCompute = null;
      ArrayList l_arrSelectedNodeIDs;
      string l_sAdjSeqNo = NullDefault.StringDefault;
      DataView l_dv = p_dtAccountAdjustment.DefaultView;
      // The RowFilter on DefaultView limits the distinct-key table to this family. Compute and
      // Select below work on the table itself and ignore the view, so they repeat the family
      // filter.
      l_dv.RowFilter = "BillingFamily = " + Converter.CastToString((int)p_objBillingFamily);
      bool l_bDistinct = true;

      // ToTable with distinct true and one column yields each adjustment key once.
      DataTable l_dtDistAccountAdjustmentIDs = l_dv.ToTable(l_bDistinct, m_ADJUSTMENTKEY);
      l_res += GetSelectedNodeIDs(out l_arrSelectedNodeIDs);
      if (l_res.IsSuccess)
      {
        foreach (DataRow foDataRow in l_dtDistAccountAdjustmentIDs.Rows)
        {
          l_sFilterExpression = " AdjustmentKey = " + Converter.CastToString(foDataRow[m_ADJUSTMENTKEY])
                              + " AND BillingFamily = " + Converter.CastToString((int)p_objBillingFamily);

          // The sum for one key can span several rows, so several rows for the same adjustment
          // appear as a single node.
          l_oCompute = p_dtAccountAdjustment.Compute("Sum( AvailableAmount )", l_sFilterExpression);
          l_dTotalAmountPerAdj = Welririx.Core.Converter.CastToDouble(l_oCompute);

          // The last matching row supplies the key and line item description shown on the node.
          DataRow[] l_drArray = p_dtAccountAdjustment.Select(l_sFilterExpression);
          if (l_drArray.Length > NullDefault.IntDefault)
          {
            l_sAdjSeqNo = Converter.CastToString(l_drArray[l_drArray.Length - 1][m_ADJUSTMENTKEY]);
            // Example: key 812 with rows of -15 and -25.5 gives a total of -40.5 and the ID
            // {parent}_812_40.5; the signed -40.5 is what is added to the running total.
            l_sChildNodeID = p_sBillingTypeNodeId + "_" + Converter.CastToString(l_sAdjSeqNo) + "_" + Converter.CastToString(Math.Abs(l_dTotalAmountPerAdj));
            l_sAdjLineItemDesc = Converter.CastToString(l_drArray[l_drArray.Length - 1][m_LINEITEMSETUP]);
          }
          else
          {
            l_sChildNodeID = p_sBillingTypeNodeId + "_" + Converter.CastToString(Math.Abs(l_dTotalAmountPerAdj));
          }

          // A new tree node is sent for every key, even when its total is not below the default;
          // only the deposit renderer filters on the total.
          TreeNodeWeb l_objChildTreeNodeWeb = new TreeNodeWeb();
          l_objChildTreeNodeWeb.DisplayText = l_sAdjLineItemDesc + "  # " + l_sAdjSeqNo + " " + Math.Abs(l_dTotalAmountPerAdj).ToString("C");
          l_objChildTreeNodeWeb.IconUrl = m_ADJUSTMENTTreeNodeIconURL;
          l_dTotalRefundAmount = l_dTotalRefundAmount + l_dTotalAmountPerAdj;
          // RenderChildNodes sets the ID, adds the checkbox and restores an earlier check.
          l_res += RenderChildNodes(l_objChildTreeNodeWeb, p_sBillingTypeNodeId, l_sChildNodeID, l_arrSelectedNodeIDs);
        }
      }
      p_dTotalRefundAmount = l_dTotalRefundAmount;
      return l_res;
    }

    /// <summary>
    /// To render the overpayments node and its child nodes if any
    /// </summary>
    /// <param name="p_sBillingTypeNodeId">Actual Node Id</param>
    /// <param name="p_dtOverpayments">OverPayment data table</param>     
    /// <param name="p_objBillingFamily">CDR or Utility</param>
    /// <param name="p_dTotalRefundAmount">Total refund amount for all the Overpayments</param>
    /// <returns>Result</returns>
    private Result RenderOverpaymentsNodes(string p_sBillingTypeNodeId, DataTable p_dtOverpayments, BillingFamily p_objBillingFamily, out double p_dTotalRefundAmount)
    {
      // Adds one child per distinct PayKey, summing AvailableAmount for that key in the family.
      // Overpayments tied to an escrow transaction number above 1 get the escrow account number,
      // escrow account key and transaction number in their ID; the rest get 1_1_1 in those places,
      // so both kinds share one segment layout.
      Result l_res = Result.Success;

      double l_dTotalRefundAmount = NullDefault.DoubleDefault;
      double l_dTotalAmountPerOp = NullDefault.DoubleDefault;
      DataView l_dv = p_dtOverpayments.DefaultView;
      bool l_bDistinct = true;
      // Unlike the adjustment renderer, the distinct PayKey list is not filtered by family. A key
      // with no rows in this family produces no node, because the Select below then finds nothing.
      DataTable l_dtDistOverPaymentIDs = l_dv.ToTable(l_bDistinct, m_PAYKEY);
      string l_sChildNodeID = NullDefault.StringDefault;
      string l_sFilterExpression = NullDefault.StringDefault;
      object l_oCompute = null;
      ArrayList l_arrSelectedNodeIDs;
      string l_sPaySeqNo = NullDefault.StringDefault;
      double l_dEscrowTransNumber = NullDefault.DoubleDefault;
      string l_sBatchAndTrace = NullDefault.StringDefault;
      l_res += GetSelectedNodeIDs(out l_arrSelectedNodeIDs);

      if (l_res.IsSuccess)
      {
        foreach (DataRow foDataRow in l_dtDistOverPaymentIDs.Rows)
        {
          // The family condition is appended only for Utility or CDR, so any other family sums the
          // key across all families.
          l_sFilterExpression = " PayKey = " + Converter.CastToString(foDataRow[m_PAYKEY]);

          if (p_objBillingFamily.Equals(BillingFamily.Utility))
          {
            l_sFilterExpression = l_sFilterExpression + " AND BillingFamily = " + Converter.CastToString(Convert.ToInt32(BillingFamily.Utility));
          }
          else if (p_objBillingFamily.Equals(BillingFamily.CDR))
          {
            l_sFilterExpression = l_sFilterExpression + " AND BillingFamily = " + Converter.CastToString(Convert.ToInt32(BillingFamily.CDR));
          }

          // The sum is taken before the row lookup, and only the rows found below decide whether a
          // node is drawn.
          l_oCompute = p_dtOverpayments.Compute("Sum( AvailableAmount )", l_sFilterExpression);
          l_dTotalAmountPerOp = Welririx.Core.Converter.CastToDouble(l_oCompute);

          DataRow[] l_drArray = p_dtOverpayments.Select(l_sFilterExpression);
          if (l_drArray.Length > NullDefault.IntDefault)
          {
            l_sPaySeqNo = Converter.CastToString(l_drArray[l_drArray.Length - 1][m_PAYKEY]);

            // Escrow data is used only when both the transaction number and the account number are
            // present in the last row.
            if (!string.IsNullOrEmpty(Converter.CastToString(l_drArray[l_drArray.Length - 1][m_ESCROWTRANSACTIONNUMBER])) &&
              !string.IsNullOrEmpty(Converter.CastToString(l_drArray[l_drArray.Length - 1][m_ESCROWACCOUNTNUMBER])))
            {
              l_dEscrowTransNumber = Converter.CastToDouble(l_drArray[l_drArray.Length - 1][m_ESCROWTRANSACTIONNUMBER]);

              if (l_dEscrowTransNumber > 1.0)
              {
                // Example: pay key 300 with escrow account number E9, escrow key 45, transaction 7
                // and sum -20 gives {parent}_300_E9_45_7_20. SaveRefund later finds 45 in segment
                // 5 and routes the money to that escrow account.
                l_sChildNodeID = p_sBillingTypeNodeId + "_" +
                Converter.CastToString(l_sPaySeqNo) + "_" +
                Converter.CastToString(l_drArray[l_drArray.Length - 1][m_ESCROWACCOUNTNUMBER]) + "_" +
                Converter.CastToString(l_drArray[l_drArray.Length - 1][m_ESCROWACCOUNTKEY]) + "_" +
                Converter.CastToString(l_dEscrowTransNumber) + "_" +
                Converter.CastToString(Math.Abs(l_dTotalAmountPerOp));
              }
              else
              {
                // Filler values of 1 keep segment 5 at 1, which UpdateRefundPayments and
                // GetEscrowAccountsDetails treat as no escrow account.
                l_sChildNodeID = p_sBillingTypeNodeId + "_" +
                Converter.CastToString(l_sPaySeqNo) + "_" +
                "1" + "_" + "1" + "_" + "1" + "_" +
                Converter.CastToString(Math.Abs(l_dTotalAmountPerOp));
              }
            }
            else
            {
              l_sChildNodeID = p_sBillingTypeNodeId + "_" +
                Converter.CastToString(l_sPaySeqNo) + "_" +
                "1" + "_" + "1" + "_" + "1" + "_" +
                Converter.CastToString(Math.Abs(l_dTotalAmountPerOp));
            }

            // The node label comes from the OverPayBatchAndTraceVal resource, formatted with the
            // batch and trace numbers of the last matching row.
            l_res += LoadMessages(m_OVERPAYBATCHANDTRACEVAL, out l_sBatchAndTrace, Converter.CastToString(l_drArray[l_drArray.Length - 1][m_BATCHNO]), Converter.CastToString(l_drArray[l_drArray.Length - 1][m_TRACENO]));
            if (l_res.IsSuccess)
            {
              TreeNodeWeb l_objChildTreeNodeWeb = new TreeNodeWeb();
              l_objChildTreeNodeWeb.DisplayText = l_sBatchAndTrace + " " + Math.Abs(l_dTotalAmountPerOp).ToString("C");
              l_objChildTreeNodeWeb.IconUrl = m_OVERPAYMENTSTreeNodeIconURL;
              // The signed per-payment total is added to the family total that
              // RenderRefundBillFamily saves as the eligible amount.
              l_dTotalRefundAmount = l_dTotalRefundAmount + l_dTotalAmountPerOp;

              l_res += RenderChildNodes(l_objChildTreeNodeWeb, p_sBillingTypeNodeId, l_sChildNodeID, l_arrSelectedNodeIDs);
            }
          }

        }
      }
      p_dTotalRefundAmount = l_dTotalRefundAmount;
      return l_res;
    }

    /// <summary>
    /// To render the Desposit node and its child nodes if any
    /// </summary>
    /// <param name="p_sBillingTypeNodeId">Parent node ID</param>
    /// <param name="p_dtDeposits">Deposit Dat Table</param>
    /// <param name="p_objBillingFamily">CDR or Utilty</param>    
    ///  <param name="p_dTotalRefundAmount">Total refund amount for all the Deposits</param>    
    /// <returns>Result</returns>
    private Result RenderDepositsNodes(string p_sBillingTypeNodeId, DataTable p_dtDeposits, BillingFamily p_objBillingFamily, out double p_dTotalRefundAmount)
    {
      // Adds one child per distinct deposit key in the family. It uses DepositAdjustmentKey when
      // the parent is the Deposit Adjustments group and DepositChargeKey otherwise. Only keys
      // above 1 count, totals are rounded to two places, and a child is added only when its total
      // is below the default.
      Result l_res = Result.Success;

      double l_dTotalRefundAmount = NullDefault.DoubleDefault;
      double l_dTotalAmountPerDep = NullDefault.DoubleDefault;
      string l_sCompareKeyCaption = NullDefault.StringDefault; ;
      string l_sDistinctKeyCaption = NullDefault.StringDefault;

      string l_sDepBillingFamily = p_sBillingTypeNodeId;
      string l_sDepLineItemSetup = NullDefault.StringDefault;
      // Segment 2 of the parent ID is the group name. RenderDepositNodeForBillingFamily writes the
      // Deposit Adjustments constant there for adjustments.
      if (l_sDepBillingFamily.Split('_')[2] == m_DEPOSITADJUSTMENTS)
      {
        l_sCompareKeyCaption = m_DEPOSITADJUSTMENTKEY;
      }
      else
      {
        l_sCompareKeyCaption = m_DEPOSITCHARGEKEY;
      }

      // Getting distict depositkey
      DataView l_dv = p_dtDeposits.DefaultView;
      bool l_bDistinct = true;
      // Distinct keys are taken from the whole table; the filter below drops keys of 1 or less and
      // keys from other families.
      DataTable l_dtDistDepKeys = l_dv.ToTable(l_bDistinct, l_sCompareKeyCaption);
      string l_sFilterExpression = NullDefault.StringDefault; ;
      string l_sDepKey = string.Empty;
      object l_oCompute = null;
      ArrayList l_arrSelectedNodeIDs;
      double l_dEscrowTransNumber = NullDefault.DoubleDefault;
      string l_sChildNodeID = NullDefault.StringDefault;
      l_res += GetSelectedNodeIDs(out l_arrSelectedNodeIDs);

      if (l_res.IsSuccess)
      {
        // Iterate all the deposit keys
        foreach (DataRow foDataRow in l_dtDistDepKeys.Rows)
        {
          l_sDepKey = Converter.CastToString(foDataRow[l_sCompareKeyCaption]);
          // Example filter: DepositChargeKey > 1 AND DepositChargeKey = 64 AND BillingFamily = n,
          // where n is the family's integer value.
          l_sFilterExpression = l_sCompareKeyCaption + " > 1 AND  " + l_sCompareKeyCaption + " = " + Converter.CastToString(foDataRow[l_sCompareKeyCaption]);

          if (p_objBillingFamily.Equals(BillingFamily.Utility))
          {
            l_sFilterExpression = l_sFilterExpression + " AND BillingFamily = " + Converter.CastToString(Convert.ToInt32(BillingFamily.Utility));
          }
          else if (p_objBillingFamily.Equals(BillingFamily.CDR))
          {
            l_sFilterExpression = l_sFilterExpression + " AND BillingFamily = " + Converter.CastToString(Convert.ToInt32(BillingFamily.CDR));

          }

          // Rows are selected before summing, so a key with no matching rows adds nothing to the
          // total.
          DataRow[] l_drArray = p_dtDeposits.Select(l_sFilterExpression);
          l_sDepLineItemSetup = NullDefault.StringDefault;
          if (l_drArray.Length > NullDefault.IntDefault)
          {
            // Rounding to two places keeps the amount written into the node ID, and parsed back by
            // SaveRefund, at cent precision.
            l_oCompute = p_dtDeposits.Compute("Sum( " + m_TRANSACTIONAMOUNT + " )", l_sFilterExpression);
            l_dTotalAmountPerDep = Math.Round(Welririx.Core.Converter.CastToDouble(l_oCompute), 2);
            if (!string.IsNullOrEmpty(Converter.CastToString(l_drArray[l_drArray.Length - 1][m_ESCROWTRANSACTIONNUMBER])) &&
              !string.IsNullOrEmpty(Converter.CastToString(l_drArray[l_drArray.Length - 1][m_ESCROWACCOUNTNUMBER])))
            {
              l_dEscrowTransNumber = Converter.CastToDouble(l_drArray[l_drArray.Length - 1][m_ESCROWTRANSACTIONNUMBER]);

              if (l_dEscrowTransNumber > 1.0)
              {
                l_sChildNodeID = p_sBillingTypeNodeId + "_" +
                Converter.CastToString(l_sDepKey) + "_" +
                Converter.CastToString(l_drArray[l_drArray.Length - 1][m_ESCROWACCOUNTNUMBER]) + "_" +
                Converter.CastToString(l_drArray[l_drArray.Length - 1][m_ESCROWACCOUNTKEY]) + "_" +
                Converter.CastToString(l_dEscrowTransNumber) + "_" +
                Converter.CastToString(Math.Abs(l_dTotalAmountPerDep));
              }
              else
              {
                l_sChildNodeID = p_sBillingTypeNodeId + "_" +
                Converter.CastToString(l_sDepKey) + "_" +
                "1" + "_" + "1" + "_" + "1" + "_" +
                Converter.CastToString(Math.Abs(l_dTotalAmountPerDep));
              }
            }
            else
            {
              // Deposits without escrow numbers get only 1_1 filler, so their ID has seven
              // segments. UpdateRefundPayments still reads segment 5 as 1 and treats them as
              // account-level.
              l_sChildNodeID = p_sBillingTypeNodeId + "_" +
                Converter.CastToString(l_sDepKey) + "_" +
                "1" + "_" + "1" + "_" +
                Converter.CastToString(Math.Abs(l_dTotalAmountPerDep));
            }
            l_sDepLineItemSetup = Converter.CastToString(l_drArray[l_drArray.Length - 1][m_LINEITEMSETUP]);
            TreeNodeWeb l_objChildTreeNodeWeb = new TreeNodeWeb();
            l_objChildTreeNodeWeb.DisplayText = l_sDepLineItemSetup + " # " + l_sDepKey + " " + Math.Abs(l_dTotalAmountPerDep).ToString("C");
            l_objChildTreeNodeWeb.IconUrl = m_DEPOSITSTreeNodeIconURL;
            // The running total includes every key's signed total, including keys not drawn
            // because their total is not below the default.
            l_dTotalRefundAmount = l_dTotalRefundAmount + l_dTotalAmountPerDep;

            if (l_dTotalAmountPerDep < NullDefault.DoubleDefault)
            {
              l_res += RenderChildNodes(l_objChildTreeNodeWeb, p_sBillingTypeNodeId, l_sChildNodeID, l_arrSelectedNodeIDs);
            }
          }
        }
      }
      p_dTotalRefundAmount = l_dTotalRefundAmount;
      return l_res;
    }

    /// <summary>
    /// to render the child nodes
    /// </summary>
    /// <param name="p_objTreeNodeWeb">tree node web object</param>
    /// <param name="p_sBillingTypeNodeId">immediate parent node id</param>   
    /// <param name="p_sChildNodeID">immediate child node id</param>
    /// <param name="p_arrSelectedNode">arraylist consisting of the selected node</param>
    /// <returns>Result</returns>
    private Result RenderChildNodes(TreeNodeWeb p_objTreeNodeWeb, string p_sBillingTypeNodeId, string p_sChildNodeID, ArrayList p_arrSelectedNode)
    {
      // Finishes a leaf node: it gets its ID, a checkbox and no children, is pre-checked when its
      // ID is among the saved selections, and is sent to the client tree under its parent.
      Result l_res = Result.Success;

      p_objTreeNodeWeb.NodeId = p_sChildNodeID;
      p_objTreeNodeWeb.HasCheckBox = true;
      p_objTreeNodeWeb.MightHaveChildren = false;
      // Matching is exact equality on the whole ID, so a credit whose amount changed gets a new ID
      // and its earlier check is not restored.
      if (p_arrSelectedNode != null && p_arrSelectedNode.Contains(p_sChildNodeID))
      {
        p_objTreeNodeWeb.CheckedState = TreeCheckedState.Checked;
      }


      // The tree is addressed by its decorated client name, and the parent by its node ID.
      l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), p_sBillingTypeNodeId, p_objTreeNodeWeb));

      return l_res;
    }

    /// <summary>
    /// To render the mailing address and escrow data gird
    /// </summary>
    /// <returns>Result</returns>
    private Result RenderRefundAccountAddress()
    {
      // Address page render: escrow totals from the saved selection are drawn into the escrow
      // group area, and the name and address boxes are shown only when some requested money is
      // left after escrow refunds.
      Result l_res = Result.Success;

      double l_dTotalAmountEligible = NullDefault.DoubleDefault;
      double l_dTotalCustRefund = NullDefault.DoubleDefault;
      double l_dTotalRemaining = NullDefault.DoubleDefault;
      double l_dTotalEscrowAmount = NullDefault.DoubleDefault;
      DataTable l_dtEscrow = new DataTable();

      // All totals and the escrow table are rebuilt from state on each render, so this page needs
      // no data of its own between postbacks.
      l_res += GetEscrowAccountsDetails(out l_dTotalAmountEligible, out l_dTotalCustRefund, out l_dtEscrow, out l_dTotalEscrowAmount);
      if (l_res.IsSuccess)
      {
        // The name boxes are refilled from the refunded-to state, which holds values typed on an
        // earlier visit.
        l_res += GetCustomerName();
      }

      if (l_res.IsSuccess)
      {
        // The escrow group area is cleared and rebuilt so repeated renders do not stack duplicate
        // lines.
        object l_oControl = FindControl(m_ESCROWGroupArea);
        if (l_oControl != null)
        {
          GroupArea l_objGroupArea = l_oControl as GroupArea;

          l_objGroupArea.Controls.Clear();
          DynamicGUI l_objDynamicGUI = new DynamicGUI(l_objGroupArea);

          if (l_objDynamicGUI != null)
          {
            l_res += RenderEscrowAccountSection(l_objDynamicGUI, l_dtEscrow, l_dTotalAmountEligible, l_dTotalCustRefund, l_dTotalEscrowAmount);
            l_objDynamicGUI.SetToDefaultParent();
          }
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
            "Escrow GroupArea not found in RenderRefundAccountAddress().");
        }


        if (l_res.IsSuccess)
        {
          // Example: 35.5 requested with 25 going to escrow leaves 10.5. When that remainder
          // exceeds the double default the mailing fields show; when everything goes to escrow
          // they hide.
          l_dTotalRemaining = l_dTotalCustRefund - l_dTotalEscrowAmount;
          if (l_dTotalRemaining > NullDefault.DoubleDefault)
          {
            l_res += HideMailingInfo(true);
            if (l_res.IsSuccess)
            {
              // The name boxes are filled again after they become visible.
              l_res += GetCustomerName();
            }
          }
          else
          {
            // With nothing left to mail, the name and address boxes are hidden rather than
            // cleared.
            l_res += HideMailingInfo(false);
          }
        }
      }
      return l_res;
    }

    /// <summary>
    /// To render the account info and the Escrow data grid
    /// </summary>
    /// <param name="p_objDynamicGUI">Dynamic Gui that is to be built</param>
    /// <param name="p_dtEscrow">Input Escrow data table</param>
    /// <param name="p_dTotalAmountEligible">Total Amount eligible for renfund</param>
    /// <param name="p_dTotalCustRefund">Total customer's requested amount for refund</param>
    /// <param name="p_dTotalEscrowAmount">Escrow Total amount for refund</param>
    /// <returns>Result</returns>
    private Result RenderEscrowAccountSection(DynamicGUI p_objDynamicGUI, DataTable p_dtEscrow, double p_dTotalAmountEligible, double p_dTotalCustRefund, double p_dTotalEscrowAmount)
    {
      // Builds the summary lines for the address and details pages with DynamicGUI templates. On
      // the address page, when an eligible total exists, account and requested-amount lines come
      // first. Both pages then get one line per escrow group and a final line for the remaining
      // money, worded for the page.
      Result l_res = Result.Success;

      // The current page decides which labels are built, so this one method serves both pages.
      string l_sCurrentPageID = Welririx.Core.Converter.CastToString(GetStateValue(m_SVCURRENTPAGE));

      string l_sMustRefundedToEscrowMsg = NullDefault.StringDefault;
      string l_sRefundedToEscrowAccountMsg = NullDefault.StringDefault;
      string l_sNoRefundsToEscrowMsg = NullDefault.StringDefault;
      // The three escrow texts are loaded together before any are needed; a failed load stops the
      // optional header lines.
      l_res += LoadMessages(m_MUSTREFUNDEDTOESCROW, out l_sMustRefundedToEscrowMsg);
      l_res += LoadMessages(m_REFUNDEDTOESCROWACCOUNT, out l_sRefundedToEscrowAccountMsg);
      l_res += LoadMessages(m_NOREFUNDSTOESCROW, out l_sNoRefundsToEscrowMsg);

      // The header lines appear only on the address page and only when the saved eligible total
      // differs from the double default.
      if (l_res.IsSuccess && p_dTotalAmountEligible != NullDefault.DoubleDefault && l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTADDRESS))
      {
        // Each line is a bullet template; labels added while it is the parent fill its {0}
        // placeholder.
        l_res += p_objDynamicGUI.AddTextTemplate(m_ACCOUNTINFOTextTemplate, "{img:BulletImage.gif}{0}", 400, DynamicGUI.ControlAlignment.Left); ;

        if (l_res.IsSuccess)
        {
          // SetParent makes the following AddLabel fill this template, and SetToDefaultParent
          // returns to the group area afterwards.
          p_objDynamicGUI.SetParent(m_ACCOUNTINFOTextTemplate);
          IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
          if (l_objRefund != null)
          {
            string l_sAccountInfo = NullDefault.StringDefault;
            // The account line shows the account number and the absolute eligible amount as
            // currency.
            l_res += LoadMessages(m_ACCOUNTINFO, out l_sAccountInfo, l_objRefund.Account.Number, Math.Abs(p_dTotalAmountEligible).ToString("C"));

            if (l_res.IsSuccess)
            {
              l_res += p_objDynamicGUI.AddLabel(m_ACCOUNTVALLabel, l_sAccountInfo);
              if (l_res.IsSuccess)
              {
                p_objDynamicGUI.SetToDefaultParent();
              }
            }
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
             "Refund object found null in RenderEscrowAccountSection().");
          }
        }

        if (l_res.IsSuccess)
        {
          l_res += p_objDynamicGUI.AddTextTemplate(m_CUSTOMERREQUESTTextTemplate, "{img:BulletImage.gif}{0}", 400, DynamicGUI.ControlAlignment.Left);

          if (l_res.IsSuccess)
          {
            p_objDynamicGUI.SetParent(m_CUSTOMERREQUESTTextTemplate);

            string l_sCustomerRequests = NullDefault.StringDefault;
            // The requested amount is the sum of every checked node, escrow and non-escrow alike.
            l_res += LoadMessages(m_CUSTOMERREQUESTS, out l_sCustomerRequests, Math.Abs(p_dTotalCustRefund).ToString("C"));

            if (l_res.IsSuccess)
            {
              l_res += p_objDynamicGUI.AddLabel(m_CUSTOMERREQUESTEDAMOUNTLabel, l_sCustomerRequests, "");
              if (l_res.IsSuccess)
              {
                p_objDynamicGUI.SetToDefaultParent();
              }
            }
          }
        }
      }

      // Date grid of escrow refund.
      if (p_dtEscrow != null && p_dtEscrow.Rows.Count > NullDefault.IntDefault)
      {
        // Keys already drawn are collected here, so each escrow account, mode and family
        // combination is drawn once.
        ArrayList l_sArrValues = new ArrayList();
        double l_dEscrowBalanceFrwd = NullDefault.DoubleDefault;

        for (int counter = 0; counter < p_dtEscrow.Rows.Count; counter++)
        {
          // Each row's sum covers all rows with the same escrow account number, mode and family.
          // Example: rows (E9, Overpayments, F, 10) and (E9, Overpayments, F, 15) produce one line
          // showing 25.
          l_dEscrowBalanceFrwd = (Double)p_dtEscrow.Compute("Sum( " + Converter.CastToString(m_AMOUNT) + " )",
                  " EscrowAccountNumber = '" + Welririx.Core.Converter.CastToString(p_dtEscrow.Rows[counter][m_ESCROWACCOUNTNUMBER])
                  + "' and " + Welririx.Core.Converter.CastToString(m_MODE) + " ='" + Welririx.Core.Converter.CastToString(p_dtEscrow.Rows[counter][m_MODE])
                  + "' and " + Welririx.Core.Converter.CastToString(m_BILLINGFAMILY) + "='" + Welririx.Core.Converter.CastToString(p_dtEscrow.Rows[counter][m_BILLINGFAMILY])
                  + "'");
          string l_sKeyvalue = Welririx.Core.Converter.CastToString(p_dtEscrow.Rows[counter][m_ESCROWACCOUNTNUMBER])
                              + Welririx.Core.Converter.CastToString(p_dtEscrow.Rows[counter][m_MODE])
                              + Welririx.Core.Converter.CastToString(p_dtEscrow.Rows[counter][m_BILLINGFAMILY]);

          // The key is the plain concatenation of the three values, and only the first row of each
          // group draws a line.
          if (!l_sArrValues.Contains(l_sKeyvalue))
          {
            // The row index becomes part of the control IDs, so IDs stay unique even when rows are
            // skipped.
            l_res += p_objDynamicGUI.AddTextTemplate(m_ESCROWTextTemplate + counter.ToString(),
                       "{img:BulletImage.gif}{0}{1}{2}{3}", 400, DynamicGUI.ControlAlignment.Left);
            //Setting the group area for text template
            p_objDynamicGUI.SetParent(m_ESCROWTextTemplate + counter.ToString());

            if (l_res.IsSuccess)
            {
              l_res += p_objDynamicGUI.AddLabel(m_ESCROWBFVALLabel + counter.ToString(), Welririx.Core.Converter.CastToString(p_dtEscrow.Rows[counter][m_BILLINGFAMILY]), "");
            }

            if (l_res.IsSuccess)
            {
              l_res += p_objDynamicGUI.AddLabel(m_ESCROWMODEVALLabel + counter.ToString(), "&nbsp;" + Welririx.Core.Converter.CastToString(p_dtEscrow.Rows[counter][m_MODE]) + "&nbsp;", "");
            }

            if (l_res.IsSuccess)
            {
              l_res += p_objDynamicGUI.AddLabel(m_ESCROWAMOUNTVALLabel + counter.ToString(), Math.Abs(l_dEscrowBalanceFrwd).ToString("C"));
            }

            // The address page says the money must go to escrow; the details page names the escrow
            // account number it goes to.
            if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTADDRESS))
            {
              l_res += p_objDynamicGUI.AddLabel(m_ESCROWMUSTVALLabel + counter.ToString(), "&nbsp;" + l_sMustRefundedToEscrowMsg, "");
            }
            else if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTDETAILS))
            {
              l_res += p_objDynamicGUI.AddLabel(m_ESCROWACCOUNTVALLabel + counter.ToString(), "&nbsp;" + l_sRefundedToEscrowAccountMsg + "&nbsp;" + Welririx.Core.Converter.CastToString(p_dtEscrow.Rows[counter][m_ESCROWACCOUNTNUMBER]), "");
            }

            p_objDynamicGUI.SetToDefaultParent();
            l_sArrValues.Add(l_sKeyvalue);
          }
        }
      }


      // The remaining-amount line differs by page: the address page uses the RemainingRefundedTo
      // or SendRefundTo text, the details page the Refund text.
      if (l_res.IsSuccess && l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTADDRESS))
      {
        l_res += p_objDynamicGUI.AddTextTemplate(m_REMAININGREFUNDSTextTemplate, "{img:BulletImage.gif}{0}", 400, DynamicGUI.ControlAlignment.Left);
        if (l_res.IsSuccess)
        {
          p_objDynamicGUI.SetParent(m_REMAININGREFUNDSTextTemplate);

          string l_sMessage = NullDefault.StringDefault;
          if (p_dtEscrow != null)
          {
            if (p_dtEscrow.Rows.Count > NullDefault.IntDefault)
            {
              // With escrow rows, the remaining amount is the requested total minus the escrow
              // total, shown as an absolute value. Without escrow rows the generic SendRefundTo
              // text is used.
              l_res += LoadMessages(m_REMAININGREFUNDEDTO, out l_sMessage, Math.Abs(p_dTotalCustRefund - p_dTotalEscrowAmount).ToString("C"));
            }
            else
            {
              l_res += LoadMessages(m_SENDREFUNDTO, out l_sMessage);
            }
          }

          if (l_res.IsSuccess)
          {
            l_res += p_objDynamicGUI.AddLabel(m_REMAININGREFUNDVALLabel, l_sMessage);
            if (l_res.IsSuccess)
            {
              p_objDynamicGUI.SetToDefaultParent();
            }
          }
        }
      }
      else if (l_res.IsSuccess && l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTDETAILS))
      {
        // This template is the one RenderRefundAccountDetails later shows or hides by the
        // remaining amount.
        l_res += p_objDynamicGUI.AddTextTemplate(m_REMAININGREFUNDTextTemplate, "{img:BulletImage.gif}{0}", 400, DynamicGUI.ControlAlignment.Left);
        if (l_res.IsSuccess)
        {
          p_objDynamicGUI.SetParent(m_REMAININGREFUNDTextTemplate);

          string l_sRemaining = NullDefault.StringDefault;
          // On the details page, the Refund resource formats the remaining amount.
          l_res += LoadMessages(m_REFUND, out l_sRemaining, Math.Abs(p_dTotalCustRefund - p_dTotalEscrowAmount).ToString("C"));

          if (l_res.IsSuccess)
          {
            l_res += p_objDynamicGUI.AddLabel(m_REMAININGREFUNDLabel, l_sRemaining);
            if (l_res.IsSuccess)
            {
              p_objDynamicGUI.SetToDefaultParent();
            }
          }
        }
      }
      return l_res;
    }

    /// <summary>
    /// To HideMailingInfo the Refund account details from the refund details tree
    /// </summary>
    /// <returns>Result</returns>
    private Result RenderRefundAccountDetails()
    {
      // Payout page render: the escrow summary is redrawn, and when money remains after escrow the
      // remaining-refund text is shown and the payout options are built. Otherwise that text is
      // hidden and no options are built.
      Result l_res = Result.Success;

      double l_dTotalCustRefund = NullDefault.DoubleDefault;
      double l_dTotalEscrowAmount = NullDefault.DoubleDefault;
      double l_dTotalRemaining = NullDefault.DoubleDefault;
      double l_dTotalAmountEligible = NullDefault.DoubleDefault;
      DataTable l_dtEscrow = new DataTable();

      // The same selection-based totals as on the address page drive this page.
      l_res += GetEscrowAccountsDetails(out l_dTotalAmountEligible, out l_dTotalCustRefund, out l_dtEscrow, out l_dTotalEscrowAmount);
      if (l_res.IsSuccess)
      {
        // Remaining money is what still needs a mailing, escrow or bank payout choice.
        l_dTotalRemaining = l_dTotalCustRefund - l_dTotalEscrowAmount;

        // The escrow summary goes into its own group area, separate from the payout option areas 1
        // to 6.
        object l_oControl = FindControl(m_REFUNDESCROWGroupArea);
        if (l_oControl != null)
        {
          GroupArea l_objGroupArea = l_oControl as GroupArea;

          l_objGroupArea.Controls.Clear();
          DynamicGUI l_objDynamicGUI = new DynamicGUI(l_objGroupArea);

          if (l_objDynamicGUI != null)
          {
            l_res += RenderEscrowAccountSection(l_objDynamicGUI, l_dtEscrow, l_dTotalAmountEligible, l_dTotalCustRefund, l_dTotalEscrowAmount);
            l_objDynamicGUI.SetToDefaultParent();
          }
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
            "RefundEscrow GroupArea not found null in RenderRefundAccountDetails().");
        }

        if (l_res.IsSuccess)
        {
          // The template built by RenderEscrowAccountSection must exist before its visibility can
          // be set.
          object l_oRefundControl = FindControl(m_REMAININGREFUNDTextTemplate);
          if (l_oRefundControl != null)
          {
            TextTemplate l_objRemainingTT = l_oRefundControl as TextTemplate;

            // Remaining money is compared with the double default; only above it are payout
            // options offered.
            if (l_dTotalRemaining > NullDefault.DoubleDefault)
            {
              l_objRemainingTT.Visible = true;
              IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
              if (l_objRefund != null)
              {
                object l_oControlRefundAccounts1 = FindControl(m_REFUNDCREDITSACCOUNTS1GroupArea);
                if (l_oControlRefundAccounts1 != null)
                {
                  GroupArea l_objGroupArea = l_oControlRefundAccounts1 as GroupArea;
                  DynamicGUI l_objDynamicGUI = new DynamicGUI(l_objGroupArea);

                  if (l_objDynamicGUI != null)
                  {
                    // Controls are cleared after the DynamicGUI is created but before anything is
                    // added, so re-rendering does not duplicate the options.
                    l_objGroupArea.Controls.Clear();
                    l_res += RenderAccountsDetailsSection(l_objDynamicGUI, l_objRefund);
                    l_objDynamicGUI.SetToDefaultParent();
                  }
                }
                else
                {
                  l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                          "Refund Credit Account Group Area not found in RenderRefundAccountDetails().");
                }
              }
              else
              {
                l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "Refund object found null in RenderRefundAccountDetails().");
              }
            }
            else
            {
              // Hiding the template is the whole handling when all money goes to escrow.
              l_objRemainingTT.Visible = false;
            }
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                  "Remaining Refund TextTemplate not found in RenderRefundAccountDetails().");
          }
        }
      }
      return l_res;
    }

    /// <summary>
    /// To render the account details section in the details page.
    /// </summary>
    /// <param name="p_objDynamicGUI">Dynamic Gui that is to be built</param>
    /// <param name="p_objRefund">Refund Object</param>
    /// <returns>Result</returns>
    private Result RenderAccountsDetailsSection(DynamicGUI p_objDynamicGUI, IRefund p_objRefund)
    {
      // Builds the payout options across group areas 1 to 6. The mailing option is always offered
      // and preselected. Escrow accounts held by the selected contact, and the bank accounts of
      // that contact's identity, appear only when the payment has a contact key above 1. All radio
      // buttons share one group and post back to OnSelectIdRadioButton.
      Result l_res = Result.Success;
      string l_sMailingCheckModeLabel = NullDefault.StringDefault;
      if (l_res.IsSuccess)
      {
        // Area 1 receives the Mail Check To heading through the DynamicGUI passed in.
        l_res += LoadMessages(m_MAILCHECKTO, out l_sMailingCheckModeLabel);
        if (l_res.IsSuccess)
        {
          // The bullet image path and the 450 width are shared by the three headings built here.
          l_res += p_objDynamicGUI.AddTextTemplate(m_MAILADDRESSTextTemplate,
                   "{img:Billing\\Setup\\AddressTemplate\\Bullet2.gif} {0}", 450, DynamicGUI.ControlAlignment.Left);
          p_objDynamicGUI.SetParent(m_MAILADDRESSTextTemplate);

          l_res += p_objDynamicGUI.AddLabel(m_MAILADDRESSLabel, l_sMailingCheckModeLabel);
          p_objDynamicGUI.SetToDefaultParent();
        }

        if (l_res.IsSuccess)
        {
          IRefundPayment l_objRefundPayment = CompList.GetByID(m_REFUNDPAYMENT) as IRefundPayment;

          if (l_objRefundPayment != null)
          {
            string l_sMailingAddress = NullDefault.StringDefault;
            string l_sCustomerName = NullDefault.StringDefault;
            // GetMailAddress also writes the payee to the payment, so the payee exists before any
            // radio button is clicked.
            l_res += GetMailAddress(l_objRefundPayment, out l_sMailingAddress, out l_sCustomerName);

            if (l_res.IsSuccess)
            {
              // The parameter is reused as an out variable; each GetDynamicGUI call points it at a
              // freshly cleared area.
              l_res += GetDynamicGUI(m_REFUNDCREDITSACCOUNTS2GroupArea, out p_objDynamicGUI);

              if (l_res.IsSuccess)
              {
                // Passing true preselects the mailing option. The payment method itself is set
                // only when OnSelectIdRadioButton runs.
                l_res += p_objDynamicGUI.AddRadioButton(m_MAILADDRESSRadioButton, l_sCustomerName, 450, true, "OnSelectIdRadioButton", m_ACCOUNTSGROUP);
                p_objDynamicGUI.AddLabel("lblAddress", l_sMailingAddress, System.String.Empty, true, DynamicGUI.ControlAlignment.Left);
                p_objDynamicGUI.SetToDefaultParent();
              }
            }


            // RefreshContactKey sets the key to 1 when no stored identity matches the name boxes,
            // so only a still-matching chosen contact unlocks escrow and bank options.
            if (l_res.IsSuccess && l_objRefundPayment.Contact.ContactKey > 1)
            {
              IContact l_objContact = NewComponent(m_CONTACTMoniker) as IContact;
              if (l_objContact != null)
              {
                l_objContact.ContactKey = l_objRefundPayment.Contact.ContactKey;

                // The contact is reloaded by key on each render, so its escrow and banking lists
                // reflect current data.
                l_res += l_objContact.LoadByKey();
                if (l_res.IsSuccess && !l_res.IsNoDataFound)
                {
                  // Escrow accounts are looked up by account holder, which is the contact's key.
                  IEscrowAccountCollection l_objEscrowAccounts = Welririx.Core.ServerApplication.NewComponent(m_ESCROWACCOUNTSMoniker, CurrentUser) as IEscrowAccountCollection;
                  if (l_objEscrowAccounts != null)
                  {
                    l_objEscrowAccounts.AccountHolder = l_objContact.ContactKey;
                    l_res += l_objEscrowAccounts.Load();
                    if (l_res.IsSuccess)
                    {
                      // With no escrow accounts, neither the Escrow heading nor any escrow option
                      // is drawn.
                      if (l_objEscrowAccounts.Count > NullDefault.IntDefault)
                      {
                        string l_sEscrowAccountsLabel = NullDefault.StringDefault;
                        l_res += LoadMessages(m_ESCROW, out l_sEscrowAccountsLabel);

                        if (l_res.IsSuccess)
                        {
                          // Area 3 holds the Escrow heading and area 4 the escrow radio buttons.
                          l_res += GetDynamicGUI(m_REFUNDCREDITSACCOUNTS3GroupArea, out p_objDynamicGUI);
                          l_res += p_objDynamicGUI.AddTextTemplate(m_ESCROWACCOUNTTextTemplate,
                                  "{img:Billing\\Setup\\AddressTemplate\\Bullet2.gif} {0}", 450, DynamicGUI.ControlAlignment.Left);
                          p_objDynamicGUI.SetParent(m_ESCROWACCOUNTTextTemplate);

                          l_res += p_objDynamicGUI.AddLabel(m_ESCROWACCOUNTSLabel, l_sEscrowAccountsLabel);
                          p_objDynamicGUI.SetToDefaultParent();
                          // The heading and its options use separate areas, so each area is
                          // cleared on its own.
                          l_res += GetDynamicGUI(m_REFUNDCREDITSACCOUNTS4GroupArea, out p_objDynamicGUI);
                          if (l_res.IsSuccess)
                          {
                            foreach (IEscrowAccount l_objEscrowAccount in l_objEscrowAccounts)
                            {
                              string l_sEscrowAccNo = (" # " + l_objEscrowAccount.AccountNumber);
                              // The radio ID rbEscrowAccount_ plus the escrow key is parsed back
                              // by OnSelectIdRadioButton. The width is 24 times the label length.
                              l_res += p_objDynamicGUI.AddRadioButton(m_ESCROWACCOUNTRadioButton + l_objEscrowAccount.EscrowAccountKey, " # " + l_objEscrowAccount.AccountNumber, l_sEscrowAccNo.Length * 24, false, "OnSelectIdRadioButton", m_ACCOUNTSGROUP);
                            }
                          }
                        }
                      }
                    }
                    else
                    {
                      l_res += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                        "Fails to load Escrow accounts in RenderAccountDetailsSection().");
                    }
                  }
                  else
                  {
                    l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                     "EscrowAccounts object found null in RenderAccountDetailsSection().");
                  }

                }
                else
                {
                  l_res += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                   "Fails to load contact in RenderAccountDetailsSection().");
                }

                // Bank options come from the loaded contact's identity banking list and use
                // rbBankAccount_ plus the identity banking key as their IDs.
                if (l_res.IsSuccess && l_objContact.Identity.BankingInfo.Count > NullDefault.IntDefault)
                {
                  string l_sACHBankTransfer = NullDefault.StringDefault;
                  l_res += LoadMessages(m_ACHBANKTRANSFER, out l_sACHBankTransfer);
                  if (l_res.IsSuccess)
                  {
                    l_res += GetDynamicGUI(m_REFUNDCREDITSACCOUNTS5GroupArea, out p_objDynamicGUI);
                    l_res += p_objDynamicGUI.AddTextTemplate(m_ACHBANKACCOUNTTextTemplate,
                          "{img:Billing\\Setup\\AddressTemplate\\Bullet2.gif} {0}", 450, DynamicGUI.ControlAlignment.Left);
                    p_objDynamicGUI.SetParent(m_ACHBANKACCOUNTTextTemplate);

                    l_res += p_objDynamicGUI.AddLabel(m_ACHBANKACCOUNTSLabel, l_sACHBankTransfer);
                    p_objDynamicGUI.SetToDefaultParent();
                    if (l_res.IsSuccess)
                    {
                      l_res += GetDynamicGUI(m_REFUNDCREDITSACCOUNTS6GroupArea, out p_objDynamicGUI);
                      if (l_res.IsSuccess)
                      {
                        // Each bank option shows the bank name and account number, with width
                        // derived from that text's length as for escrow options.
                        foreach (IIdentityBanking l_objIdentityBanking in l_objContact.Identity.BankingInfo)
                        {
                          l_res += p_objDynamicGUI.AddRadioButton(m_BANKACCOUNTRadioButton + l_objIdentityBanking.IdentityBankingKey,
                                    l_objIdentityBanking.Bank + " # " + l_objIdentityBanking.BankAccountNumber, (l_objIdentityBanking.Bank + " # " + l_objIdentityBanking.BankAccountNumber).Length * 24, false, "OnSelectIdRadioButton", m_ACCOUNTSGROUP);
                        }
                      }
                    }
                  }

                }
              }
              else
              {
                l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
              "Refund object found null in RenderAccountsDetailsSection().");
              }
            }
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
            "RefundPayment object found null in RenderRefundAccountDetailsSection().");

          }
        }
      }
      return l_res;
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// To Render the tree on the Controls page of Refund Credits.
    /// </summary>
    /// <param name="p_bIsAdjustmentNodeExists">Boolean indicating whether Adjustment Node exits or not</param>
    /// <param name="p_bIsOverpaymentNodeForUtilityExists">Boolean indicating whether Overpayment Node For Utility exits or not</param>
    /// <param name="p_bIsOverpaymentNodeForCDRExists">Boolean indicating whether Overpayment Node For CDR exits or not</param>
    /// <param name="p_bIsDepositNodeForUtilityExists">Boolean indicating whether Deposit Node For Utility exits or not</param>
    /// <param name="p_bIsDepositAdjustmentExists">Describes is deposit adj exists in account</param>
    /// <param name="p_bIsDepositNodeForCDRExists">Boolean indicating whether Deposit Node For CDR exits or not</param>
    /// <param name="p_dtAdjustment">Adjustments Data Table</param>     
    /// <param name="p_dtOverpayment">Overpayments Data Table</param>
    /// <param name="p_dtDeposits">Deposits Data Table</param>
    /// <returns>Result</returns>
    private Result RenderRefundBillFamily(
                                          bool p_bIsAdjustmentNodeExists,
                                          bool p_bIsOverpaymentNodeForUtilityExists,
                                          bool p_bIsOverpaymentNodeForCDRExists,
                                          bool p_bIsDepositNodeForUtilityExists,
                                          bool p_bIsDepositAdjustmentExists,
                                          bool p_bIsDepositNodeForCDRExists,
                                          DataTable p_dtAdjustment,
                                          DataTable p_dtOverpayment,
                                          DataTable p_dtDeposits
                                       )
    {
      // Draws family and group nodes in a fixed order: utility adjustments, utility overpayments,
      // CDR overpayments, utility deposits, utility deposit adjustments, CDR deposits. It tracks
      // whether each family node already exists so that it is sent only once, and saves the signed
      // sum of all shown groups as the eligible total.
      Result l_res = Result.Success;

      // Tracks whether the CDR family node has been sent; CDR deposits read it.
      bool l_bIsBillingFamilyNodeExists = false;
      bool l_bIsUtilityNodeExists = false;
      double l_dTotalAmount = NullDefault.DoubleDefault;
      double l_dTotalRefundAmount = NullDefault.DoubleDefault;


      // Adjustments appear only under utility, so when present they create the utility family
      // node.
      if (p_bIsAdjustmentNodeExists)
      {
        // create adjustment nodes for uitlity
        l_res += RenderAccountAdjustmentsNodeForUtility(p_dtAdjustment, out l_dTotalAmount, out l_bIsUtilityNodeExists);
        l_dTotalRefundAmount = l_dTotalRefundAmount + l_dTotalAmount;
      }

      if (l_res.IsSuccess)
      {
        if (p_bIsOverpaymentNodeForUtilityExists)
        {
          // create overpayement nodes for utility
          if (l_bIsUtilityNodeExists)
          {
            // The out flag overwrites the input flag, so after this call the utility node is known
            // to exist.
            l_res += RenderOverpaymentNodeForBillingFamily(p_dtOverpayment, l_bIsUtilityNodeExists,
                                                      BillingFamily.Utility, out l_bIsUtilityNodeExists,
                                                      out l_dTotalAmount);
          }
          else
          {
            l_res += RenderOverpaymentNodeForBillingFamily(p_dtOverpayment, l_bIsUtilityNodeExists,
                                                      BillingFamily.Utility, out l_bIsUtilityNodeExists,
                                                      out l_dTotalAmount);
          }

          // A group's total is added only when its rendering succeeded.
          if (l_res.IsSuccess)
            l_dTotalRefundAmount = l_dTotalRefundAmount + l_dTotalAmount;
        }
      }

      if (l_res.IsSuccess)
      {
        // CDR overpayments always create the CDR node. Its existence flag then goes to CDR
        // deposits, which otherwise create the node themselves.
        if (p_bIsOverpaymentNodeForCDRExists)
        {
          // create overpayments nodes for cdr
          l_res += RenderOverpaymentNodeForBillingFamily(p_dtOverpayment, l_bIsUtilityNodeExists,
                                                        BillingFamily.CDR, out l_bIsBillingFamilyNodeExists,
                                                        out l_dTotalAmount);

          if (l_res.IsSuccess)
            l_dTotalRefundAmount = l_dTotalRefundAmount + l_dTotalAmount;
        }
      }

      if (l_res.IsSuccess)
      {
        if (p_bIsDepositNodeForUtilityExists)
        {
          // Utility deposits reuse the utility node when adjustments or overpayments created it.
          l_res += RenderDepositNodeForBillingFamily(p_dtDeposits, l_bIsUtilityNodeExists,
                                                        BillingFamily.Utility, false, out l_dTotalAmount);

          if (l_res.IsSuccess)
          {
            // After utility deposits the utility node exists, so deposit adjustments attach to it
            // instead of sending it again.
            l_bIsUtilityNodeExists = true;
            l_dTotalRefundAmount = l_dTotalRefundAmount + l_dTotalAmount;
          }
        }
      }

      if (l_res.IsSuccess)
      {
        if (p_bIsDepositAdjustmentExists)
        {
          // Deposit adjustments are utility-only and use the adjustment key column.
          l_res += RenderDepositNodeForBillingFamily(p_dtDeposits, l_bIsUtilityNodeExists,
                                                     BillingFamily.Utility, true, out l_dTotalAmount);
          if (l_res.IsSuccess)
          {
            l_dTotalRefundAmount = l_dTotalRefundAmount + l_dTotalAmount;
          }
        }
      }

      if (l_res.IsSuccess)
      {
        // CDR deposits attach to the CDR node when CDR overpayments created it.
        if (p_bIsDepositNodeForCDRExists)
        {
          // create deposit nodes for cdr
          l_res += RenderDepositNodeForBillingFamily(p_dtDeposits, l_bIsBillingFamilyNodeExists,
                                                        BillingFamily.CDR, false, out l_dTotalAmount);

          if (l_res.IsSuccess)
            l_dTotalRefundAmount = l_dTotalRefundAmount + l_dTotalAmount;
        }
      }

      // Saved as a double. GetEscrowAccountsDetails reads it as the eligible amount until
      // SwapApproval replaces it with a decimal.
      SaveStateValue(m_SVTOTALREFUNDAMOUNT, l_dTotalRefundAmount);

      return l_res;
    }


    /// <summary>
    /// To render the Account Adjustments nodes
    /// </summary>
    /// <param name="p_dtAdjustment">Addjustment data table</param>
    /// <param name="p_dTotalRefundAmount">returns total refund amount</param>
    /// <param name="p_bIsUtilityNodeExists">is utility node exists</param>
    /// <returns>Result</returns>
    private Result RenderAccountAdjustmentsNodeForUtility(DataTable p_dtAdjustment, out double p_dTotalRefundAmount, out bool p_bIsUtilityNodeExists)
    {
      // Sends the utility family node under CreditNode and an AccountAdjustments group node below
      // it, then its children. The family node is reported as existing even if sending it fails.
      Result l_res = Result.Success;

      string l_sNodeId = NullDefault.StringDefault;
      string l_sParentNodeId = NullDefault.StringDefault;
      TreeNodeWeb l_objTreeNodeWeb = null;
      string l_sRootNodeId = m_CREDITSNODE;
      double l_dTotalRefundAmount = NullDefault.DoubleDefault;

      // Create billing family nodes
      l_sNodeId = l_sRootNodeId + "_" + Welririx.Core.Converter.CastToString(BillingFamily.Utility);
      // The family node ID is CreditNode followed by the family's text, which later becomes
      // segment 1 of every child ID.
      l_objTreeNodeWeb = new TreeNodeWeb(l_sNodeId, Welririx.Core.Converter.CastToString(BillingFamily.Utility));
      l_objTreeNodeWeb.MightHaveChildren = true;
      l_objTreeNodeWeb.IconUrl = m_BILLINGFAMILYTreeNodeIconURL;
      // The family node hangs directly under the Credits node, which RenderRefundCreditsTree sends
      // before calling here.
      l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), l_sRootNodeId, l_objTreeNodeWeb));
      // The flag is set unconditionally, so later renderers attach to this node rather than
      // sending another.
      p_bIsUtilityNodeExists = true;

      // Create adjustments parent nodes under billing family
      if (l_res.IsSuccess)
      {
        string l_sMessage = NullDefault.StringDefault;
        l_res += LoadMessages(m_ADJUSTMENTNODEID, out l_sMessage);

        l_sParentNodeId = l_sNodeId;
        // The group ID uses the constant AccountAdjustments rather than the localized label, which
        // is what AddRefundItems compares segment 2 with.
        l_sNodeId = l_sParentNodeId + "_" + m_ADJUSTMENTNODEID;

        l_objTreeNodeWeb = new TreeNodeWeb(l_sNodeId, l_sMessage);
        l_objTreeNodeWeb.MightHaveChildren = true;
        l_objTreeNodeWeb.IconUrl = m_GROUPADJUSTMENTTreeNodeIconURL;
        l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), l_sParentNodeId, l_objTreeNodeWeb));

        // Children are drawn only when the adjustment table has rows; an empty table leaves the
        // group node without children and a total at the default.
        if (l_res.IsSuccess && p_dtAdjustment != null && p_dtAdjustment.Rows.Count > NullDefault.IntDefault)
        {
          l_res += RenderAccountAdjustmentsNodes(l_sNodeId, p_dtAdjustment, BillingFamily.Utility, out l_dTotalRefundAmount);
        }
      }

      p_dTotalRefundAmount = l_dTotalRefundAmount;
      return l_res;
    }

    /// <summary>
    /// To render the OverPayment nodes
    /// </summary>
    /// <param name="p_dtOverpayment">Overpayments data table</param>
    /// <param name="p_bUtilityNodeExists">is utility node exists</param>
    /// <param name="p_objBillingFamily">BillingFamily</param>
    /// <param name="p_bIsBillingFamilyNodeExists">is billingfamily node exists</param>
    /// <param name="p_dTotalRefundAmount">returns total refund amount</param>
    /// <returns>Result</returns>
    private Result RenderOverpaymentNodeForBillingFamily(DataTable p_dtOverpayment, bool p_bUtilityNodeExists, BillingFamily p_objBillingFamily, out bool p_bIsBillingFamilyNodeExists, out double p_dTotalRefundAmount)
    {
      // Three cases: the utility node was already sent, so its ID is reused as parent; the utility
      // node is missing, so it is sent first; otherwise the family is CDR, whose node is sent
      // here. Then the Overpayments group node, whose ID uses the localized Overpayments text, and
      // its children follow.
      Result l_res = Result.Success;

      string l_sNodeId = NullDefault.StringDefault;
      string l_sParentNodeId = NullDefault.StringDefault;
      TreeNodeWeb l_objTreeNodeWeb = null;
      string l_sRootNodeId = m_CREDITSNODE;
      double l_dTotalRefundAmount = NullDefault.DoubleDefault;
      p_bIsBillingFamilyNodeExists = false;

      // Reusing the ID builds the same CreditNode_ plus utility text that
      // RenderAccountAdjustmentsNodeForUtility sent.
      if (p_bUtilityNodeExists && p_objBillingFamily.Equals(BillingFamily.Utility))
      {
        // create the Overpayment node on top of Utility Refund Credit Node.
        l_sParentNodeId = l_sRootNodeId + "_";
        l_sParentNodeId += Welririx.Core.Converter.CastToString(BillingFamily.Utility);
        p_bIsBillingFamilyNodeExists = true;
      }
      else if (!p_bUtilityNodeExists && p_objBillingFamily.Equals(BillingFamily.Utility))
      {
        // Create billing family nodes
        l_sNodeId = l_sRootNodeId + "_" + Welririx.Core.Converter.CastToString(BillingFamily.Utility);
        l_objTreeNodeWeb = new TreeNodeWeb(l_sNodeId, Welririx.Core.Converter.CastToString(BillingFamily.Utility));
        l_objTreeNodeWeb.MightHaveChildren = true;
        l_objTreeNodeWeb.IconUrl = m_BILLINGFAMILYTreeNodeIconURL;

        l_sParentNodeId = l_sNodeId;

        l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), l_sRootNodeId, l_objTreeNodeWeb));

        p_bIsBillingFamilyNodeExists = true;
      }
      else
      {
        // Create billing family nodes
        l_sNodeId = l_sRootNodeId + "_";

        // For the CDR case the node is filled in by property rather than by constructor.
        l_objTreeNodeWeb = new TreeNodeWeb();

        // Only CDR reaches this branch from RenderRefundBillFamily, because both utility cases are
        // handled above.
        if (p_objBillingFamily.Equals(BillingFamily.CDR))
        {
          l_sNodeId += Welririx.Core.Converter.CastToString(BillingFamily.CDR);
          l_objTreeNodeWeb.DisplayText = Welririx.Core.Converter.CastToString(BillingFamily.CDR);
          p_bIsBillingFamilyNodeExists = true;
        }

        l_objTreeNodeWeb.NodeId = l_sNodeId;
        l_objTreeNodeWeb.MightHaveChildren = true;
        l_objTreeNodeWeb.IconUrl = m_BILLINGFAMILYTreeNodeIconURL;

        l_sParentNodeId = l_sNodeId;

        l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), l_sRootNodeId, l_objTreeNodeWeb));

        p_bIsBillingFamilyNodeExists = true;
      }


      if (l_res.IsSuccess)
      {
        string l_sOverpaymentMessage = NullDefault.StringDefault;
        // Creating overpayment nodes
        l_res += LoadMessages(m_OVERPAYMENTS, out l_sOverpaymentMessage);
        if (l_res.IsSuccess)
        {
          // Segment 2 of overpayment IDs is this localized text; AddRefundItems and
          // GetEscrowAccountsDetails compare it with the Overpayments constant.
          l_sNodeId = l_sParentNodeId + "_" + l_sOverpaymentMessage;

          l_objTreeNodeWeb = new TreeNodeWeb(l_sNodeId, l_sOverpaymentMessage);
          l_objTreeNodeWeb.MightHaveChildren = true;
          l_objTreeNodeWeb.IconUrl = m_OVERPAYMENTSFORUTILITYTreeNodeIconURL;
          l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), l_sParentNodeId, l_objTreeNodeWeb));
        }
        // The family passed on decides which BillingFamily filter RenderOverpaymentsNodes appends.
        if (l_res.IsSuccess && p_dtOverpayment != null && p_dtOverpayment.Rows.Count > NullDefault.IntDefault)
        {
          if (p_objBillingFamily.Equals(BillingFamily.Utility))
          {
            l_res += RenderOverpaymentsNodes(l_sNodeId, p_dtOverpayment, BillingFamily.Utility, out l_dTotalRefundAmount);
          }
          else if (p_objBillingFamily.Equals(BillingFamily.CDR))
          {
            l_res += RenderOverpaymentsNodes(l_sNodeId, p_dtOverpayment, BillingFamily.CDR, out l_dTotalRefundAmount);
          }
        }
      }

      p_dTotalRefundAmount = l_dTotalRefundAmount;
      return l_res;
    }

    /// <summary>
    /// To render the Deposit nodes
    /// </summary>
    /// <param name="p_dtDeposits">Deposit data table</param>
    /// <param name="p_bIsBillingFamilyNodeExists">is billingfamily node exists</param>
    /// <param name="p_objBillingFamily">BillingFamily</param>
    /// <param name="isDepositAdjustment">Indicate whethere the node is a deposit adjustment node</param>
    /// <param name="p_dTotalRefundAmount">returns total refund amount</param>
    /// <returns>Result</returns>
    private Result RenderDepositNodeForBillingFamily(DataTable p_dtDeposits, bool p_bIsBillingFamilyNodeExists, BillingFamily p_objBillingFamily, bool isDepositAdjustment, out double p_dTotalRefundAmount)
    {
      // Attaches a Deposits or Deposit Adjustments group to an existing family node, or sends the
      // family node first when it does not exist yet.
      Result l_res = Result.Success;

      string l_sNodeId = NullDefault.StringDefault;
      string l_sParentNodeId = NullDefault.StringDefault;
      TreeNodeWeb l_objTreeNodeWeb = null;
      string l_sRootNodeId = m_CREDITSNODE;
      double l_dTotalRefundAmount = NullDefault.DoubleDefault;

      // if billing family node exists then add deposits node infront of it.
      if (p_bIsBillingFamilyNodeExists)
      {
        // setting root node Id as parent to add the deposits node.
        l_sParentNodeId = l_sRootNodeId + "_";
        // The parent ID is rebuilt from the family text rather than passed in, matching the IDs
        // the other renderers create.
        if (p_objBillingFamily.Equals(BillingFamily.CDR))
        {
          l_sParentNodeId += Welririx.Core.Converter.CastToString(BillingFamily.CDR);
        }
        else if (p_objBillingFamily.Equals(BillingFamily.Utility))
        {
          l_sParentNodeId += Welririx.Core.Converter.CastToString(BillingFamily.Utility);
        }
      }
      else
      {
        // Create billing family nodes
        l_sNodeId = l_sRootNodeId + "_";

        // Only Utility and CDR fill the new family node's ID and text.
        l_objTreeNodeWeb = new TreeNodeWeb();

        if (p_objBillingFamily.Equals(BillingFamily.CDR))
        {
          l_sNodeId += Welririx.Core.Converter.CastToString(BillingFamily.CDR);
          l_objTreeNodeWeb.DisplayText = Welririx.Core.Converter.CastToString(BillingFamily.CDR);
        }
        else if (p_objBillingFamily.Equals(BillingFamily.Utility))
        {
          l_sNodeId += Welririx.Core.Converter.CastToString(BillingFamily.Utility);
          l_objTreeNodeWeb.DisplayText = Welririx.Core.Converter.CastToString(BillingFamily.Utility);
        }

        l_objTreeNodeWeb.NodeId = l_sNodeId;
        l_objTreeNodeWeb.MightHaveChildren = true;
        l_objTreeNodeWeb.IconUrl = m_BILLINGFAMILYTreeNodeIconURL;

        l_sParentNodeId = l_sNodeId;

        // The new family node goes under CreditNode, as in the other renderers.
        l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), l_sRootNodeId, l_objTreeNodeWeb));
      }

      if (l_res.IsSuccess)
      {
        string l_sDepositsMessage = NullDefault.StringDefault;
        l_res += LoadMessages(m_DEPOSITS, out l_sDepositsMessage);
        if (isDepositAdjustment)
        {
          // Deposit adjustments use the constant Deposit Adjustments as both label and ID segment,
          // which RenderDepositsNodes and AddRefundItems test for; plain deposits use the
          // localized Deposits text.
          l_sDepositsMessage = m_DEPOSITADJUSTMENTS;
        }

        if (l_res.IsSuccess)
        {
          l_sNodeId = l_sParentNodeId + "_" + l_sDepositsMessage;

          l_objTreeNodeWeb = new TreeNodeWeb(l_sNodeId, l_sDepositsMessage);
          l_objTreeNodeWeb.MightHaveChildren = true;
          l_objTreeNodeWeb.IconUrl = m_GROUPDEPOSITSTreeNodeIconURL;
          l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), l_sParentNodeId, l_objTreeNodeWeb));
        }

        // The deposit table passed in holds both charges and adjustments; RenderDepositsNodes
        // chooses its key column from the group segment.
        if (l_res.IsSuccess && p_dtDeposits != null && p_dtDeposits.Rows.Count > NullDefault.IntDefault)
        {
          if (p_objBillingFamily.Equals(BillingFamily.CDR))
          {
            l_res += RenderDepositsNodes(l_sNodeId, p_dtDeposits, BillingFamily.CDR, out l_dTotalRefundAmount);
          }
          else if (p_objBillingFamily.Equals(BillingFamily.Utility))
          {
            l_res += RenderDepositsNodes(l_sNodeId, p_dtDeposits, BillingFamily.Utility, out l_dTotalRefundAmount);
          }
        }
      }

      p_dTotalRefundAmount = l_dTotalRefundAmount;
      return l_res;
    }

    /// <summary>
    /// To Render the Refund Credit Tree
    /// </summary>
    /// <param name="p_objAccount">Account Object</param>
    /// <returns>Result</returns>
    private Result RenderRefundCreditsTree(IAccount p_objAccount)
    {
      // Tree page render: loads the account's credit adjustments, overpayments and unapplied
      // deposits, decides per family and kind whether a credit is available, and draws the Credits
      // root with those branches. With no credit at all, the root has no children and Next is
      // disabled.
      Result l_res = Result.Success;

      DataTable l_dtAccountAdjustment = new DataTable();
      DataTable l_dtAccountOverpayment = new DataTable();
      DataTable l_dtAccountUnappliedDeposits = new DataTable();

      bool l_bIsAdjustmentNodeExists = NullDefault.BoolDefault;
      bool l_bIsOverpaymentNodeForUtilityExists = NullDefault.BoolDefault;
      bool l_bIsOverpaymentNodeForCDRExists = NullDefault.BoolDefault;
      bool l_bIsDepositNodeForUtilityExists = NullDefault.BoolDefault;
      bool l_bIsDepositNodeForCDRExists = NullDefault.BoolDefault;
      bool isDepositAdj = NullDefault.BoolDefault;

      if (p_objAccount != null)
      {
        IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
        if (l_objRefund != null)
        {
          // The Account passed in gets the refund's key before any of the three detail loads.
          p_objAccount.AccountKey = l_objRefund.Account.AccountKey;

          // The tables are filled through ref parameters by the Account component.
          l_res += p_objAccount.GetAccountCreditAdjustmentDetails(ref l_dtAccountAdjustment);

          // check whether atleast one adjustment credit exists
          if (l_res.IsSuccess && l_dtAccountAdjustment != null && l_dtAccountAdjustment.Rows.Count > NullDefault.IntDefault)
          {
            // The availability check runs only when the adjustment table has rows, so an empty
            // table leaves the flag at the boolean default.
            l_res += CheckAvailableAmountForAdjustment(l_dtAccountAdjustment, out l_bIsAdjustmentNodeExists);
          }

          if (l_res.IsSuccess)
          {
            // Each later load runs only if everything before it succeeded.
            l_res += p_objAccount.GetAccountOverPaymentsDetails(ref l_dtAccountOverpayment);

            // check whether atleast one overpayment credit exists
            if (l_res.IsSuccess && l_dtAccountOverpayment != null && l_dtAccountOverpayment.Rows.Count > NullDefault.IntDefault)
            {
              // setting the billingfamily of overpayment data which are unbilled i.e. BillTypeKey = 1
              l_res += SetBillingFamilyForOverPayment(l_objRefund.Account.AccountKey, l_dtAccountOverpayment);

              if (l_res.IsSuccess)
              {
                // Overpayments not yet on a bill were given a family just before this check, so
                // the family sums include them.
                l_res += CheckAvailableAmountForOverPayment(l_dtAccountOverpayment, out l_bIsOverpaymentNodeForUtilityExists, out l_bIsOverpaymentNodeForCDRExists);
              }
            }
          }

          if (l_res.IsSuccess)
          {
            // Unapplied deposits feed both the deposit flags and the deposit-adjustment flag from
            // one table.
            l_res += p_objAccount.GetAccountUnappliedDepositsDetails(ref l_dtAccountUnappliedDeposits);

            // check whether atleast one leftover deposit credit exists
            if (l_res.IsSuccess && l_dtAccountUnappliedDeposits != null && l_dtAccountUnappliedDeposits.Rows.Count > NullDefault.IntDefault)
            {
              l_res += CheckAvailableAmountForDeposit(l_dtAccountUnappliedDeposits, out l_bIsDepositNodeForUtilityExists, out l_bIsDepositNodeForCDRExists);
              // The deposit-adjustment check reads the same table with its own key condition.
              l_res += CheckAvailableAmountForDepositAdj(l_dtAccountUnappliedDeposits, out isDepositAdj);
            }
          }

          if (l_res.IsSuccess)
          {
            string l_sMessage = NullDefault.StringDefault;
            // The localized Credits text labels the root node whose ID is the CreditNode constant.
            l_res += LoadMessages(m_CREDITS, out l_sMessage);
            if (l_res.IsSuccess)
            {
              // create the credits parentnode and relevant child nodes
              TreeNodeWeb l_objTreeNodeWeb = new TreeNodeWeb(m_CREDITSNODE, l_sMessage);


              if (l_res.IsSuccess)
              {
                // if atleast one node is existing then
                if (l_bIsAdjustmentNodeExists || l_bIsOverpaymentNodeForUtilityExists || l_bIsOverpaymentNodeForCDRExists
                  || l_bIsDepositNodeForUtilityExists || isDepositAdj || l_bIsDepositNodeForCDRExists)
                {
                  // MightHaveChildren marks the root as expandable only when at least one branch
                  // will follow.
                  l_objTreeNodeWeb.MightHaveChildren = true;
                  // The Credits node hangs under the tree's Root node.
                  l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), m_ROOT, l_objTreeNodeWeb));

                  // creates billingfamily nodes under which the respective Refund Credits are displayed
                  l_res += RenderRefundBillFamily(l_bIsAdjustmentNodeExists, l_bIsOverpaymentNodeForUtilityExists,
                                                     l_bIsOverpaymentNodeForCDRExists, l_bIsDepositNodeForUtilityExists,
                                                     isDepositAdj,l_bIsDepositNodeForCDRExists, l_dtAccountAdjustment, l_dtAccountOverpayment,
                                                     l_dtAccountUnappliedDeposits);
                }
                else
                {
                  // An empty Credits node is still drawn so the tree is not blank, and Next is
                  // disabled because nothing can be selected.
                  l_objTreeNodeWeb.MightHaveChildren = false;
                  l_res += Page.AddCommand(new CmdAddTreeNode(GetDecoratedName(m_BILLTYPETree), m_ROOT, l_objTreeNodeWeb));

                  // render message disabling next button
                  l_res += Page.AddCommand(new CmdSetInternalButtonDisabled(m_NEXTButton, true));
                }
              }
            }
          }
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "Refund object found null in RenderRefundCreditsTree().");
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
              "Account object found null in RenderRefundCreditsTree().");
      }

      return l_res;
    }

    /// <summary>
    /// To set the page controls
    /// </summary>
    /// <returns>Result</returns>
    private Result RenderPageControls()
    {
      // Every page render stamps RefundedDateTime with the server date, fills RefundedBy with the
      // current employee when it is blank, and then draws the page named in state.
      Result l_res = Result.Success;
      string l_sCurrentPageID = Welririx.Core.Converter.CastToString(GetStateValue(m_SVCURRENTPAGE));

      IRefund l_objRefund = CompList.GetByID(m_REFUND) as IRefund;
      if (l_res.IsSuccess)
      {
        l_objRefund.RefundedDateTime = Welririx.Core.ServerApplication.GetDateNow();

        // The trimmed ID is compared with the string default, so a typed employee is kept and only
        // a blank one is replaced.
        if (l_objRefund.RefundedBy.EmployeeID.Trim() == NullDefault.StringDefault)
        {
          l_objRefund.RefundedBy.EmployeeID = CurrentUser.Employee.EmployeeID;
        }

        // An unknown page name draws nothing beyond the stamps above.
        if (l_sCurrentPageID.Equals(m_REFUNDCREDITSINFO))
        {
          l_res += RenderAccountInfo(l_objRefund);
        }
        else if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNT))
        {
          l_res += RenderRefundCreditsTree(l_objRefund.Account);

        }
        else if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTADDRESS))
        {
          l_res += RenderRefundAccountAddress();
        }
        else if (l_sCurrentPageID.Equals(m_REFUNDCREDITSACCOUNTDETAILS))
        {
          l_res += RenderRefundAccountDetails();
        }
      }
      return l_res;
    }

    /// <summary>
    /// To render Account Info
    /// </summary>
    /// <param name="p_objRefund">Refund Object</param>
    /// <returns>Restult</returns>
    private Result RenderAccountInfo(IRefund p_objRefund)
    {
      // Info page render. The current page is saved again as the info page, and the refunded-by
      // name box is filled only when the account number is not null.
      Result l_res = Result.Success;
      // Saving the page here keeps state in line with the page actually drawn.
      SaveStateValue(m_SVCURRENTPAGE, m_REFUNDCREDITSINFO);

      if (p_objRefund.Account.Number != null)
      {
        object l_oControl = FindControl(m_REFUNDEDBYEMPNAMEEditBox);
        if (l_oControl != null)
        {
          EditBox l_objEditBox = l_oControl as EditBox;
          l_objEditBox.Text = p_objRefund.RefundedBy.Name;
        }
        else
        {
          l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error,
                "Refunded By Emp Name Editbox not found in RenderAccountInfo().");
        }
      }
      return l_res;
    }

    /// <summary>
    /// When clicking back button refresh the contact key value
    /// </summary>
    /// <returns>Result</returns>
    private Result RefreshContactKey()
    {
      // Keeps the payment's contact consistent with the name boxes. Without a stored identity key,
      // or when the loaded identity's first, last or middle name no longer equals the box value,
      // the contact key is reset to 1 so the payout page offers no escrow or bank options.
      Result l_res = Result.Success;
      IRefundPayment l_objRefundPayment = CompList.GetByID(m_REFUNDPAYMENT) as IRefundPayment;
      if (l_objRefundPayment != null)
      {
        // The identity key is stored only by OnCloseRefundedToPopup, so typed names without a
        // popup pick never keep a contact.
        object l_oIdentityKey = GetStateValue(m_SVIDENTITYKEY);
        if (l_oIdentityKey != null)
        {
          IContactIdentity l_objContactIdentity = NewComponent(m_CONTACTIDENTITYMoniker, CurrentUser) as IContactIdentity;
          if (l_objContactIdentity != null)
          {
            l_objContactIdentity.IdentityKey = Welririx.Core.Converter.CastToInt(l_oIdentityKey);

            l_res += l_objContactIdentity.LoadByKey();
            // Each identity name is compared with the box value found by partial ID; one
            // difference is enough to drop the contact.
            if (l_res.IsSuccess && (!l_objContactIdentity.FirstName.Equals(GetControlValueContaining(m_CUSTOMERFIRSTNAMEEditBox))
                || !l_objContactIdentity.LastName.Equals(GetControlValueContaining(m_CUSTOMERLASTNAMEEditBox))
                || !l_objContactIdentity.MiddleName.Equals(GetControlValueContaining(m_CUSTOMERMIEditBox))))
            {
              // A failed identity load leaves the contact key unchanged.
              l_objRefundPayment.Contact.ContactKey = 1;
            }
          }
          else
          {
            l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                 "Contact Identity object found null in RefreshContactKey().");
          }

        }
        else
        {
          l_objRefundPayment.Contact.ContactKey = 1;
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
               "Refund Payment object found null in RefreshContactKey().");
      }
      return l_res;
    }

    /// <summary>
    /// To save refund credits 
    /// </summary>
    /// <param name="p_objRefund">Refund Object</param>
    /// <returns>Result</returns>
    private Result SaveRefund(IRefund p_objRefund)
    {
      // Turns the saved tree selection into refunds on the registered Account. Utility credits go
      // into the working refund and CDR credits into a copy of it. Escrow credits become payments
      // per escrow account, and the rest one account-level payment per family. Each family is
      // checked for approval. AddRefunds runs here only when neither family needs approval;
      // otherwise saving waits for OnClickFinalSubmit.
      Result l_res = Result.Success;
      bool l_bUtilApproval = true;
      bool l_bCDRApproval = true;


      decimal l_dUtilRefundAmount = NullDefault.DecimalDefault;
      decimal l_dUtilRefundAmountIncludingEscrow = NullDefault.DecimalDefault;
      decimal l_dCDRRefundAmount = NullDefault.DecimalDefault;
      decimal l_dCDRRefundAmountIncludingEscrow = NullDefault.DecimalDefault;
      bool l_bProceed = true;

      IAccount l_objAccount = CompList.GetByID(m_ACCOUNT) as IAccount;
      if (l_objAccount != null)
      {
        // Everything from an earlier attempt is cleared first, so a repeated save rebuilds
        // refunds, items, payments and approvals from scratch.
        l_res += l_objAccount.Refunds.Clear();

        if (l_res.IsSuccess)
        {
          // The refund starts as pending; only CheckApproval finding no approval needed turns it
          // to Approved.
          p_objRefund.Status = ApprovalStatus.Pending;
          p_objRefund.StatusBy.EmployeeID = CurrentUser.Employee.EmployeeID;
          p_objRefund.StatusDateTime = System.DateTime.Now;

          // The collections are cleared before the CDR copy is taken.
          l_res += p_objRefund.RefundItems.Clear();
          l_res += p_objRefund.RefundPayments.Clear();
          l_res += p_objRefund.RefundApprovals.Clear();

        }
        if (l_res.IsSuccess)
        {

          // The CDR refund is created with the applet's NewComponent and filled by copying below.
          IRefund l_objCDRRefund = NewComponent(m_REFUNDMoniker, CurrentUser) as IRefund;
          if (l_res.IsSuccess)
          {
            // The CDR refund starts as a copy of the working refund, then gets its account and
            // comments copied separately, all taken after the clears.
            l_res += l_objCDRRefund.CopyFrom(p_objRefund);
          }

          // copy the account details.
          if (l_res.IsSuccess)
          {
            l_res += l_objCDRRefund.Account.CopyFrom(p_objRefund.Account);
          }

          // Copy the Comments.
          if (l_res.IsSuccess)
          {
            l_res += l_objCDRRefund.Comments.CopyFrom(p_objRefund.Comments);
          }

          if (l_res.IsSuccess)
          {
            // Without a saved selection, nothing is built and an error is returned.
            object l_oSelectedNodes = GetStateValue(m_SVSELECTEDNODESIDS);
            if (l_oSelectedNodes != null)
            {
              StringCollection l_selectedNodes = (StringCollection)l_oSelectedNodes;
              // Segment 1 is the family text, compared case-insensitively. A node with any other
              // family stops the loop, and later nodes are ignored.
              foreach (string l_sSelectedItem in l_selectedNodes)
              {
                // for utility credits
                if (l_sSelectedItem.Split('_')[1].ToUpper().Equals(Converter.CastToString(BillingFamily.Utility).ToUpper()))
                {
                  // Utility and CDR each keep two running totals, excluding and including escrow,
                  // passed by ref through every node.
                  l_res += UpdateRefundPayments(p_objRefund, l_sSelectedItem, ref l_dUtilRefundAmount,
                                                 ref l_dUtilRefundAmountIncludingEscrow);
                }
                else if (l_sSelectedItem.Split('_')[1].ToUpper().Equals(Converter.CastToString(BillingFamily.CDR).ToUpper()))
                {
                  // for cdr credits
                  l_res += UpdateRefundPayments(l_objCDRRefund, l_sSelectedItem, ref l_dCDRRefundAmount,
                                                 ref l_dCDRRefundAmountIncludingEscrow);
                }
                else
                {
                  break;
                }
              }

              // if utility credits exists then only add the utility refund payment to the existing refund object.
              if (l_dUtilRefundAmountIncludingEscrow > NullDefault.DecimalDefault)
              {
                // Example: utility nodes for 10 account-level and 25 to escrow key 45 give 10
                // excluding escrow and 35 including it. RefundAmount becomes 35, the escrow
                // payment of 25 already exists, and an account-level payment of 10 is added here
                // with the collected items.
                p_objRefund.RefundAmount = l_dUtilRefundAmountIncludingEscrow;
                // The account-level payment is skipped when every utility credit went to escrow.
                if (l_dUtilRefundAmount > NullDefault.DecimalDefault)
                {
                  // creating account level utility refund payment
                  l_res += AddRefundPayments(p_objRefund, l_dUtilRefundAmount, 1, NullDefault.StringDefault);
                }
                if (l_res.IsSuccess)
                {

                  // for utility get the refund payment total and checking for the approval required.
                  IRefundApproval l_objRefundApproval = NewComponent(m_REFUNDAPPROVALMoniker, CurrentUser) as IRefundApproval;
                  if (l_objRefundApproval != null)
                  {
                    int l_iLineItemSetupKey = NullDefault.IntDefault;
                    bool l_bIsAmountExists = NullDefault.BoolDefault;
                    string l_sApprovalLevel = NullDefault.StringDefault;

                    // Approval is checked on the utility amount including escrow.
                    l_res += l_objRefundApproval.CheckApproval(BillingFamily.Utility, l_dUtilRefundAmountIncludingEscrow, ref l_iLineItemSetupKey,
                                                               ref l_bUtilApproval, ref l_bIsAmountExists, ref l_sApprovalLevel,
                                                               ref p_objRefund);

                    if (l_res.IsSuccess)
                    {
                      // Unlike CheckApprovalForCDR, the amount check comes first here, and the
                      // line item key is stored on the refund only when proceeding.
                      if (l_bIsAmountExists)
                      {
                        if (l_iLineItemSetupKey > 1)
                        {
                          if (!l_bUtilApproval)
                          {
                            // The approval level is saved for the approval page's utility message.
                            SaveStateValue(m_SVAPPROVALLEVEL, l_sApprovalLevel);
                            l_objRefundApproval.Status = ApprovalStatus.Pending;
                            l_objRefundApproval.SubmissionDateTime = System.DateTime.Now;
                            l_objRefundApproval.SubmittedBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                            l_res += p_objRefund.RefundApprovals.Add(l_objRefundApproval);
                          }
                          else
                          {
                            // No approval needed: the utility refund is marked approved straight
                            // away.
                            p_objRefund.Status = ApprovalStatus.Approved;
                          }
                        }
                      }
                      else
                      {
                        // The InvalidAmountToRefund message is shown and both further CDR work and
                        // saving are skipped.
                        l_bProceed = false;
                        l_res += DisplayMessage(m_INVALIDAMOUNTTOREFUND, NullDefault.StringDefault);
                      }
                    }
                    else
                    {
                      // Every CheckApproval failure stops the save; only three specific codes are
                      // turned into user messages.
                      l_bProceed = false;
                      // These three codes are handled the same way as in CheckApprovalForCDR, but
                      // with the utility messages.
                      if (l_res.Code.Equals(8985989))
                      {
                        l_res = Result.Success;
                        l_res += DisplayMessage(m_NOLINEITEMSETUPFORUTILITY, NullDefault.StringDefault);
                      }
                      else if (l_res.Code.Equals(8985990))
                      {
                        l_res = Result.Success;
                        l_res += DisplayMessage("NoBillTypeDefined", NullDefault.StringDefault, Converter.CastToString(BillingFamily.Utility));
                      }
                      else if (l_res.Code.Equals(2473970))
                      {
                        l_res = Result.Success;
                        l_res += DisplayMessage("NoApprovalLevelsDefined", NullDefault.StringDefault);
                      }
                    }

                    if (l_bProceed)
                    {
                      p_objRefund.RefundLineItemSetup.LineItemSetupKey = l_iLineItemSetupKey;
                    }
                  }
                }

                // The utility refund joins the account whenever utility credit exists, even when
                // approval checks stopped the save. AddRefunds below is then skipped because
                // proceeding is false.
                l_res += l_objAccount.Refunds.Add(p_objRefund);
              }

              // CDR work runs only if the utility part allowed proceeding and CDR credit exists.
              if (l_res.IsSuccess)
              {
                // if cdr credits exists then add the cdr refund payment to the existing cdr refund object.
                if (l_bProceed && l_dCDRRefundAmountIncludingEscrow > NullDefault.DecimalDefault)
                {
                  // An account-level CDR payment is made only when some CDR credit is not bound to
                  // escrow.
                  if (l_dCDRRefundAmount > NullDefault.DecimalDefault)
                  {
                    // when cdr is there without escrow
                    l_res += AddRefundPayments(l_objCDRRefund, l_dCDRRefundAmount, 1, NullDefault.StringDefault);
                  }

                  if (l_res.IsSuccess)
                  {
                    // CheckApprovalForCDR may attach a pending approval or mark the CDR refund
                    // approved, and it sets the flag read below.
                    l_res += CheckApprovalForCDR(l_objCDRRefund, l_dCDRRefundAmountIncludingEscrow, out l_bCDRApproval, out l_bProceed);
                  }
                  if (l_res.IsSuccess)
                  {
                    if (l_bProceed)
                    {
                      // The CDR refund amount includes escrow, as for utility.
                      l_objCDRRefund.RefundAmount = l_dCDRRefundAmountIncludingEscrow;
                      l_res += l_objAccount.Refunds.Add(l_objCDRRefund);
                    }
                  }
                }
              }

            }
            else
            {
              l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                   "Null selected Nodes object in SaveRefund().");
            }
          }
        }

        if (l_res.IsSuccess)
        {
          // The refunds are saved immediately only when neither family needs approval and nothing
          // stopped the save.
          if (l_bUtilApproval)
          {
            if (l_bCDRApproval)
            {
              if (l_bProceed)
              {
                // With approval pending, the refunds stay in the account's collection until
                // OnClickFinalSubmit calls AddRefunds.
                l_res += l_objAccount.AddRefunds();
              }
            }
          }
        }

        if (l_res.IsSuccess)
        {
          if (l_bProceed)
          {
            // The flag is set before the approval window opens, so Previous and a second final
            // save are refused from now on.
            SaveStateValue(m_SVALREADYREFUNDEDFLAG, true);
            // The approval window reads the flags and the including-escrow amounts saved by this
            // call.
            l_res += SwapApproval(l_bUtilApproval, l_bCDRApproval, l_dUtilRefundAmountIncludingEscrow, l_dCDRRefundAmountIncludingEscrow);
          }
        }
      }
      else
      {
        l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
          "Null Account object in SaveRefund().");
      }
      return l_res;
    }

    /// <summary>
    /// Set the RefundedTo value on saving the state
    /// </summary>
    /// <returns>Result</returns>
    private Result SetRefundedToOnSaveState()
    {
      Result l_res = Result.Success;

      string l_sCustomerName;
      // Joins last name, first name, middle initial and contact type with underscores into one
      // state string, such as Smith_John_Q_Owner. GetCustomerName, GetMailAddress and
      // OnSelectIdRadioButton split it back on underscores.
      l_sCustomerName = GetControlValueContaining(m_CUSTOMERLASTNAMEEditBox) + "_" + GetControlValueContaining(m_CUSTOMERFIRSTNAMEEditBox) + "_" + GetControlValueContaining(m_CUSTOMERMIEditBox) + "_" + GetControlValueContaining(m_CONTACTTYPEEditBox);

      // The string is saved even when every box is blank.
      SaveStateValue(m_SVREFUNDEDTO, l_sCustomerName);

      return l_res;
    }

    /// <summary>
    /// To display the approvals required
    /// </summary>
    /// <param name="p_bUtilApprovalflag">util approval flag</param>
    /// <param name="p_bCDRApprovalFlag">cdr approval flag</param>
    /// <param name="p_dUtilityRefundAmount">total utility refund amount</param>
    /// <param name="p_dCDRRefundAmount">total cdr refund amount</param>
    /// <returns>Result</returns>
    private Result SwapApproval(bool p_bUtilApprovalflag, bool p_bCDRApprovalFlag, decimal p_dUtilityRefundAmount,
                                decimal p_dCDRRefundAmount)
    {
      // Opens the approval page as a modal window and saves the flags and amounts it renders from.
      // The window is smaller when both families need no approval, 520 by 260, than when approval
      // is pending, 625 by 381.
      Result l_res = Result.Success;
      string l_sMessage = NullDefault.StringDefault;
      l_res += LoadMessages(m_APPROVAL, out l_sMessage);

      // The window size follows the same condition RenderPageControls(bool) uses to choose between
      // the approved and the pending layout.
      if (p_bUtilApprovalflag && p_bCDRApprovalFlag != false)
      {
        l_res += OpenModalWindow(PagePath + m_REFUNDCREDITSAPPROVAL, 520, 260, l_sMessage);
      }
      else
      {
        l_res += OpenModalWindow(PagePath + m_REFUNDCREDITSAPPROVAL, 625, 381, l_sMessage);
      }

      // Saving the approval status to State values.
      SaveStateValue(m_SVAPPROVALPAGE, true);
      // The total saved below replaces the tree total as a decimal sum of both families, which the
      // approved message unboxes as decimal.
      SaveStateValue(m_SVUTILAPPROVALFLAG, p_bUtilApprovalflag);
      SaveStateValue(m_SVCDRAPPROVALFLAG, p_bCDRApprovalFlag);
      SaveStateValue(m_SVUTILITYREFUNDAMOUNT, p_dUtilityRefundAmount);
      SaveStateValue(m_SVCDRREFUNDAMOUNT, p_dCDRRefundAmount);
      SaveStateValue(m_SVTOTALREFUNDAMOUNT, p_dUtilityRefundAmount + p_dCDRRefundAmount);

      return l_res;
    }

    /// <summary>
    /// Split the selected node and create refund payment based on the escrow account
    /// </summary>
    /// <param name="p_objRefund">Refund Object</param>
    /// <param name="p_sSelectedNode">selected node from the tree</param>  
    /// <param name="p_dRefundAmount">total filtered refund amount</param>
    /// <param name="p_dRefundAmountIncludingEscrow">total filtered refund amount including escrow refunds</param>
    /// <returns>dResult</returns>
    private Result UpdateRefundPayments(IRefund p_objRefund, string p_sSelectedNode, ref decimal p_dRefundAmount, ref decimal p_dRefundAmountIncludingEscrow)
    {
      // Routes one checked node by its layout. With more than five segments and an escrow key
      // above 1 in segment 5, the amount counts only toward the including-escrow total and becomes
      // an escrow payment. Everything else counts toward both totals and becomes a refund item for
      // the account-level payment.
      Result l_res = Result.Success;
      // Adjustment IDs have five segments and never reach the escrow test.
      if (p_sSelectedNode.Split('_').Length > 5)
      {
        // Segment 5 holds the escrow account key in the overpayment and deposit layouts, or 1 for
        // credits without escrow.
        if (Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[5]) > 1)
        {
          // if escrow account exists then set the Escrow Account No to the refund item object.
          // this refund happens from the Account Level & Escrow to the respective escrow account.
          p_dRefundAmountIncludingEscrow = p_dRefundAmountIncludingEscrow + (decimal)Welririx.Core.Converter.CastToDouble(p_sSelectedNode.Split('_')[p_sSelectedNode.Split('_').Length - 1]);
          // Example: ..._300_E9_45_7_20 adds 20 to the including-escrow total and passes escrow
          // key 45 to AddRefundPayments, which either merges into or creates that escrow account's
          // payment.
          l_res += AddRefundPayments(p_objRefund, (decimal)Welririx.Core.Converter.CastToDouble(p_sSelectedNode.Split('_')[p_sSelectedNode.Split('_').Length - 1]), Welririx.Core.Converter.CastToInt(p_sSelectedNode.Split('_')[5]), p_sSelectedNode);
        }
        else
        {
          // The amount is always the last segment, so the same parsing works for seven- and
          // eight-segment IDs.
          p_dRefundAmount = p_dRefundAmount + (decimal)Welririx.Core.Converter.CastToDouble(p_sSelectedNode.Split('_')[p_sSelectedNode.Split('_').Length - 1]);
          p_dRefundAmountIncludingEscrow = p_dRefundAmountIncludingEscrow + (decimal)Welririx.Core.Converter.CastToDouble(p_sSelectedNode.Split('_')[p_sSelectedNode.Split('_').Length - 1]);
          l_res += AddRefundItems(p_objRefund, p_sSelectedNode);
        }
      }
      else
      {
        // nodes without Escrow Account will be added to the account level credits.
        p_dRefundAmount = p_dRefundAmount + (decimal)Welririx.Core.Converter.CastToDouble(p_sSelectedNode.Split('_')[p_sSelectedNode.Split('_').Length - 1]);
        p_dRefundAmountIncludingEscrow = p_dRefundAmountIncludingEscrow + (decimal)Welririx.Core.Converter.CastToDouble(p_sSelectedNode.Split('_')[p_sSelectedNode.Split('_').Length - 1]);
        // The item is added to the refund, and AddRefundPayments later copies the refund's items
        // into the account-level payment.
        l_res += AddRefundItems(p_objRefund, p_sSelectedNode);
      }
      return l_res;
    }

    /// <summary>
    /// To valdiate the refund payment Address
    /// </summary>
    /// <returns>Result</returns>
    private Result ValidateRefundPaymentAddress()
    {
      // Copies the payment's address lines, city, state and ZIP into a temporary Contact, lets
      // CASSHelper validate it, and on success writes the standardized values back. Country is
      // neither sent nor changed. Any exception becomes a FAILEDOperation result instead of
      // propagating.
      Result l_res = Result.Success;

      IRefundPayment l_objRefundPayment = CompList.GetByID(m_REFUNDPAYMENT) as IRefundPayment;
      // The CASS setup object is created outside the try block; the helper is built from it
      // inside.
      CASSSetup l_objCASS = new CASSSetup();
      try
      {
        CASSHelper l_objhelper = new CASSHelper(l_objCASS);
        IContact l_objContact = NewComponent<IContact>();
        l_objContact.AddressLine1 = l_objRefundPayment.AddressLine1;
        l_objContact.AddressLine2 = l_objRefundPayment.AddressLine2;
        l_objContact.City = l_objRefundPayment.City;
        l_objContact.State = l_objRefundPayment.State;
        l_objContact.PostalCode = l_objRefundPayment.ZIP;

        // The result replaces l_res, and OnClickNext then shows its description when it fails.
        l_res = l_objhelper.ValidateContact(l_objContact, "Contact");

        // The payment is overwritten only on success, so a failed validation leaves the address as
        // typed.
        if (l_res.IsSuccess)
        {
          l_objRefundPayment.AddressLine1 = l_objContact.AddressLine1;
          l_objRefundPayment.AddressLine2 = l_objContact.AddressLine2;
          l_objRefundPayment.City = l_objContact.City;
          l_objRefundPayment.State = l_objContact.State;
          l_objRefundPayment.ZIP = l_objContact.PostalCode;
        }
      }
      catch (Exception l_oException)
      {
        // The exception is attached to the result, and the method returns at once.
        l_res += new Result(ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
          "Exception occurred in creating instance of CASSHelper object in ValidateRefundPaymentAddress", l_oException);
        return l_res;
      }
      return l_res;
    }

    /// <summary>
    /// To set the Billing Family code for Overpayments which are unbilled, i.e. BillType Key = 1.
    /// </summary>
    /// <param name="p_iAccountKey">Account Key</param>
    /// <param name="p_dtOverPayment">Account Overpayments Details</param>
    /// <returns>Result</returns>
    private Result SetBillingFamilyForOverPayment(int p_iAccountKey, DataTable p_dtOverPayment)
    {
      // Decides one family for overpayments not on a bill: the current bill's family when a bill
      // with a key above 1 exists, otherwise Utility if licensed, otherwise CDR if licensed. Rows
      // with BillTypeKey 1 or less get that family written in; when no family is found they are
      // left as they were.
      Result l_res = Result.Success;
      BillingFamily l_objBillingFamily = BillingFamily.None;

      // The Bill component is looked up by its full moniker and given the account key before
      // loading.
      IBill l_objBill = Welririx.Core.ServerApplication.NewComponent("Welririx.Billing.Bill", CurrentUser) as IBill;
      if (l_objBill != null)
      {
        l_objBill.Account.AccountKey = p_iAccountKey;
        // LoadCurrentBill decides whether a current bill exists; a failure stops the family
        // assignment with FAILEDLoad.
        l_res += l_objBill.LoadCurrentBill();
        if (l_res.IsSuccess)
        {
          // A bill key above 1 means a real current bill, whose bill type supplies the family.
          if (l_objBill.BillKey > 1)
          {
            l_objBillingFamily = l_objBill.BillType.BillingFamily;
          }
          else if (CurrentUser.HasLicense("Utility"))
          {
            l_objBillingFamily = BillingFamily.Utility;
          }
          else if (CurrentUser.HasLicense("CDR Billing"))
          {
            l_objBillingFamily = BillingFamily.CDR;
          }
        }
        else
        {
          l_res += new Result(ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
            "Could not load Bill component in SetBillingFamilyForOverPayment().");
        }
      }
      else
      {
        l_res += new Result(ResultCodesApplet.NULLComponent, ResultSeverity.Error,
          "Could not create Bill component in SetBillingFamilyForOverPayment().");
      }

      if (l_res.IsSuccess)
      {
        try
        {
          foreach (DataRow oDataRow in p_dtOverPayment.Rows)
          {
            // Rows already on a bill type keep their own family, and the enum is stored as its
            // integer value to match the BillingFamily filters used in the sums.
            if (Welririx.Core.Converter.CastToInt(oDataRow[m_BILLTYPEKEY]) <= 1 && l_objBillingFamily != BillingFamily.None)
            {
              oDataRow[m_BILLINGFAMILY] = (int)l_objBillingFamily;
            }
          }
        }
        catch (Exception l_oException)
        {
          l_res += new Result(ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
            "Exception occurred in setting the Billing Family for the unbilled overpayments in SetBillingFamilyForOverPayment().", l_oException);
        }
      }

      return l_res;
    }
    #endregion
  }
}
