// Stand-in for the Welririx application server (not the product's code): the resources components (contacts, identities, bank and escrow accounts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.TransactionServer;

namespace Welririx.Resources
{
  #region Interfaces

  public interface IContact
  {
    int ContactKey { get; set; }
    IContactIdentity Identity { get; }
    string AddressLine1 { get; set; }
    string AddressLine2 { get; set; }
    string City { get; set; }
    string State { get; set; }
    string PostalCode { get; set; }
    Result LoadByKey();
  }

  public interface IContactIdentity
  {
    int IdentityKey { get; set; }
    string FirstName { get; }
    string LastName { get; }
    string MiddleName { get; }
    IdentityBankingCollection BankingInfo { get; }
    Result LoadByKey();
  }

  public interface IIdentityBanking
  {
    int IdentityBankingKey { get; }
    string Bank { get; }
    string BankAccountNumber { get; }
  }

  public interface IEscrowAccount
  {
    int EscrowAccountKey { get; }
    string AccountNumber { get; }
  }

  public interface IEscrowAccountCollection : IEnumerable<IEscrowAccount>
  {
    int AccountHolder { get; set; }
    int Count { get; }
    Result Load();
  }

  public interface IContactCollection
  {
    Result Load(DBOperativeCollection p_objCriteria);
  }

  #endregion

  #region Contact and identity

  /// <summary>
  /// A contact: an address of an identity.
  /// </summary>
  public class Contact : BusinessComponent, IContact
  {
    private int m_iContactKey = 1;
    private string m_sAddressLine1 = NullDefault.StringDefault;
    private string m_sAddressLine2 = NullDefault.StringDefault;
    private string m_sCity = NullDefault.StringDefault;
    private string m_sState = NullDefault.StringDefault;
    private string m_sPostalCode = NullDefault.StringDefault;
    private readonly ContactIdentity m_objIdentity = new ContactIdentity();

    public int ContactKey { get { return m_iContactKey; } set { m_iContactKey = value; } }
    public IContactIdentity Identity { get { return m_objIdentity; } }
    public string AddressLine1 { get { return m_sAddressLine1; } set { m_sAddressLine1 = value ?? NullDefault.StringDefault; } }
    public string AddressLine2 { get { return m_sAddressLine2; } set { m_sAddressLine2 = value ?? NullDefault.StringDefault; } }
    public string City { get { return m_sCity; } set { m_sCity = value ?? NullDefault.StringDefault; } }
    public string State { get { return m_sState; } set { m_sState = value ?? NullDefault.StringDefault; } }
    public string PostalCode { get { return m_sPostalCode; } set { m_sPostalCode = value ?? NullDefault.StringDefault; } }

    /// <summary>Loads the contact of ContactKey with its identity and that identity's bank accounts.</summary>
    public Result LoadByKey()
    {
      Result l_res = Result.Success;
      DataRow l_drContact = FindRow("Contacts", "ContactKey", m_iContactKey);
      if (l_drContact == null)
      {
        l_res += Result.NoDataFound;
        m_objIdentity.IdentityKey = 1;
        m_objIdentity.LoadByKey();
      }
      else
      {
        AddressLine1 = Converter.CastToString(l_drContact["AddressLine1"]);
        AddressLine2 = Converter.CastToString(l_drContact["AddressLine2"]);
        City = Converter.CastToString(l_drContact["City"]);
        State = Converter.CastToString(l_drContact["State"]);
        PostalCode = Converter.CastToString(l_drContact["PostalCode"]);
        m_objIdentity.IdentityKey = Converter.CastToInt(l_drContact["IdentityKey"]);
        m_objIdentity.LoadByKey();
      }
      return l_res;
    }
  }

  /// <summary>
  /// A person (or company) behind contacts: names and bank accounts.
  /// </summary>
  public class ContactIdentity : BusinessComponent, IContactIdentity
  {
    private int m_iIdentityKey = 1;
    private DataRow m_drIdentity;
    private readonly IdentityBankingCollection m_objBankingInfo = new IdentityBankingCollection();

    public int IdentityKey { get { return m_iIdentityKey; } set { m_iIdentityKey = value; m_drIdentity = null; } }
    public string FirstName { get { return Name("FirstName"); } }
    public string LastName { get { return Name("LastName"); } }
    public string MiddleName { get { return Name("MiddleName"); } }

    /// <summary>The bank accounts of the loaded identity.</summary>
    public IdentityBankingCollection BankingInfo { get { return m_objBankingInfo; } }

    public Result LoadByKey()
    {
      m_drIdentity = FindRow("Identities", "IdentityKey", m_iIdentityKey);
      m_objBankingInfo.Load(m_drIdentity == null ? 1 : m_iIdentityKey);
      return m_drIdentity == null ? Result.NoDataFound : Result.Success;
    }

    private string Name(string p_sColumn)
    {
      return m_drIdentity == null ? NullDefault.StringDefault : Converter.CastToString(m_drIdentity[p_sColumn]);
    }
  }

  /// <summary>A bank account of an identity (ACH refunds).</summary>
  public class IdentityBanking : IIdentityBanking
  {
    public int IdentityBankingKey { get; internal set; }
    public string Bank { get; internal set; }
    public string BankAccountNumber { get; internal set; }
  }

  /// <summary>The bank accounts of an identity.</summary>
  public class IdentityBankingCollection : IEnumerable<IIdentityBanking>
  {
    private readonly List<IIdentityBanking> m_lstAccounts = new List<IIdentityBanking>();

    public int Count { get { return m_lstAccounts.Count; } }

    internal void Load(int p_iIdentityKey)
    {
      m_lstAccounts.Clear();
      foreach (DataRow l_drRow in Store.Current.Data.Tables["IdentityBanking"].Select("IdentityKey = " + p_iIdentityKey, "IdentityBankingKey"))
      {
        m_lstAccounts.Add(new IdentityBanking
        {
          IdentityBankingKey = Converter.CastToInt(l_drRow["IdentityBankingKey"]),
          Bank = Converter.CastToString(l_drRow["Bank"]),
          BankAccountNumber = Converter.CastToString(l_drRow["BankAccountNumber"])
        });
      }
    }

    public IEnumerator<IIdentityBanking> GetEnumerator() { return m_lstAccounts.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  #endregion

  #region Escrow accounts

  /// <summary>An escrow account held by a contact.</summary>
  public class EscrowAccount : IEscrowAccount
  {
    public int EscrowAccountKey { get; internal set; }
    public string AccountNumber { get; internal set; }
  }

  /// <summary>
  /// The escrow accounts whose holder is a contact.
  /// </summary>
  public class EscrowAccountCollection : BusinessComponent, IEscrowAccountCollection
  {
    private readonly List<IEscrowAccount> m_lstAccounts = new List<IEscrowAccount>();

    /// <summary>The contact key of the holder.</summary>
    public int AccountHolder { get; set; }
    public int Count { get { return m_lstAccounts.Count; } }

    public Result Load()
    {
      m_lstAccounts.Clear();
      foreach (DataRow l_drRow in Table("EscrowAccounts").Select("AccountHolder = " + AccountHolder, "EscrowAccountKey"))
      {
        m_lstAccounts.Add(new EscrowAccount
        {
          EscrowAccountKey = Converter.CastToInt(l_drRow["EscrowAccountKey"]),
          AccountNumber = Converter.CastToString(l_drRow["AccountNumber"])
        });
      }
      return Result.Success;
    }

    public IEnumerator<IEscrowAccount> GetEnumerator() { return m_lstAccounts.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  #endregion

  #region Contact search

  /// <summary>
  /// The contacts (joined with their identities) that meet a query; a grid binds to the result.
  /// </summary>
  public class ContactCollection : BusinessComponent, IContactCollection, IListSource
  {
    private const string m_IDENTITYPREFIX = "Contact.Identity.";
    private const string m_CONTACTPREFIX = "Contact.";
    private static readonly string[] m_sRESULTCOLUMNS =
      { "ContactKey", "IdentityKey", "LastName", "FirstName", "MiddleName", "ContactType", "AddressLine1", "AddressLine2", "City", "State", "Zip", "Country", "DayPhone" };

    private DataTable m_dtResult = NewResult();

    /// <summary>The contacts found by the last Load.</summary>
    public DataTable Found { get { return m_dtResult; } }

    /// <summary>
    /// Loads the contacts meeting every criterion; a common id "Contact.X" is the contact's column X,
    /// "Contact.Identity.X" its identity's.
    /// </summary>
    public Result Load(DBOperativeCollection p_objCriteria)
    {
      Result l_res = Result.Success;
      DataTable l_dtResult = NewResult();
      try
      {
        foreach (DataRow l_drContact in Table("Contacts").Select("", "ContactKey"))
        {
          DataRow l_drIdentity = FindRow("Identities", "IdentityKey", l_drContact["IdentityKey"]);
          Func<string, object> l_fnValueOf = p_sCommonID => ValueOf(l_drContact, l_drIdentity, p_sCommonID);
          if (p_objCriteria == null || p_objCriteria.Matches(l_fnValueOf))
          {
            l_dtResult.Rows.Add(l_drContact["ContactKey"], l_drContact["IdentityKey"],
              Name(l_drIdentity, "LastName"), Name(l_drIdentity, "FirstName"), Name(l_drIdentity, "MiddleName"), l_drContact["ContactType"], l_drContact["AddressLine1"],
              l_drContact["AddressLine2"], l_drContact["City"], l_drContact["State"], l_drContact["PostalCode"], l_drContact["Country"], l_drContact["DayPhone"]);
          }
        }
      }
      catch (ArgumentException l_oException)
      {
        l_res += new Result(1, ResultSeverity.Error, "Contact search failed in ContactCollection.Load().", l_oException);
      }
      if (l_res.IsSuccess)
      {
        l_dtResult.DefaultView.Sort = "LastName, FirstName, ContactKey";
        m_dtResult = l_dtResult.DefaultView.ToTable();
        m_dtResult.AcceptChanges();
      }
      return l_res;
    }

    bool IListSource.ContainsListCollection
    {
      get { return false; }
    }

    IList IListSource.GetList()
    {
      return m_dtResult.DefaultView;
    }

    /// <summary>The value of a common id for one contact and its identity; an unknown id is an ArgumentException.</summary>
    private static object ValueOf(DataRow p_drContact, DataRow p_drIdentity, string p_sCommonID)
    {
      if (p_sCommonID.StartsWith(m_IDENTITYPREFIX, StringComparison.OrdinalIgnoreCase))
      {
        string l_sColumn = p_sCommonID.Substring(m_IDENTITYPREFIX.Length);
        if (!Table("Identities").Columns.Contains(l_sColumn)) throw new ArgumentException("Unknown common id " + p_sCommonID);
        return p_drIdentity == null ? DBNull.Value : p_drIdentity[l_sColumn];
      }
      if (p_sCommonID.StartsWith(m_CONTACTPREFIX, StringComparison.OrdinalIgnoreCase)
        && Table("Contacts").Columns.Contains(p_sCommonID.Substring(m_CONTACTPREFIX.Length)))
      {
        return p_drContact[p_sCommonID.Substring(m_CONTACTPREFIX.Length)];
      }
      throw new ArgumentException("Unknown common id " + p_sCommonID);
    }

    private static string Name(DataRow p_drIdentity, string p_sColumn)
    {
      return p_drIdentity == null ? NullDefault.StringDefault : Converter.CastToString(p_drIdentity[p_sColumn]);
    }

    private static DataTable NewResult()
    {
      DataTable l_dtResult = new DataTable("Contacts");
      foreach (string l_sColumn in m_sRESULTCOLUMNS)
      {
        l_dtResult.Columns.Add(l_sColumn, l_sColumn.EndsWith("Key") ? typeof(int) : typeof(string));
      }
      return l_dtResult;
    }
  }

  #endregion
}
