// Stand-in for the Welririx application server (not the product's code): the in-memory store of the business components.
using System;
using System.Data;
using System.IO;
using Welririx.Core;

namespace Welririx.Core.TransactionServer
{
  /// <summary>
  /// The server's data: one DataSet, one table a kind, loaded from an XML file.
  /// </summary>
  public class Store
  {
    #region Schema

    private const string m_DATASETNAME = "WelririxStore";

    /// <summary>
    /// Every table: "Table: Column type[=default], ...". Types: int, string, bool, decimal, date.
    /// A column without a default may hold DBNull (escrow data, expiry dates).
    /// </summary>
    private static readonly string[] m_sSchema =
    {
      "Accounts: AccountKey int, AccountNumber string, CreditFlag bool=false, ContactKey int=1",
      "CreditAdjustments: AdjustmentKey int, AccountKey int, BillingFamily int=0, AvailableAmount decimal=0, LineItemSetup string=",
      "Overpayments: PayKey int, AccountKey int, BillingFamily int=0, BillTypeKey int=1, AvailableAmount decimal=0, EscrowTransactionNumber int,"
        + " EscrowAccountNumber string, EscrowAccountKey int=1, BatchNo string=, TraceNo string=",
      "Deposits: DepositChargeKey int=1, DepositAdjustmentKey int=1, AccountKey int, BillingFamily int=0, TransactionAmount decimal=0,"
        + " EscrowTransactionNumber int, EscrowAccountNumber string, EscrowAccountKey int=1, LineItemSetup string=",
      "Bills: BillKey int, AccountKey int, BillTypeKey int=1, BillDate date",
      "BillTypes: BillTypeKey int, BillingFamily int=0, Description string=",
      "Employees: EmployeeID string, Name string=, ApprovalLimit decimal=0",
      "RefundReasons: Code string, Description string=",
      "RefundPriorities: Code string, Description string=",
      "AccountGroups: Code string, Description string=",
      "SubGroups: Code string, Description string=",
      "Cycles: Code string, Description string=",
      "Areas: Code string, Description string=",
      "Classes: Code string, Description string=",
      "RefundLineItemSetups: LineItemSetupKey int, BillingFamily int=0, Description string=",
      "ApprovalLevels: BillingFamily int=0, Name string=, Amount decimal=0",
      "Contacts: ContactKey int, IdentityKey int=1, ContactType string=, AddressLine1 string=, AddressLine2 string=, City string=, State string=,"
        + " PostalCode string=, Country string=, DayPhone string=, ExpireDate date",
      "Identities: IdentityKey int, LastName string=, FirstName string=, MiddleName string=, ExpireDate date",
      "IdentityBanking: IdentityBankingKey int, IdentityKey int=1, Bank string=, BankAccountNumber string=",
      "EscrowAccounts: EscrowAccountKey int, AccountHolder int=1, AccountNumber string=",
      "FeatureSwitches: Name string, Activated bool=false",
      "TaskTypes: Moniker string, DefaultTaskConfig string=",
      "Tasks: TaskKey int, Moniker string=, TaskConfig string=",
      "Refunds: RefundKey int, AccountKey int=1, ContactKey int=1, Status int=0, StatusBy string=, StatusDateTime date, RefundedBy string=,"
        + " RefundedDateTime date, RefundAmount decimal=0, ReasonCode string=, PriorityCode string=, LineItemSetupKey int=1, Comments string=",
      "RefundItems: RefundItemKey int, RefundKey int, RefundPaymentKey int=1, AdjustmentKey int=1, PaymentKey int=1, DepositChargeKey int=1,"
        + " DepositAdjustmentKey int=1, Amount decimal=0",
      "RefundPayments: RefundPaymentKey int, RefundKey int, PaymentMethod int=0, PayAmount decimal=0, RefundCheckIssuedTo string=,"
        + " RefundCheckIssuedDateTime date, ContactKey int=1, IdentityBankingKey int=1, EscrowAccountKey int=1, AddressLine1 string=,"
        + " AddressLine2 string=, City string=, State string=, ZIP string=, Country string=",
      "RefundApprovals: RefundApprovalKey int, RefundKey int, Status int=0, SubmissionDateTime date, SubmittedBy string=, SubmissionComments string="
    };

    #endregion

    #region Properties

    private readonly DataSet m_dsData;

    private Store()
    {
      m_dsData = new DataSet(m_DATASETNAME);
      foreach (string l_sTable in m_sSchema)
      {
        m_dsData.Tables.Add(NewTable(l_sTable));
      }
    }

    /// <summary>The store the components work on.</summary>
    public static Store Current { get; set; }

    public DataSet Data
    {
      get { return m_dsData; }
    }

    /// <summary>The sample store beside the server: data/sample.xml.</summary>
    public static string SampleFile
    {
      get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "sample.xml"); }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Builds the tables and reads the rows of the file (its own schema, if any, is ignored);
    /// a value the file leaves out takes its column's default.
    /// </summary>
    public static Store Load(string p_sFile)
    {
      Store l_objStore = new Store();
      l_objStore.m_dsData.ReadXml(p_sFile, XmlReadMode.IgnoreSchema);
      foreach (DataTable l_dtTable in l_objStore.m_dsData.Tables)
      {
        foreach (DataColumn l_dcColumn in l_dtTable.Columns)
        {
          if (l_dcColumn.DefaultValue is DBNull) continue;
          foreach (DataRow l_drRow in l_dtTable.Rows)
          {
            if (l_drRow.IsNull(l_dcColumn)) l_drRow[l_dcColumn] = l_dcColumn.DefaultValue;
          }
        }
      }
      l_objStore.m_dsData.AcceptChanges();
      return l_objStore;
    }

    /// <summary>
    /// The next free key of a table: the highest + 1, at least 2 (1 means none).
    /// </summary>
    public int NextKey(string p_sTable, string p_sKeyColumn)
    {
      int l_iKey = 1;
      foreach (DataRow l_drRow in m_dsData.Tables[p_sTable].Rows)
      {
        if (l_drRow.RowState != DataRowState.Deleted) l_iKey = Math.Max(l_iKey, Converter.CastToInt(l_drRow[p_sKeyColumn]));
      }
      return l_iKey + 1;
    }

    /// <summary>
    /// A table from one line of the schema.
    /// </summary>
    private static DataTable NewTable(string p_sSpec)
    {
      string[] l_sParts = p_sSpec.Split(new[] { ':' }, 2);
      DataTable l_dtTable = new DataTable(l_sParts[0].Trim());
      foreach (string l_sColumn in l_sParts[1].Split(','))
      {
        string[] l_sNameType = l_sColumn.Trim().Split(' ');
        string[] l_sTypeDefault = l_sNameType[1].Split(new[] { '=' }, 2);
        DataColumn l_dcColumn = new DataColumn(l_sNameType[0], ColumnType(l_sTypeDefault[0]));
        if (l_sTypeDefault.Length > 1)
        {
          l_dcColumn.DefaultValue = Convert.ChangeType(l_sTypeDefault[1], l_dcColumn.DataType, System.Globalization.CultureInfo.InvariantCulture);
        }
        l_dtTable.Columns.Add(l_dcColumn);
      }
      return l_dtTable;
    }

    private static Type ColumnType(string p_sType)
    {
      switch (p_sType)
      {
        case "int": return typeof(int);
        case "bool": return typeof(bool);
        case "decimal": return typeof(decimal);
        case "date": return typeof(DateTime);
        default: return typeof(string);
      }
    }

    #endregion
  }
}
