// Stand-in for the Welririx application server (not the product's code): the base of the business components.
using System.Data;
using Welririx.Core.AccessControl;
using Welririx.Core.TransactionServer;

namespace Welririx.Core.Business
{
  /// <summary>
  /// A business component working on the in-memory store.
  /// </summary>
  public abstract class BusinessComponent
  {
    public IAccessUser User { get; set; }

    protected internal static DataTable Table(string p_sTable)
    {
      return Store.Current.Data.Tables[p_sTable];
    }

    /// <summary>The first row of the table whose column equals the value, or null.</summary>
    protected static DataRow FindRow(string p_sTable, string p_sColumn, object p_oValue)
    {
      foreach (DataRow l_drRow in Table(p_sTable).Rows)
      {
        if (l_drRow.RowState != DataRowState.Deleted && Converter.CastToString(l_drRow[p_sColumn]) == Converter.CastToString(p_oValue)) return l_drRow;
      }
      return null;
    }
  }
}
