// Stand-in for the Welririx application server (not the product's code): the billing code tables (reasons, priorities, groups, ...).
using System;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing.BillingCommonApplet
{
  /// <summary>
  /// A row of a code table (Code, Description), picked by its code. Codes match ignoring case.
  /// </summary>
  public abstract class CodeTable : BusinessComponent
  {
    #region Constants, Variables and Properties

    /// <summary>The failure of Load when the typed code fits several rows: the caller opens a search.</summary>
    public const long SEVERALMATCHESCode = 2016;

    private readonly string m_sTable;
    private string m_sCode = NullDefault.StringDefault;
    private DataRow m_drRow;

    protected CodeTable(string p_sTable)
    {
      m_sTable = p_sTable;
    }

    /// <summary>The table the codes come from.</summary>
    public string TableName
    {
      get { return m_sTable; }
    }

    public string Code
    {
      get { return m_sCode; }
      set { m_sCode = (value ?? NullDefault.StringDefault).Trim(); m_drRow = null; }
    }

    /// <summary>The description of the loaded code ("" until loaded).</summary>
    public string Description
    {
      get { return m_drRow == null ? NullDefault.StringDefault : Converter.CastToString(m_drRow["Description"]); }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Loads the code typed: an exact code, or else the one row whose code starts so ('*' is a wildcard).
    /// Several such rows fail with 2016; none is NoDataFound.
    /// </summary>
    public Result Load()
    {
      Result l_res = Result.Success;
      m_drRow = FindExact(m_sCode);
      if (m_drRow == null && m_sCode.Length == 0)
      {
        l_res += Result.NoDataFound;
      }
      else if (m_drRow == null)
      {
        List<DataRow> l_lstRows = FindLike(m_sCode);
        if (l_lstRows.Count == 1)
        {
          m_drRow = l_lstRows[0];
        }
        else if (l_lstRows.Count > 1)
        {
          l_res += new Result(SEVERALMATCHESCode, ResultSeverity.Error, "Several codes of " + m_sTable + " start with '" + m_sCode + "'.");
        }
        else
        {
          l_res += Result.NoDataFound;
        }
      }
      if (m_drRow != null) m_sCode = Converter.CastToString(m_drRow["Code"]);
      return l_res;
    }

    /// <summary>
    /// Loads the exact code; NoDataFound when there is none.
    /// </summary>
    public Result LoadByKey()
    {
      m_drRow = FindExact(m_sCode);
      if (m_drRow == null) return Result.NoDataFound;
      m_sCode = Converter.CastToString(m_drRow["Code"]);
      return Result.Success;
    }

    public Result Clear()
    {
      m_sCode = NullDefault.StringDefault;
      m_drRow = null;
      return Result.Success;
    }

    /// <summary>
    /// The rows (Code, Description) whose code starts with p_sCode ('*' is a wildcard; all rows when empty), by code.
    /// </summary>
    public DataTable Search(string p_sCode)
    {
      DataTable l_dtResult = new DataTable(m_sTable);
      l_dtResult.Columns.Add("Code", typeof(string));
      l_dtResult.Columns.Add("Description", typeof(string));
      foreach (DataRow l_drRow in FindLike(p_sCode))
      {
        l_dtResult.Rows.Add(l_drRow["Code"], Converter.CastToString(l_drRow["Description"]));
      }
      l_dtResult.AcceptChanges();
      return l_dtResult;
    }

    private DataRow FindExact(string p_sCode)
    {
      if (p_sCode.Length == 0) return null;
      foreach (DataRow l_drRow in Table(m_sTable).Select("", "Code"))
      {
        if (string.Equals(Converter.CastToString(l_drRow["Code"]), p_sCode, StringComparison.OrdinalIgnoreCase)) return l_drRow;
      }
      return null;
    }

    private List<DataRow> FindLike(string p_sCode)
    {
      List<DataRow> l_lstRows = new List<DataRow>();
      foreach (DataRow l_drRow in Table(m_sTable).Select("", "Code"))
      {
        if (IDOperativeByCommonID.IsLike(Converter.CastToString(l_drRow["Code"]), p_sCode)) l_lstRows.Add(l_drRow);
      }
      return l_lstRows;
    }

    #endregion
  }
}
