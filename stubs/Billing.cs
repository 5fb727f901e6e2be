// Stand-in for the Welririx application server (not the product's code): the billing business components (accounts, refunds, approvals, bills, refund credits run).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Billing.BillingCommonApplet;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;
using Welririx.Core.TransactionServer;

namespace Welririx.Billing
{
  #region Enums

  /// <summary>The billing family of a credit; the numbers are those of the BillingFamily columns.</summary>
  public enum BillingFamily { None = 0, Utility = 1, CDR = 2 }

  public enum RefundMethod { MailingAddress = 1, BankAccount = 2, EscrowAccount = 3 }

  public enum ApprovalStatus { Pending = 1, Approved = 2 }

  public enum RefundCreditsRunType { Extract = 1, ReExtract = 2 }

  /// <summary>Feature switches, by the Name of their FeatureSwitches row.</summary>
  public enum BillingFeatureSwitches { RefundAdvSystem = 1 }

  #endregion

  #region Interfaces

  public interface IAccount
  {
    int AccountKey { get; set; }
    string Number { get; }
    bool HasCredits { get; }
    AccountContacts Contacts { get; }
    RefundCollection Refunds { get; }
    Result Load();
    Result LoadByKey();
    Result ReconcileAccount(DateTime p_dtAsOf);
    Result TurnCreditFlagOff();
    Result Update();
    Result AddRefunds();
    Result GetAccountCreditAdjustmentDetails(ref DataTable p_dtDetails);
    Result GetAccountOverPaymentsDetails(ref DataTable p_dtDetails);
    Result GetAccountUnappliedDepositsDetails(ref DataTable p_dtDetails);
    Result CopyFrom(IAccount p_objAccount);
  }

  public interface IAccountCollection
  {
    Result LoadRefundEligibleAccounts(ref DataTablePager p_objPager);
  }

  public interface IRefund
  {
    IAccount Account { get; }
    Employee RefundedBy { get; }
    Employee StatusBy { get; }
    CodeTable Reason { get; }
    CodeTable Priority { get; }
    RefundItemCollection RefundItems { get; }
    RefundPaymentCollection RefundPayments { get; }
    RefundApprovalCollection RefundApprovals { get; }
    RefundLineItemSetup RefundLineItemSetup { get; }
    ApprovalStatus Status { get; set; }
    DateTime StatusDateTime { get; set; }
    DateTime RefundedDateTime { get; set; }
    decimal RefundAmount { get; set; }
    RefundComments Comments { get; }
    Result CopyFrom(IRefund p_objRefund);
  }

  public interface IRefundPayment
  {
    string AddressLine1 { get; set; }
    string AddressLine2 { get; set; }
    string City { get; set; }
    string State { get; set; }
    string ZIP { get; set; }
    string Country { get; set; }
    PaymentContact Contact { get; }
    PaymentBankAccount BankAccount { get; }
    PaymentEscrowAccount EscrowAccount { get; }
    string RefundCheckIssuedTo { get; set; }
    DateTime RefundCheckIssuedDateTime { get; set; }
    RefundMethod PaymentMethod { get; set; }
    decimal PayAmount { get; set; }
    int RefundPaymentKey { get; set; }
    RefundItemCollection RefundItems { get; }
    Result CopyFrom(IRefundPayment p_objPayment);
  }

  public interface IRefundItem
  {
    ItemAdjustment Adjustment { get; }
    ItemPayment Payment { get; }
    ItemDepositCharge DepositCharge { get; }
    ItemDepositAdjustment DepositAdjustment { get; }
    decimal Amount { get; set; }
  }

  public interface IRefundApproval
  {
    ApprovalStatus Status { get; set; }
    DateTime SubmissionDateTime { get; set; }
    Employee SubmittedBy { get; }
    ApprovalComments SubmissionComments { get; }
    Result CheckApproval(BillingFamily p_eFamily, decimal p_dAmount, ref int p_iLineItemSetupKey, ref bool p_bApproved,
      ref bool p_bAmountExists, ref string p_sApprovalLevel, ref IRefund p_objRefund);
  }

  public interface IBill
  {
    IAccount Account { get; }
    int BillKey { get; }
    BillType BillType { get; }
    Result LoadCurrentBill();
  }

  public interface IFeatureSwitchesCollection
  {
    bool IsActivated(BillingFeatureSwitches p_eSwitch);
  }

  public interface IRefundCreditsRun
  {
    RefundCreditsRunType RefundCreditsRunType { get; set; }
    IAccountGroup AccountGroup { get; }
    ISubGroup AccountSubGroup { get; }
    ICycle BillingCycle { get; }
    IArea AccountsArea { get; }
    IClass AccountClass { get; }
  }

  public interface IAccountGroup { string Code { get; set; } Result LoadByKey(); }
  public interface ISubGroup { string Code { get; set; } Result LoadByKey(); }
  public interface ICycle { string Code { get; set; } Result LoadByKey(); }
  public interface IArea { string Code { get; set; } Result LoadByKey(); }
  public interface IClass { string Code { get; set; } Result LoadByKey(); }

  #endregion

  #region Store helpers

  /// <summary>
  /// Reading and copying store rows.
  /// </summary>
  internal static class BillingData
  {
    public static decimal ToDecimal(object p_oValue)
    {
      return p_oValue == null || p_oValue is DBNull ? NullDefault.DecimalDefault : Convert.ToDecimal(p_oValue);
    }

    /// <summary>A writable copy of the rows that match, with the table's columns.</summary>
    public static DataTable CopyRows(string p_sTable, string p_sFilter, string p_sSort)
    {
      DataTable l_dtCopy = BusinessComponent.Table(p_sTable).Clone();
      foreach (DataRow l_drRow in BusinessComponent.Table(p_sTable).Select(p_sFilter, p_sSort))
      {
        l_dtCopy.ImportRow(l_drRow);
      }
      l_dtCopy.AcceptChanges();
      return l_dtCopy;
    }

    /// <summary>Adds a row with the next key of the table and the values given (column, value, ...); returns the key.</summary>
    public static int Insert(string p_sTable, string p_sKeyColumn, params object[] p_oValues)
    {
      int l_iKey = Store.Current.NextKey(p_sTable, p_sKeyColumn);
      DataRow l_drRow = BusinessComponent.Table(p_sTable).NewRow();
      l_drRow[p_sKeyColumn] = l_iKey;
      for (int l_iIndex = 0; l_iIndex + 1 < p_oValues.Length; l_iIndex += 2)
      {
        l_drRow[(string)p_oValues[l_iIndex]] = p_oValues[l_iIndex + 1] is Enum ? Convert.ToInt32(p_oValues[l_iIndex + 1]) : p_oValues[l_iIndex + 1];
      }
      BusinessComponent.Table(p_sTable).Rows.Add(l_drRow);
      return l_iKey;
    }
  }

  #endregion

  #region Sub-objects

  /// <summary>A list of components: Add, Clear, Count and enumeration.</summary>
  public class ComponentList<T> : IEnumerable<T> where T : class
  {
    protected readonly List<T> m_lstItems = new List<T>();

    public int Count
    {
      get { return m_lstItems.Count; }
    }

    public Result Add(T p_objItem)
    {
      if (p_objItem == null) return new Result(1, ResultSeverity.Error, "Null " + typeof(T).Name + " added to a list.");
      m_lstItems.Add(p_objItem);
      return Result.Success;
    }

    public Result Clear()
    {
      m_lstItems.Clear();
      return Result.Success;
    }

    public IEnumerator<T> GetEnumerator()
    {
      return m_lstItems.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

  public class RefundCollection : ComponentList<IRefund> { }
  public class RefundPaymentCollection : ComponentList<IRefundPayment> { }
  public class RefundApprovalCollection : ComponentList<IRefundApproval> { }

  /// <summary>The items of a refund or of a payment; a copy shares the item objects.</summary>
  public class RefundItemCollection : ComponentList<IRefundItem>
  {
    public Result CopyFrom(RefundItemCollection p_objItems)
    {
      m_lstItems.Clear();
      if (p_objItems != null) m_lstItems.AddRange(p_objItems);
      return Result.Success;
    }
  }

  public class AccountContacts { private int m_iContact = 1; public int Contact { get { return m_iContact; } set { m_iContact = value; } } }
  public class RefundLineItemSetup { private int m_iKey = 1; public int LineItemSetupKey { get { return m_iKey; } set { m_iKey = value; } } }
  public class PaymentContact { private int m_iKey = 1; public int ContactKey { get { return m_iKey; } set { m_iKey = value; } } }
  public class PaymentBankAccount { private int m_iKey = 1; public int IdentityBankingKey { get { return m_iKey; } set { m_iKey = value; } } }
  public class PaymentEscrowAccount { private int m_iKey = 1; public int EscrowAccountKey { get { return m_iKey; } set { m_iKey = value; } } }
  public class ItemAdjustment { private int m_iKey = 1; public int AdjustmentKey { get { return m_iKey; } set { m_iKey = value; } } }
  public class ItemPayment { private int m_iKey = 1; public int PaymentKey { get { return m_iKey; } set { m_iKey = value; } } }
  public class ItemDepositCharge { private int m_iKey = 1; public int DepositChargeKey { get { return m_iKey; } set { m_iKey = value; } } }
  public class ItemDepositAdjustment { private int m_iKey = 1; public int DepositAdjustmentKey { get { return m_iKey; } set { m_iKey = value; } } }

  /// <summary>Free text of a refund.</summary>
  public class RefundComments
  {
    private string m_sText = NullDefault.StringDefault;
    public string Text { get { return m_sText; } set { m_sText = value ?? NullDefault.StringDefault; } }

    public Result CopyFrom(RefundComments p_objComments)
    {
      Text = p_objComments == null ? NullDefault.StringDefault : p_objComments.Text;
      return Result.Success;
    }
  }

  /// <summary>Comments given when an approval is submitted.</summary>
  public class ApprovalComments
  {
    private string m_sText = NullDefault.StringDefault;
    public string Text { get { return m_sText; } set { m_sText = value ?? NullDefault.StringDefault; } }
  }

  /// <summary>The type of a bill, which tells its billing family.</summary>
  public class BillType
  {
    public int BillTypeKey { get; internal set; }
    public BillingFamily BillingFamily { get; internal set; }
  }

  /// <summary>Code tables of a refund (RefundReasons, RefundPriorities).</summary>
  public class RefundReason : CodeTable { public RefundReason() : base("RefundReasons") { } }
  public class RefundPriority : CodeTable { public RefundPriority() : base("RefundPriorities") { } }

  #endregion

  #region Account

  /// <summary>
  /// An account: its credit flag, its credits (negative amounts are available) and the refunds to add.
  /// </summary>
  public class Account : BusinessComponent, IAccount
  {
    private static readonly BillingFamily[] m_eFAMILIES = { BillingFamily.Utility, BillingFamily.CDR };

    private int m_iAccountKey = 1;
    private DataRow m_drAccount;
    private bool m_bCreditFlag;
    private bool m_bHasCredits;
    private readonly AccountContacts m_objContacts = new AccountContacts();
    private readonly RefundCollection m_objRefunds = new RefundCollection();

    #region Properties

    public int AccountKey
    {
      get { return m_iAccountKey; }
      set { m_iAccountKey = value; m_drAccount = null; }
    }

    /// <summary>The account number, read from the key when it is asked for.</summary>
    public string Number
    {
      get
      {
        DataRow l_drRow = m_drAccount ?? FindRow("Accounts", "AccountKey", m_iAccountKey);
        return l_drRow == null ? NullDefault.StringDefault : Converter.CastToString(l_drRow["AccountNumber"]);
      }
    }

    public bool HasCredits
    {
      get { return m_bHasCredits; }
    }

    public AccountContacts Contacts
    {
      get { return m_objContacts; }
    }

    public RefundCollection Refunds
    {
      get { return m_objRefunds; }
    }

    #endregion

    #region Load and update

    public Result Load()
    {
      return LoadByKey();
    }

    /// <summary>Loads the account of AccountKey; HasCredits follows its credit flag.</summary>
    public Result LoadByKey()
    {
      m_drAccount = FindRow("Accounts", "AccountKey", m_iAccountKey);
      m_bCreditFlag = m_drAccount != null && Convert.ToBoolean(m_drAccount["CreditFlag"]);
      m_bHasCredits = m_bCreditFlag;
      if (m_drAccount == null) return Result.NoDataFound;
      m_objContacts.Contact = Converter.CastToInt(m_drAccount["ContactKey"]);
      return Result.Success;
    }

    /// <summary>Recomputes HasCredits: whether some Utility or CDR credit of the account is still negative (the date is not used).</summary>
    public Result ReconcileAccount(DateTime p_dtAsOf)
    {
      m_bHasCredits = HasNegativeCredit("CreditAdjustments", "AdjustmentKey", "AvailableAmount")
        || HasNegativeCredit("Overpayments", "PayKey", "AvailableAmount")
        || HasNegativeCredit("Deposits", "DepositChargeKey", "TransactionAmount")
        || HasNegativeCredit("Deposits", "DepositAdjustmentKey", "TransactionAmount");
      return Result.Success;
    }

    public Result TurnCreditFlagOff()
    {
      m_bCreditFlag = false;
      m_bHasCredits = false;
      return Result.Success;
    }

    /// <summary>Persists the credit flag of the loaded account.</summary>
    public Result Update()
    {
      if (m_drAccount == null) return Result.NoDataFound;
      m_drAccount["CreditFlag"] = m_bCreditFlag;
      return Result.Success;
    }

    public Result CopyFrom(IAccount p_objAccount)
    {
      if (p_objAccount == null) return new Result(1, ResultSeverity.Error, "Null account in Account.CopyFrom().");
      AccountKey = p_objAccount.AccountKey;
      m_objContacts.Contact = p_objAccount.Contacts.Contact;
      return Result.Success;
    }

    #endregion

    #region Credits

    // The credits still open: a credit whose amount has all been refunded or applied is no longer listed.

    /// <summary>The account's credit adjustments: AdjustmentKey, BillingFamily, AvailableAmount, LineItemSetup.</summary>
    public Result GetAccountCreditAdjustmentDetails(ref DataTable p_dtDetails)
    {
      p_dtDetails = BillingData.CopyRows("CreditAdjustments", "AccountKey = " + m_iAccountKey + " AND AvailableAmount <> 0", "AdjustmentKey");
      return Result.Success;
    }

    /// <summary>The account's overpayments: PayKey, BillingFamily, BillTypeKey, AvailableAmount, escrow data, BatchNo, TraceNo.</summary>
    public Result GetAccountOverPaymentsDetails(ref DataTable p_dtDetails)
    {
      p_dtDetails = BillingData.CopyRows("Overpayments", "AccountKey = " + m_iAccountKey + " AND AvailableAmount <> 0", "PayKey");
      return Result.Success;
    }

    /// <summary>The account's unapplied deposits and deposit adjustments: the two keys, BillingFamily, TransactionAmount, escrow data, LineItemSetup.</summary>
    public Result GetAccountUnappliedDepositsDetails(ref DataTable p_dtDetails)
    {
      p_dtDetails = BillingData.CopyRows("Deposits", "AccountKey = " + m_iAccountKey + " AND TransactionAmount <> 0", "DepositChargeKey, DepositAdjustmentKey");
      return Result.Success;
    }

    /// <summary>
    /// Stores every refund of Refunds (items, payments, approvals) and takes each item's amount off its credit; then clears Refunds.
    /// </summary>
    public Result AddRefunds()
    {
      Result l_res = Result.Success;
      foreach (IRefund l_objRefund in m_objRefunds)
      {
        Refund l_objToStore = l_objRefund as Refund;
        if (l_objToStore != null)
        {
          l_res += l_objToStore.Insert(m_iAccountKey);
        }
        else
        {
          l_res += new Result(1, ResultSeverity.Error, "Refund of an unknown kind in Account.AddRefunds().");
        }
      }
      if (l_res.IsSuccess)
      {
        l_res += m_objRefunds.Clear();
      }
      return l_res;
    }

    /// <summary>Whether a credit (the rows of one key, Utility or CDR) of the account sums below 0.</summary>
    private bool HasNegativeCredit(string p_sTable, string p_sKeyColumn, string p_sAmountColumn)
    {
      Dictionary<string, decimal> l_dicSums = new Dictionary<string, decimal>();
      foreach (DataRow l_drRow in Table(p_sTable).Select("AccountKey = " + m_iAccountKey + " AND " + p_sKeyColumn + " > 1"))
      {
        BillingFamily l_eFamily = (BillingFamily)Converter.CastToInt(l_drRow["BillingFamily"]);
        if (Array.IndexOf(m_eFAMILIES, l_eFamily) < 0) continue;
        string l_sCredit = l_eFamily + "_" + Converter.CastToString(l_drRow[p_sKeyColumn]);
        decimal l_dSum;
        l_dicSums.TryGetValue(l_sCredit, out l_dSum);
        l_dicSums[l_sCredit] = l_dSum + BillingData.ToDecimal(l_drRow[p_sAmountColumn]);
      }
      foreach (decimal l_dSum in l_dicSums.Values)
      {
        if (l_dSum < 0m) return true;
      }
      return false;
    }

    #endregion
  }

  /// <summary>
  /// The accounts eligible for a refund: those whose credit flag is on.
  /// </summary>
  public class AccountCollection : BusinessComponent, IAccountCollection
  {
    /// <summary>Rows of one page of the to-do list.</summary>
    public const int PAGESIZE = 3;

    /// <summary>Creates, when p_objPager is null, a pager over (AccountKey, AccountNumber) of the flagged accounts, by key; fails when the store holds no accounts.</summary>
    public Result LoadRefundEligibleAccounts(ref DataTablePager p_objPager)
    {
      if (Table("Accounts") == null) return new Result(1, ResultSeverity.Error, "The accounts could not be loaded.");
      if (p_objPager == null)
      {
        DataTable l_dtAccounts = new DataTable("EligibleAccounts");
        l_dtAccounts.Columns.Add("AccountKey", typeof(int));
        l_dtAccounts.Columns.Add("AccountNumber", typeof(string));
        foreach (DataRow l_drRow in Table("Accounts").Select("CreditFlag = true", "AccountKey"))
        {
          l_dtAccounts.Rows.Add(l_drRow["AccountKey"], Converter.CastToString(l_drRow["AccountNumber"]));
        }
        p_objPager = new DataTablePager(l_dtAccounts, PAGESIZE);
      }
      return Result.Success;
    }
  }

  #endregion

  #region Refund

  /// <summary>
  /// A refund of an account's credits: its items, payments and approvals.
  /// </summary>
  public class Refund : BusinessComponent, IRefund
  {
    private readonly Account m_objAccount = new Account();
    private readonly Employee m_objRefundedBy = new Employee();
    private readonly Employee m_objStatusBy = new Employee();
    private readonly RefundReason m_objReason = new RefundReason();
    private readonly RefundPriority m_objPriority = new RefundPriority();
    private readonly RefundItemCollection m_objRefundItems = new RefundItemCollection();
    private readonly RefundPaymentCollection m_objRefundPayments = new RefundPaymentCollection();
    private readonly RefundApprovalCollection m_objRefundApprovals = new RefundApprovalCollection();
    private readonly RefundLineItemSetup m_objLineItemSetup = new RefundLineItemSetup();
    private readonly RefundComments m_objComments = new RefundComments();

    #region Properties

    public IAccount Account { get { return m_objAccount; } }
    public Employee RefundedBy { get { return m_objRefundedBy; } }
    public Employee StatusBy { get { return m_objStatusBy; } }
    public CodeTable Reason { get { return m_objReason; } }
    public CodeTable Priority { get { return m_objPriority; } }
    public RefundItemCollection RefundItems { get { return m_objRefundItems; } }
    public RefundPaymentCollection RefundPayments { get { return m_objRefundPayments; } }
    public RefundApprovalCollection RefundApprovals { get { return m_objRefundApprovals; } }
    public RefundLineItemSetup RefundLineItemSetup { get { return m_objLineItemSetup; } }
    public RefundComments Comments { get { return m_objComments; } }
    public ApprovalStatus Status { get; set; }
    public DateTime StatusDateTime { get; set; }
    public DateTime RefundedDateTime { get; set; }
    public decimal RefundAmount { get; set; }

    /// <summary>The key given when the refund was stored (1 before).</summary>
    public int RefundKey { get; private set; }

    #endregion

    public Refund()
    {
      Status = ApprovalStatus.Pending;
      RefundKey = 1;
    }

    /// <summary>Copies the refund's own values (not its account, comments or lists).</summary>
    public Result CopyFrom(IRefund p_objRefund)
    {
      if (p_objRefund == null) return new Result(1, ResultSeverity.Error, "Null refund in Refund.CopyFrom().");
      Status = p_objRefund.Status;
      StatusDateTime = p_objRefund.StatusDateTime;
      RefundedDateTime = p_objRefund.RefundedDateTime;
      RefundAmount = p_objRefund.RefundAmount;
      m_objStatusBy.EmployeeID = p_objRefund.StatusBy.EmployeeID;
      m_objRefundedBy.EmployeeID = p_objRefund.RefundedBy.EmployeeID;
      m_objReason.Code = p_objRefund.Reason.Code;
      m_objPriority.Code = p_objRefund.Priority.Code;
      m_objLineItemSetup.LineItemSetupKey = p_objRefund.RefundLineItemSetup.LineItemSetupKey;
      return Result.Success;
    }

    /// <summary>
    /// Stores the refund, its items (each credit taken off once), payments and approvals.
    /// </summary>
    internal Result Insert(int p_iAccountKey)
    {
      Result l_res = Result.Success;
      RefundKey = BillingData.Insert("Refunds", "RefundKey",
        "AccountKey", m_objAccount.AccountKey > 1 ? m_objAccount.AccountKey : p_iAccountKey, "ContactKey", m_objAccount.Contacts.Contact,
        "Status", Status, "StatusBy", m_objStatusBy.EmployeeID, "StatusDateTime", StatusDateTime,
        "RefundedBy", m_objRefundedBy.EmployeeID, "RefundedDateTime", RefundedDateTime, "RefundAmount", RefundAmount,
        "ReasonCode", m_objReason.Code, "PriorityCode", m_objPriority.Code,
        "LineItemSetupKey", m_objLineItemSetup.LineItemSetupKey, "Comments", m_objComments.Text);

      HashSet<IRefundItem> l_hsTakenOff = new HashSet<IRefundItem>();
      foreach (IRefundItem l_objItem in m_objRefundItems)
      {
        l_res += RefundItem.Insert(l_objItem, RefundKey, 1, l_hsTakenOff);
      }
      foreach (IRefundPayment l_objPayment in m_objRefundPayments)
      {
        RefundPayment l_objToStore = l_objPayment as RefundPayment;
        l_res += l_objToStore == null
          ? new Result(1, ResultSeverity.Error, "Refund payment of an unknown kind in Refund.Insert().")
          : l_objToStore.Insert(RefundKey, l_hsTakenOff);
      }
      foreach (IRefundApproval l_objApproval in m_objRefundApprovals)
      {
        BillingData.Insert("RefundApprovals", "RefundApprovalKey", "RefundKey", RefundKey, "Status", l_objApproval.Status,
          "SubmissionDateTime", l_objApproval.SubmissionDateTime, "SubmittedBy", l_objApproval.SubmittedBy.EmployeeID,
          "SubmissionComments", l_objApproval.SubmissionComments.Text);
      }
      return l_res;
    }
  }

  /// <summary>
  /// A payment of a refund: to a mailing address, a bank account or an escrow account.
  /// </summary>
  public class RefundPayment : BusinessComponent, IRefundPayment
  {
    private string m_sAddressLine1 = NullDefault.StringDefault;
    private string m_sAddressLine2 = NullDefault.StringDefault;
    private string m_sCity = NullDefault.StringDefault;
    private string m_sState = NullDefault.StringDefault;
    private string m_sZIP = NullDefault.StringDefault;
    private string m_sCountry = NullDefault.StringDefault;
    private string m_sRefundCheckIssuedTo = NullDefault.StringDefault;
    private readonly PaymentContact m_objContact = new PaymentContact();
    private readonly PaymentBankAccount m_objBankAccount = new PaymentBankAccount();
    private readonly PaymentEscrowAccount m_objEscrowAccount = new PaymentEscrowAccount();
    private readonly RefundItemCollection m_objRefundItems = new RefundItemCollection();

    #region Properties

    public string AddressLine1 { get { return m_sAddressLine1; } set { m_sAddressLine1 = value ?? NullDefault.StringDefault; } }
    public string AddressLine2 { get { return m_sAddressLine2; } set { m_sAddressLine2 = value ?? NullDefault.StringDefault; } }
    public string City { get { return m_sCity; } set { m_sCity = value ?? NullDefault.StringDefault; } }
    public string State { get { return m_sState; } set { m_sState = value ?? NullDefault.StringDefault; } }
    public string ZIP { get { return m_sZIP; } set { m_sZIP = value ?? NullDefault.StringDefault; } }
    public string Country { get { return m_sCountry; } set { m_sCountry = value ?? NullDefault.StringDefault; } }
    public string RefundCheckIssuedTo { get { return m_sRefundCheckIssuedTo; } set { m_sRefundCheckIssuedTo = value ?? NullDefault.StringDefault; } }
    public PaymentContact Contact { get { return m_objContact; } }
    public PaymentBankAccount BankAccount { get { return m_objBankAccount; } }
    public PaymentEscrowAccount EscrowAccount { get { return m_objEscrowAccount; } }
    public RefundItemCollection RefundItems { get { return m_objRefundItems; } }
    public DateTime RefundCheckIssuedDateTime { get; set; }
    public RefundMethod PaymentMethod { get; set; }
    public decimal PayAmount { get; set; }
    public int RefundPaymentKey { get; set; }

    #endregion

    public RefundPayment()
    {
      PaymentMethod = RefundMethod.MailingAddress;
      RefundPaymentKey = 1;
    }

    /// <summary>Copies address, contact, bank and escrow keys, payee and method; not the items nor the amount.</summary>
    public Result CopyFrom(IRefundPayment p_objPayment)
    {
      if (p_objPayment == null) return new Result(1, ResultSeverity.Error, "Null payment in RefundPayment.CopyFrom().");
      AddressLine1 = p_objPayment.AddressLine1;
      AddressLine2 = p_objPayment.AddressLine2;
      City = p_objPayment.City;
      State = p_objPayment.State;
      ZIP = p_objPayment.ZIP;
      Country = p_objPayment.Country;
      m_objContact.ContactKey = p_objPayment.Contact.ContactKey;
      m_objBankAccount.IdentityBankingKey = p_objPayment.BankAccount.IdentityBankingKey;
      m_objEscrowAccount.EscrowAccountKey = p_objPayment.EscrowAccount.EscrowAccountKey;
      RefundCheckIssuedTo = p_objPayment.RefundCheckIssuedTo;
      RefundCheckIssuedDateTime = p_objPayment.RefundCheckIssuedDateTime;
      PaymentMethod = p_objPayment.PaymentMethod;
      return Result.Success;
    }

    /// <summary>Stores the payment and its items; RefundPaymentKey becomes the stored key.</summary>
    internal Result Insert(int p_iRefundKey, HashSet<IRefundItem> p_hsTakenOff)
    {
      Result l_res = Result.Success;
      RefundPaymentKey = BillingData.Insert("RefundPayments", "RefundPaymentKey", "RefundKey", p_iRefundKey,
        "PaymentMethod", PaymentMethod, "PayAmount", PayAmount, "RefundCheckIssuedTo", m_sRefundCheckIssuedTo,
        "RefundCheckIssuedDateTime", RefundCheckIssuedDateTime, "ContactKey", m_objContact.ContactKey,
        "IdentityBankingKey", m_objBankAccount.IdentityBankingKey, "EscrowAccountKey", m_objEscrowAccount.EscrowAccountKey,
        "AddressLine1", m_sAddressLine1, "AddressLine2", m_sAddressLine2, "City", m_sCity, "State", m_sState, "ZIP", m_sZIP, "Country", m_sCountry);
      foreach (IRefundItem l_objItem in m_objRefundItems)
      {
        l_res += RefundItem.Insert(l_objItem, p_iRefundKey, RefundPaymentKey, p_hsTakenOff);
      }
      return l_res;
    }
  }

  /// <summary>
  /// One refunded credit: exactly one of its four keys is above 1; Amount is positive.
  /// </summary>
  public class RefundItem : BusinessComponent, IRefundItem
  {
    private readonly ItemAdjustment m_objAdjustment = new ItemAdjustment();
    private readonly ItemPayment m_objPayment = new ItemPayment();
    private readonly ItemDepositCharge m_objDepositCharge = new ItemDepositCharge();
    private readonly ItemDepositAdjustment m_objDepositAdjustment = new ItemDepositAdjustment();

    public ItemAdjustment Adjustment { get { return m_objAdjustment; } }
    public ItemPayment Payment { get { return m_objPayment; } }
    public ItemDepositCharge DepositCharge { get { return m_objDepositCharge; } }
    public ItemDepositAdjustment DepositAdjustment { get { return m_objDepositAdjustment; } }
    public decimal Amount { get; set; }

    /// <summary>
    /// Stores an item of a refund (payment key 1) or of a payment; the first time an item is met, its amount is taken off its credit.
    /// </summary>
    internal static Result Insert(IRefundItem p_objItem, int p_iRefundKey, int p_iRefundPaymentKey, HashSet<IRefundItem> p_hsTakenOff)
    {
      BillingData.Insert("RefundItems", "RefundItemKey", "RefundKey", p_iRefundKey, "RefundPaymentKey", p_iRefundPaymentKey,
        "AdjustmentKey", p_objItem.Adjustment.AdjustmentKey, "PaymentKey", p_objItem.Payment.PaymentKey,
        "DepositChargeKey", p_objItem.DepositCharge.DepositChargeKey, "DepositAdjustmentKey", p_objItem.DepositAdjustment.DepositAdjustmentKey,
        "Amount", p_objItem.Amount);
      if (p_hsTakenOff.Add(p_objItem))
      {
        decimal l_dAmount = Math.Abs(p_objItem.Amount);
        if (p_objItem.Adjustment.AdjustmentKey > 1)
          TakeOff("CreditAdjustments", "AdjustmentKey", p_objItem.Adjustment.AdjustmentKey, "AvailableAmount", l_dAmount);
        else if (p_objItem.Payment.PaymentKey > 1)
          TakeOff("Overpayments", "PayKey", p_objItem.Payment.PaymentKey, "AvailableAmount", l_dAmount);
        else if (p_objItem.DepositCharge.DepositChargeKey > 1)
          TakeOff("Deposits", "DepositChargeKey", p_objItem.DepositCharge.DepositChargeKey, "TransactionAmount", l_dAmount);
        else if (p_objItem.DepositAdjustment.DepositAdjustmentKey > 1)
          TakeOff("Deposits", "DepositAdjustmentKey", p_objItem.DepositAdjustment.DepositAdjustmentKey, "TransactionAmount", l_dAmount);
      }
      return Result.Success;
    }

    /// <summary>Adds the refunded amount to the negative amounts of the credit's rows, most negative first, up to 0.</summary>
    private static void TakeOff(string p_sTable, string p_sKeyColumn, int p_iKey, string p_sAmountColumn, decimal p_dAmount)
    {
      decimal l_dLeft = p_dAmount;
      foreach (DataRow l_drRow in Table(p_sTable).Select(p_sKeyColumn + " = " + p_iKey, p_sAmountColumn))
      {
        decimal l_dAvailable = BillingData.ToDecimal(l_drRow[p_sAmountColumn]);
        if (l_dLeft <= 0m || l_dAvailable >= 0m) continue;
        decimal l_dTaken = Math.Min(l_dLeft, -l_dAvailable);
        l_drRow[p_sAmountColumn] = l_dAvailable + l_dTaken;
        l_dLeft -= l_dTaken;
      }
    }
  }

  /// <summary>
  /// A request for approval of a refund, and the check of whether one is needed.
  /// </summary>
  public class RefundApproval : BusinessComponent, IRefundApproval
  {
    private readonly Employee m_objSubmittedBy = new Employee();
    private readonly ApprovalComments m_objComments = new ApprovalComments();

    public ApprovalStatus Status { get; set; }
    public DateTime SubmissionDateTime { get; set; }
    public Employee SubmittedBy { get { return m_objSubmittedBy; } }
    public ApprovalComments SubmissionComments { get { return m_objComments; } }

    public RefundApproval()
    {
      Status = ApprovalStatus.Pending;
    }

    /// <summary>
    /// For a refund of p_dAmount in a family: the family's line-item setup, whether an approval level covers the amount,
    /// whether the signed-in employee's own limit does, and the lowest level that does.
    /// Fails with 8985989 (no line-item setup), 8985990 (no bill type) or 2473970 (no approval levels).
    /// </summary>
    public Result CheckApproval(BillingFamily p_eFamily, decimal p_dAmount, ref int p_iLineItemSetupKey, ref bool p_bApproved,
      ref bool p_bAmountExists, ref string p_sApprovalLevel, ref IRefund p_objRefund)
    {
      Result l_res = Result.Success;
      string l_sFamilyFilter = "BillingFamily = " + (int)p_eFamily;
      DataRow[] l_drSetups = Table("RefundLineItemSetups").Select(l_sFamilyFilter, "LineItemSetupKey");
      DataRow[] l_drLevels = Table("ApprovalLevels").Select(l_sFamilyFilter, "Amount");

      if (l_drSetups.Length == 0)
      {
        l_res += new Result(8985989, ResultSeverity.Error, "No refund line-item setup for " + p_eFamily + ".");
      }
      else if (Table("BillTypes").Select(l_sFamilyFilter).Length == 0)
      {
        l_res += new Result(8985990, ResultSeverity.Error, "No bill type for " + p_eFamily + ".");
      }
      else if (l_drLevels.Length == 0)
      {
        l_res += new Result(2473970, ResultSeverity.Error, "No approval levels for " + p_eFamily + ".");
      }

      if (l_res.IsSuccess)
      {
        IAccessUser l_objUser = User ?? ServerApplication.CurrentUser;
        p_iLineItemSetupKey = Converter.CastToInt(l_drSetups[0]["LineItemSetupKey"]);
        p_bApproved = l_objUser != null && l_objUser.Employee.ApprovalLimit >= p_dAmount;
        p_bAmountExists = false;
        p_sApprovalLevel = NullDefault.StringDefault;
        foreach (DataRow l_drLevel in l_drLevels)
        {
          if (BillingData.ToDecimal(l_drLevel["Amount"]) >= p_dAmount)
          {
            p_bAmountExists = true;
            p_sApprovalLevel = Converter.CastToString(l_drLevel["Name"]);
            break;
          }
        }
      }
      return l_res;
    }
  }

  #endregion

  #region Bill, feature switches

  /// <summary>
  /// The current (latest) bill of an account.
  /// </summary>
  public class Bill : BusinessComponent, IBill
  {
    private readonly Account m_objAccount = new Account();
    private readonly BillType m_objBillType = new BillType();

    public IAccount Account { get { return m_objAccount; } }
    public BillType BillType { get { return m_objBillType; } }

    /// <summary>1 until a bill is loaded.</summary>
    public int BillKey { get; private set; }

    public Bill()
    {
      BillKey = 1;
    }

    /// <summary>Loads the account's latest bill and its type; none is NoDataFound with BillKey 1.</summary>
    public Result LoadCurrentBill()
    {
      BillKey = 1;
      m_objBillType.BillTypeKey = 1;
      m_objBillType.BillingFamily = BillingFamily.None;
      DataRow[] l_drBills = Table("Bills").Select("AccountKey = " + m_objAccount.AccountKey, "BillDate DESC, BillKey DESC");
      if (l_drBills.Length == 0) return Result.NoDataFound;

      BillKey = Converter.CastToInt(l_drBills[0]["BillKey"]);
      m_objBillType.BillTypeKey = Converter.CastToInt(l_drBills[0]["BillTypeKey"]);
      DataRow l_drType = FindRow("BillTypes", "BillTypeKey", m_objBillType.BillTypeKey);
      if (l_drType != null) m_objBillType.BillingFamily = (BillingFamily)Converter.CastToInt(l_drType["BillingFamily"]);
      return Result.Success;
    }
  }

  /// <summary>
  /// The feature switches of billing.
  /// </summary>
  public class FeatureSwitchesCollection : BusinessComponent, IFeatureSwitchesCollection
  {
    public bool IsActivated(BillingFeatureSwitches p_eSwitch)
    {
      DataRow l_drSwitch = FindRow("FeatureSwitches", "Name", p_eSwitch.ToString());
      return l_drSwitch != null && Convert.ToBoolean(l_drSwitch["Activated"]);
    }
  }

  #endregion

  #region Refund credits run

  /// <summary>
  /// The settings of a refund credits run (the calendar task): run type and the five account codes.
  /// </summary>
  public class RefundCreditsRun : BusinessComponent, IRefundCreditsRun
  {
    private readonly AccountGroup m_objAccountGroup = new AccountGroup();
    private readonly SubGroup m_objSubGroup = new SubGroup();
    private readonly Cycle m_objCycle = new Cycle();
    private readonly Area m_objArea = new Area();
    private readonly Class m_objClass = new Class();

    public RefundCreditsRun()
    {
      RefundCreditsRunType = RefundCreditsRunType.Extract;
    }

    public RefundCreditsRunType RefundCreditsRunType { get; set; }
    public IAccountGroup AccountGroup { get { return m_objAccountGroup; } }
    public ISubGroup AccountSubGroup { get { return m_objSubGroup; } }
    public ICycle BillingCycle { get { return m_objCycle; } }
    public IArea AccountsArea { get { return m_objArea; } }
    public IClass AccountClass { get { return m_objClass; } }
  }

  public class AccountGroup : CodeTable, IAccountGroup { public AccountGroup() : base("AccountGroups") { } }
  public class SubGroup : CodeTable, ISubGroup { public SubGroup() : base("SubGroups") { } }
  public class Cycle : CodeTable, ICycle { public Cycle() : base("Cycles") { } }
  public class Area : CodeTable, IArea { public Area() : base("Areas") { } }
  public class Class : CodeTable, IClass { public Class() : base("Classes") { } }

  /// <summary>
  /// The condition of a refund credits run task, kept as XML in the task's TaskConfig.
  /// </summary>
  public class RefundCreditsRunTaskCondition
  {
    private string m_sGroup = NullDefault.StringDefault;
    private string m_sSubGroup = NullDefault.StringDefault;
    private string m_sBillingCycle = NullDefault.StringDefault;
    private string m_sAccountArea = NullDefault.StringDefault;
    private string m_sAccountClass = NullDefault.StringDefault;

    public int RefundCreditRunType { get; set; }
    public double CreditExceeding { get; set; }
    public string Group { get { return m_sGroup; } set { m_sGroup = value ?? NullDefault.StringDefault; } }
    public string SubGroup { get { return m_sSubGroup; } set { m_sSubGroup = value ?? NullDefault.StringDefault; } }
    public string BillingCycle { get { return m_sBillingCycle; } set { m_sBillingCycle = value ?? NullDefault.StringDefault; } }
    public string AccountArea { get { return m_sAccountArea; } set { m_sAccountArea = value ?? NullDefault.StringDefault; } }
    public string AccountClass { get { return m_sAccountClass; } set { m_sAccountClass = value ?? NullDefault.StringDefault; } }
    public int RefundCreditRunKey { get; set; }
    public bool IsProcessing { get; set; }

    public RefundCreditsRunTaskCondition()
    {
      RefundCreditRunKey = 1;
    }
  }

  #endregion
}
