// Stand-in for the Welririx web client (not the product's code): the server controls of the views, built on System.Web's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Data.Paging;

namespace Welririx.UI.Web.Controls
{
  #region Value controls

  /// <summary>
  /// A control whose value the applets read and set.
  /// </summary>
  public interface IValueControl
  {
    object Value { get; set; }
  }

  /// <summary>The base of the views' code-behinds.</summary>
  public class Page : System.Web.UI.Page
  {
  }

  public class GroupArea : Panel
  {
  }

  public class NavigationBar : Panel
  {
  }

  /// <summary>A line whose {0}, {1}, ... are the texts of its child labels.</summary>
  public class TextTemplate : Panel
  {
    public string Format { get; set; }
  }

  public class Label : System.Web.UI.WebControls.Label, IValueControl
  {
    /// <summary>The text is HTML.</summary>
    public bool SetInnerHtml { get; set; }

    public object Value
    {
      get { return Text ?? NullDefault.StringDefault; }
      set { Text = Converter.CastToString(value); }
    }
  }

  public class Button : System.Web.UI.WebControls.Button
  {
  }

  public class EditBox : TextBox, IValueControl
  {
    public enum TextFormats
    {
      Numeric,
      Currency
    }

    public object Value
    {
      get { return Text ?? NullDefault.StringDefault; }
      set { Text = Converter.CastToString(value); }
    }
  }

  /// <summary>A rich-text comments box.</summary>
  public class HTMLComments : TextBox, IValueControl
  {
    public object Value
    {
      get { return Text ?? NullDefault.StringDefault; }
      set { Text = Converter.CastToString(value); }
    }
  }

  public class DropDownBox : DropDownList, IValueControl
  {
    public object Value
    {
      get { return SelectedValue ?? NullDefault.StringDefault; }
      set
      {
        ListItem l_objItem = Items.FindByValue(Converter.CastToString(value));
        SelectedIndex = l_objItem == null ? -1 : Items.IndexOf(l_objItem);
      }
    }
  }

  /// <summary>A radio button added at run time; its rule is in Attributes["OnClick"].</summary>
  public class RadioButton : System.Web.UI.WebControls.RadioButton, IValueControl
  {
    public object Value
    {
      get { return Checked; }
      set { Checked = value is bool && (bool)value; }
    }
  }

  #endregion

  #region Tree

  public enum TreeCheckedState
  {
    Unchecked,
    Checked
  }

  /// <summary>A node of a tree, as a command carries it to the client.</summary>
  public class TreeNodeWeb
  {
    public TreeNodeWeb()
    {
    }

    public TreeNodeWeb(string p_sNodeId, string p_sDisplayText)
    {
      NodeId = p_sNodeId;
      DisplayText = p_sDisplayText;
    }

    public string NodeId { get; set; }
    public string DisplayText { get; set; }
    public string IconUrl { get; set; }
    public bool HasCheckBox { get; set; }
    public bool MightHaveChildren { get; set; }
    public TreeCheckedState CheckedState { get; set; }
    public string ParentId { get; set; }
  }

  /// <summary>What is checked in a tree.</summary>
  public class TreeSelectionState
  {
    public TreeSelectionState(StringCollection p_colCheckedNodeIds)
    {
      CheckedNodeIds = p_colCheckedNodeIds;
    }

    public StringCollection CheckedNodeIds { get; private set; }
  }

  /// <summary>A tree that starts with its node "Root"; nodes are added by commands.</summary>
  public class Tree : WebControl, IValueControl
  {
    public const string RootId = "Root";
    private readonly List<TreeNodeWeb> m_colNodes = new List<TreeNodeWeb> { new TreeNodeWeb(RootId, RootId) { MightHaveChildren = true } };

    public IList<TreeNodeWeb> Nodes
    {
      get { return m_colNodes; }
    }

    public TreeNodeWeb FindNode(string p_sNodeId)
    {
      return m_colNodes.Find(l_objNode => l_objNode.NodeId == p_sNodeId);
    }

    /// <summary>Adds a node under its parent, replacing a node of the same id.</summary>
    public Result AddNode(string p_sParentId, TreeNodeWeb p_objNode)
    {
      if (FindNode(p_sParentId) == null) return new Result(this, 2, ResultSeverity.Error, "Tree node " + p_sParentId + " not found.");
      p_objNode.ParentId = p_sParentId;
      int l_iIndex = m_colNodes.FindIndex(l_objNode => l_objNode.NodeId == p_objNode.NodeId);
      if (l_iIndex >= 0) m_colNodes[l_iIndex] = p_objNode;
      else m_colNodes.Add(p_objNode);
      return Result.Success;
    }

    public object Value
    {
      get
      {
        StringCollection l_colChecked = new StringCollection();
        foreach (TreeNodeWeb l_objNode in m_colNodes)
        {
          if (l_objNode.HasCheckBox && l_objNode.CheckedState == TreeCheckedState.Checked) l_colChecked.Add(l_objNode.NodeId);
        }
        return new TreeSelectionState(l_colChecked);
      }
      set { }
    }
  }

  #endregion

  #region Grid

  public enum DataType
  {
    INTEGER,
    DECIMAL,
    ACCOUNT
  }

  public enum GridColumnSortMethod
  {
    SortRowsByColumnValue
  }

  /// <summary>A column of a grid; its id names the data column unless DataField says otherwise.</summary>
  public class GridColumn
  {
    private string m_sDataField;

    public GridColumn(string p_sColumnId, string p_sCaption)
    {
      ID = p_sColumnId;
      Caption = p_sCaption;
    }

    public string ID { get; private set; }
    public string Caption { get; set; }
    public string DataField { get { return m_sDataField ?? ID; } set { m_sDataField = value; } }
    public DataType DataType { get; set; }
    public EditBox.TextFormats Format { get; set; }
    public bool HideAlways { get; set; }
    public string SortProviderAs { get; set; }
    public string Zoom { get; set; }
    public string ZoomColumn { get; set; }
    public int DecimalPlaces { get; set; }
    public GridColumnSortMethod SortMethod { get; set; }
  }

  /// <summary>A data grid: its columns, its rows (a table or a pager) and the rows selected.</summary>
  public class Grid : WebControl, IValueControl
  {
    private readonly List<GridColumn> m_colColumns = new List<GridColumn>();
    private readonly List<int> m_colSelected = new List<int>();

    public List<GridColumn> Columns { get { return m_colColumns; } }
    public bool MultiSelect { get; set; }
    public string KeyColumn { get; set; }
    public DataTable Data { get; private set; }
    public List<int> SelectedIndexes { get { return m_colSelected; } }

    public Result AddData(DataTable p_dtData)
    {
      Data = p_dtData;
      m_colSelected.Clear();
      return Result.Success;
    }

    public GridColumn FindColumn(string p_sColumnId)
    {
      return m_colColumns.Find(l_objColumn => l_objColumn.ID == p_sColumnId);
    }

    public object Value
    {
      get { return new GridState(this); }
      set { }
    }
  }

  /// <summary>A cell of a selected row.</summary>
  public class GridCell
  {
    public GridCell(object p_oValue)
    {
      Value = p_oValue;
    }

    public object Value { get; private set; }
  }

  /// <summary>The cells of a row, by grid column id or by the data's own column name.</summary>
  public class GridCellCollection
  {
    private readonly Grid m_objGrid;
    private readonly DataRow m_drRow;

    public GridCellCollection(Grid p_objGrid, DataRow p_drRow)
    {
      m_objGrid = p_objGrid;
      m_drRow = p_drRow;
    }

    public GridCell this[string p_sColumnId]
    {
      get
      {
        GridColumn l_objColumn = m_objGrid.FindColumn(p_sColumnId);
        return GetByInternalColumnID(l_objColumn == null ? p_sColumnId : l_objColumn.DataField);
      }
    }

    public GridCell GetByInternalColumnID(string p_sColumnName)
    {
      return new GridCell(m_drRow.Table.Columns.Contains(p_sColumnName) ? m_drRow[p_sColumnName] : null);
    }
  }

  public class GridRow
  {
    public GridRow(Grid p_objGrid, DataRow p_drRow)
    {
      Cells = new GridCellCollection(p_objGrid, p_drRow);
    }

    public GridCellCollection Cells { get; private set; }
  }

  /// <summary>The state of a grid as a post-back gives it: the selected rows with all their values.</summary>
  public class GridState
  {
    private readonly Grid m_objGrid;

    public GridState(Grid p_objGrid)
    {
      m_objGrid = p_objGrid;
    }

    public IList<GridRow> SelectedRows
    {
      get
      {
        List<GridRow> l_colRows = new List<GridRow>();
        foreach (int l_iIndex in m_objGrid.SelectedIndexes)
        {
          if (m_objGrid.Data != null && l_iIndex < m_objGrid.Data.Rows.Count) l_colRows.Add(new GridRow(m_objGrid, m_objGrid.Data.Rows[l_iIndex]));
        }
        return l_colRows;
      }
    }

    public Result AddData(DataTablePager p_objPager)
    {
      return m_objGrid.AddData(p_objPager);
    }

    /// <summary>Reloads the grid from the component it is bound to.</summary>
    public Result Refresh(bool p_bClearSelection)
    {
      IListSource l_objSource = Welririx.Core.Applet.Coordinator.AppletHost.Current.ResolveBinding(m_objGrid) as IListSource;
      if (l_objSource == null) return new Result(this, 0, ResultSeverity.Error, "Grid " + m_objGrid.ID + " is bound to no list.");
      DataView l_dvRows = l_objSource.GetList() as DataView;
      return m_objGrid.AddData(l_dvRows == null ? null : l_dvRows.ToTable());
    }
  }

  #endregion

  #region Dynamic controls and menus

  /// <summary>
  /// Adds controls at run time into a group area, or into the container that SetParent names.
  /// </summary>
  public class DynamicGUI
  {
    public enum ControlAlignment
    {
      Left
    }

    private readonly GroupArea m_objRoot;
    private Control m_objParent;

    public DynamicGUI(GroupArea p_objRoot)
    {
      m_objRoot = p_objRoot;
      m_objParent = p_objRoot;
    }

    public void SetParent(string p_sId)
    {
      m_objParent = Welririx.Core.Applet.UI.Web.PageLoader.Find(m_objRoot, p_sId) ?? m_objParent;
    }

    public void SetToDefaultParent()
    {
      m_objParent = m_objRoot;
    }

    public Result AddTextTemplate(string p_sId, string p_sFormat, int p_iWidth, ControlAlignment p_eAlignment)
    {
      return Add(new TextTemplate { ID = p_sId, Format = p_sFormat, Width = Unit.Pixel(p_iWidth) });
    }

    public Result AddLabel(string p_sId, string p_sText)
    {
      return AddLabel(p_sId, p_sText, NullDefault.StringDefault);
    }

    public Result AddLabel(string p_sId, string p_sText, string p_sCssClass)
    {
      return AddLabel(p_sId, p_sText, p_sCssClass, true, ControlAlignment.Left);
    }

    public Result AddLabel(string p_sId, string p_sText, string p_sCssClass, bool p_bInnerHtml, ControlAlignment p_eAlignment)
    {
      return Add(new Label { ID = p_sId, Text = p_sText, CssClass = p_sCssClass, SetInnerHtml = p_bInnerHtml });
    }

    public Result AddRadioButton(string p_sId, string p_sText, int p_iWidth, bool p_bChecked, string p_sRule, string p_sGroupName)
    {
      RadioButton l_objRadio = new RadioButton { ID = p_sId, Text = p_sText, Checked = p_bChecked, GroupName = p_sGroupName, Width = Unit.Pixel(p_iWidth) };
      l_objRadio.Attributes["OnClick"] = p_sRule;
      return Add(l_objRadio);
    }

    private Result Add(Control p_objControl)
    {
      m_objParent.Controls.Add(p_objControl);
      return Result.Success;
    }
  }

  /// <summary>An action of a to-do list: its caption and the applet rule it runs.</summary>
  public class MenuCommand
  {
    public MenuCommand(string p_sCaption, string p_sRule)
    {
      Caption = p_sCaption;
      Rule = p_sRule;
    }

    public string Caption { get; private set; }
    public string Rule { get; private set; }
  }

  public class MenuCommandCollection : List<MenuCommand>
  {
  }

  #endregion
}
