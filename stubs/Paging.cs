// Stand-in for the Welririx application server (not the product's code): the pager of long lists.
using System;
using System.Data;

namespace Welririx.Core.Data.Paging
{
  /// <summary>
  /// Tells that a pager has loaded another page.
  /// </summary>
  public class PagerEventArgs : EventArgs
  {
    public PagerEventArgs(object p_oPager)
    {
      Pager = p_oPager;
    }

    public object Pager { get; private set; }
  }

  /// <summary>
  /// A table that holds one page of the rows of its source at a time.
  /// </summary>
  public class DataTablePager : DataTable
  {
    private readonly DataTable m_dtSource;

    public DataTablePager(DataTable p_dtSource, int p_iPageSize)
    {
      m_dtSource = p_dtSource;
      PageSize = p_iPageSize;
      foreach (DataColumn l_dcColumn in p_dtSource.Columns)
      {
        Columns.Add(l_dcColumn.ColumnName, l_dcColumn.DataType);
      }
      LoadPage(0);
    }

    /// <summary>Raised after another page has been loaded.</summary>
    public event EventHandler<PagerEventArgs> AfterPage;

    public int PageSize { get; private set; }
    public int PageIndex { get; private set; }
    public int TotalRows { get { return m_dtSource.Rows.Count; } }
    public int PageCount { get { return Math.Max(1, (TotalRows + PageSize - 1) / PageSize); } }

    /// <summary>Loads page p_iPageIndex (from 0) and raises AfterPage.</summary>
    public void GoToPage(int p_iPageIndex)
    {
      LoadPage(Math.Max(0, Math.Min(p_iPageIndex, PageCount - 1)));
      if (AfterPage != null) AfterPage(this, new PagerEventArgs(this));
    }

    private void LoadPage(int p_iPageIndex)
    {
      PageIndex = p_iPageIndex;
      Rows.Clear();
      for (int l_iRow = p_iPageIndex * PageSize; l_iRow < TotalRows && l_iRow < (p_iPageIndex + 1) * PageSize; l_iRow++)
      {
        ImportRow(m_dtSource.Rows[l_iRow]);
      }
      AcceptChanges();
    }
  }
}
