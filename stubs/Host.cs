// Stand-in for the Welririx application server and its web client (not the product's code): hosts the applets,
// their windows and pages, message boxes, search windows, to-do lists and calendar tasks, in one process.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.AccessControl;
using Welririx.Billing.BillingCommonApplet;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Applet.UI.Web;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Data.Paging;
using Welririx.Core.PopupMessages;
using Welririx.Core.Popups;
using Welririx.Core.TransactionServer;
using Welririx.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI
{
  /// <summary>A window of the web client: the home page's to-do list, a task view, or a modal window of an applet.</summary>
  public class Window
  {
    public VisualApplet Applet { get; internal set; }
    public string Title { get; internal set; }
    public string Url { get; internal set; }
    public bool IsModal { get; internal set; }
    public System.Web.UI.Page Page { get; internal set; }
    internal bool PendingLoad { get; set; }

    /// <summary>The window's own buttons: Cancel for a modal window.</summary>
    public List<Welririx.UI.Web.Controls.Button> Buttons { get; private set; }

    /// <summary>The to-do list's actions, or the task saved from this window.</summary>
    public MenuCommandCollection Actions { get; internal set; }
    public int TaskKey { get; internal set; }
    public List<string> Validation { get; private set; }

    internal Window()
    {
      Buttons = new List<Welririx.UI.Web.Controls.Button>();
      Validation = new List<string>();
    }

    public Control Find(string p_sId)
    {
      if (Page == null) return null;
      return PageLoader.Find(Page, p_sId) ?? Buttons.Find(l_objButton => l_objButton.ID == p_sId);
    }
  }
}

namespace Welririx.ActivityLog
{
  /// <summary>The record of what happened in the client's windows, in order: windows, pages, messages, failures.</summary>
  public class WindowLog : List<string>
  {
  }
}

namespace Welririx.Core.PopupMessages
{
  /// <summary>A message box shown to the user; one with a rule waits for the answer.</summary>
  public class MessageBox
  {
    public string Text { get; internal set; }
    public string Title { get; internal set; }
    public CmdShowMessageBox.MessageBoxType Type { get; internal set; }
    public CmdShowMessageBox.MessageBoxButton Buttons { get; internal set; }
    internal EventDelegate OnAnswer { get; set; }
  }
}

namespace Welririx.Core.Popups
{
  /// <summary>A search window over a code table; the row chosen goes to a rule or to the bound control.</summary>
  public class SearchWindow
  {
    public string Title { get; internal set; }
    public DataTable Rows { get; internal set; }
    internal VisualApplet Applet { get; set; }
    internal string PropertyPath { get; set; }
    internal EventDelegate OnClose { get; set; }
  }
}

namespace Welririx.Core.Applet.Coordinator
{
  /// <summary>
  /// The applet host: the application server's request handling and the web client's windows, in process.
  /// Every public entry is one request of the user; page loads it causes run once its rules have returned.
  /// </summary>
  public class AppletHost
  {
    private readonly List<Window> m_colWindows = new List<Window>();
    private readonly Welririx.ActivityLog.WindowLog m_colEvents = new Welririx.ActivityLog.WindowLog();
    private readonly List<MessageBox> m_colMessages = new List<MessageBox>();
    private int m_iApplets;
    private int m_iDepth;

    /// <summary>Starts the host on a store and signs the employee in.</summary>
    public AppletHost(Store p_objStore, string p_sEmployeeID)
    {
      Store.Current = p_objStore;
      CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("en-US");
      System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
      User = new AccessUser(p_sEmployeeID);
      ServerApplication.CurrentUser = User;
      Current = this;
    }

    public static AppletHost Current { get; private set; }
    public IAccessUser User { get; private set; }

    /// <summary>The open windows, the last on top.</summary>
    public IList<Window> Windows { get { return m_colWindows; } }
    public Window Top { get { return m_colWindows.LastOrDefault(); } }

    /// <summary>What happened, in order: windows, pages, messages, failures.</summary>
    public IList<string> Events { get { return m_colEvents; } }

    /// <summary>Every message box shown, the last one last.</summary>
    public IList<MessageBox> Messages { get { return m_colMessages; } }

    /// <summary>The message box waiting for an answer, if any.</summary>
    public MessageBox Question { get; private set; }
    public SearchWindow Search { get; private set; }

    #region The user's requests

    /// <summary>Opens a to-do list on the home page: its grid and its actions.</summary>
    public Result OpenToDoList(string p_sMoniker)
    {
      return Request(delegate
      {
        VisualApplet l_objApplet;
        Result l_res = CreateApplet(p_sMoniker, out l_objApplet);
        IToDoList l_objToDo = l_objApplet as IToDoList;
        if (!l_res.IsSuccess || l_objToDo == null) return l_res + Failure(p_sMoniker + " is not a to-do list.");
        Grid l_objGrid = new Grid();
        Window l_objWindow = Push(l_objApplet, p_sMoniker, null, false);
        l_objWindow.Page = new Welririx.UI.Web.Controls.Page();
        l_objWindow.Page.Controls.Add(l_objGrid);
        l_objWindow.Actions = new MenuCommandCollection();
        l_res += l_objToDo.InitializeToDoListGrid(l_objGrid, User, new StringDictionary());
        l_res += l_objToDo.PopulateToDoListActionCommands(l_objWindow.Actions);
        return l_res + l_objApplet.RunInitialLoad();
      });
    }

    /// <summary>Runs an action of the to-do list on top, handing it the grid's id.</summary>
    public Result RunAction(string p_sCaption)
    {
      return Request(delegate
      {
        Window l_objWindow = ToDoWindow;
        MenuCommand l_objCommand = l_objWindow == null ? null : l_objWindow.Actions.Find(l_objAction => string.Equals(l_objAction.Caption, p_sCaption, StringComparison.OrdinalIgnoreCase));
        if (l_objCommand == null) return Failure("No action " + p_sCaption + ".");
        return RunRule(l_objWindow.Applet, l_objCommand.Rule, null, GridOf(l_objWindow).ID);
      });
    }

    /// <summary>Reloads the to-do list on top (UpdateToDoListGrid).</summary>
    public Result Refresh()
    {
      return Request(delegate
      {
        Window l_objWindow = ToDoWindow;
        if (l_objWindow == null) return Failure("No to-do list is open.");
        Grid l_objGrid = GridOf(l_objWindow);
        return ((IToDoList)l_objWindow.Applet).UpdateToDoListGrid(l_objGrid.ID, new GridState(l_objGrid), User, new StringDictionary());
      });
    }

    /// <summary>Selects rows (from 1) of the grid of the top window; a grid with a select rule runs it.</summary>
    public Result SelectRows(params int[] p_iRows)
    {
      return Request(delegate
      {
        Grid l_objGrid = GridOf(Top);
        if (l_objGrid == null || l_objGrid.Data == null) return Failure("No grid with rows on the window.");
        l_objGrid.SelectedIndexes.Clear();
        foreach (int l_iRow in p_iRows)
        {
          if (l_iRow < 1 || l_iRow > l_objGrid.Data.Rows.Count) return Failure("No row " + l_iRow + ".");
          l_objGrid.SelectedIndexes.Add(l_iRow - 1);
        }
        string l_sRule = l_objGrid.Attributes["OnSelect"];
        return string.IsNullOrEmpty(l_sRule) || p_iRows.Length == 0 ? Result.Success : RunRule(Top.Applet, l_sRule, l_objGrid.ID);
      });
    }

    /// <summary>Shows page p_iPage (from 1) of the paged grid of the top window.</summary>
    public Result GoToPage(int p_iPage)
    {
      return Request(delegate
      {
        Grid l_objGrid = GridOf(Top);
        DataTablePager l_objPager = l_objGrid == null ? null : l_objGrid.Data as DataTablePager;
        if (l_objPager == null) return Failure("No paged grid on the window.");
        l_objGrid.SelectedIndexes.Clear();
        l_objPager.GoToPage(p_iPage - 1);
        return Result.Success;
      });
    }

    /// <summary>Opens a calendar task: a new one from its task type's default configuration, or a saved one.</summary>
    public Result OpenTask(string p_sMoniker, int p_iTaskKey)
    {
      return Request(delegate
      {
        VisualApplet l_objApplet;
        Result l_res = CreateApplet(p_sMoniker, out l_objApplet);
        ICalendarBasedTaskApplet l_objTask = l_objApplet as ICalendarBasedTaskApplet;
        if (!l_res.IsSuccess || l_objTask == null) return l_res + Failure(p_sMoniker + " is not a calendar task.");
        DataRow l_drConfig = p_iTaskKey > 0 ? Row("Tasks", "TaskKey", p_iTaskKey) : Row("TaskTypes", "Moniker", p_sMoniker);
        if (l_drConfig == null) return Failure("No task " + (p_iTaskKey > 0 ? p_iTaskKey.ToString() : p_sMoniker) + ".");
        l_res += l_objTask.InitViewEx(p_iTaskKey, p_sMoniker, Converter.CastToString(l_drConfig[p_iTaskKey > 0 ? "TaskConfig" : "DefaultTaskConfig"]), p_iTaskKey);
        Window l_objWindow = TopWindowOf(l_objApplet);
        if (l_objWindow != null) l_objWindow.TaskKey = p_iTaskKey;
        return l_res;
      });
    }

    /// <summary>Saves the task on top: its page's required fields, OnValidate, GetCondition, then its TaskConfig.</summary>
    public Result SaveTask()
    {
      return Request(delegate
      {
        Window l_objWindow = m_colWindows.LastOrDefault(l_objOpen => l_objOpen.Applet is ICalendarBasedTaskApplet);
        if (l_objWindow == null) return Failure("No task is open.");
        ICalendarBasedTaskApplet l_objTask = (ICalendarBasedTaskApplet)l_objWindow.Applet;
        if (!ValidatePage(l_objWindow)) return Failure("The task was not saved: " + string.Join(" ", l_objWindow.Validation.ToArray()));
        Result l_res = l_objTask.OnValidate();
        object l_oCondition = null;
        if (l_res.IsSuccess) l_res += l_objTask.GetCondition(l_objWindow.TaskKey, out l_oCondition);
        if (!l_res.IsSuccess || l_oCondition == null) return l_res + Failure("The task was not saved.");
        DataTable l_dtTasks = Store.Current.Data.Tables["Tasks"];
        DataRow l_drTask = l_objWindow.TaskKey > 0 ? Row("Tasks", "TaskKey", l_objWindow.TaskKey) : null;
        if (l_drTask == null)
        {
          l_drTask = l_dtTasks.NewRow();
          l_drTask["TaskKey"] = l_objWindow.TaskKey = Store.Current.NextKey("Tasks", "TaskKey");
          l_drTask["Moniker"] = l_objWindow.Applet.GetType().FullName;
          l_dtTasks.Rows.Add(l_drTask);
        }
        l_drTask["TaskConfig"] = l_objTask.TaskConfig;
        Log("task " + l_objWindow.TaskKey + " saved: " + l_drTask["TaskConfig"]);
        return l_res;
      });
    }

    /// <summary>The user types a value into a control of the top window; its binding and change rule follow.</summary>
    public Result SetValue(string p_sId, string p_sValue)
    {
      return Request(delegate
      {
        Control l_objControl = Top == null ? null : Top.Find(p_sId);
        if (!(l_objControl is IValueControl) || !IsShown(l_objControl)) return Failure("No control " + p_sId + " to type into.");
        return TypeIn(Top.Applet, l_objControl, p_sValue);
      });
    }

    /// <summary>Checks or unchecks a node of the tree on the top window.</summary>
    public Result Check(string p_sNodeId, bool p_bChecked)
    {
      return Request(delegate
      {
        TreeNodeWeb l_objNode = Top == null ? null : FindAll<Tree>(Top.Page).Select(l_objTree => l_objTree.FindNode(p_sNodeId)).FirstOrDefault(l_objFound => l_objFound != null);
        if (l_objNode == null || !l_objNode.HasCheckBox) return Failure("No node " + p_sNodeId + " to check.");
        l_objNode.CheckedState = p_bChecked ? TreeCheckedState.Checked : TreeCheckedState.Unchecked;
        return Result.Success;
      });
    }

    /// <summary>Clicks a button, a radio button or an edit box's search button of the top window.</summary>
    public Result Click(string p_sId)
    {
      return Request(delegate
      {
        Control l_objControl = Top == null ? null : Top.Find(p_sId);
        if (l_objControl == null || !IsShown(l_objControl)) return Failure("No control " + p_sId + " to click.");
        WebControl l_objWebControl = (WebControl)l_objControl;
        if (!l_objWebControl.Enabled) return Failure(p_sId + " is disabled.");
        Welririx.UI.Web.Controls.RadioButton l_objRadio = l_objControl as Welririx.UI.Web.Controls.RadioButton;
        if (l_objRadio != null)
        {
          foreach (Welririx.UI.Web.Controls.RadioButton l_objOther in FindAll<Welririx.UI.Web.Controls.RadioButton>(Top.Page))
          {
            if (l_objOther.GroupName == l_objRadio.GroupName) l_objOther.Checked = false;
          }
          l_objRadio.Checked = true;
        }
        string l_sRule = Attribute(l_objControl, l_objControl is EditBox ? "OnPopup" : "OnClick");
        if (string.IsNullOrEmpty(l_sRule)) return l_objRadio != null ? Result.Success : Failure(p_sId + " has no rule.");
        return RunRule(Top.Applet, l_sRule, l_objControl.ID);
      });
    }

    /// <summary>Runs a public rule of the applet of the top window.</summary>
    public Result Rule(string p_sRule)
    {
      return Request(delegate { return Top == null ? Failure("No window.") : RunRule(Top.Applet, p_sRule, null); });
    }

    /// <summary>Answers the message box waiting for an answer (Yes, No, OK).</summary>
    public Result Answer(string p_sAnswer)
    {
      return Request(delegate
      {
        MessageBox l_objQuestion = Question;
        if (l_objQuestion == null) return Failure("No message box is waiting for an answer.");
        Question = null;
        Log("answered " + p_sAnswer);
        return l_objQuestion.OnAnswer(p_sAnswer);
      });
    }

    /// <summary>Chooses row p_iRow (from 1) of the open search window.</summary>
    public Result Choose(int p_iRow)
    {
      return Request(delegate
      {
        SearchWindow l_objSearch = Search;
        if (l_objSearch == null || p_iRow < 1 || p_iRow > l_objSearch.Rows.Rows.Count) return Failure("No search row " + p_iRow + ".");
        Search = null;
        Log("search window closed");
        if (l_objSearch.OnClose != null)
        {
          Grid l_objGrid = new Grid();
          l_objGrid.AddData(l_objSearch.Rows);
          l_objGrid.SelectedIndexes.Add(p_iRow - 1);
          return l_objSearch.OnClose(new GridState(l_objGrid));
        }
        string l_sCode = Converter.CastToString(l_objSearch.Rows.Rows[p_iRow - 1]["Code"]);
        Window l_objWindow = TopWindowOf(l_objSearch.Applet);
        Control l_objBound = FindAll<Control>(l_objWindow.Page).FirstOrDefault(l_objControl => Attribute(l_objControl, "Binding") == l_objSearch.PropertyPath);
        if (l_objBound == null) return Failure("No control is bound to " + l_objSearch.PropertyPath + ".");
        return TypeIn(l_objSearch.Applet, l_objBound, l_sCode);
      });
    }

    #endregion

    #region Services for the applets

    internal Result CreateApplet(string p_sMoniker, out VisualApplet p_objApplet)
    {
      Type l_oType = ServerApplication.FindType(p_sMoniker);
      p_objApplet = l_oType == null || !typeof(VisualApplet).IsAssignableFrom(l_oType) ? null : (VisualApplet)Activator.CreateInstance(l_oType);
      if (p_objApplet == null) return Failure("No applet " + p_sMoniker + ".");
      p_objApplet.Host = this;
      p_objApplet.Prefix = "a" + (++m_iApplets) + "_";
      return p_objApplet.Start();
    }

    internal Result CallChildApplet(string p_sMoniker, EventDelegate p_objOnClose, object[] p_objArgs)
    {
      VisualApplet l_objChild;
      Result l_res = CreateApplet(p_sMoniker, out l_objChild);
      if (!l_res.IsSuccess) return l_res;
      l_objChild.OnClose = p_objOnClose;
      MethodInfo l_oInitView = l_objChild.GetType().GetMethods().FirstOrDefault(l_oMethod => l_oMethod.Name == "InitView" && l_oMethod.GetParameters().Length == p_objArgs.Length);
      if (l_oInitView == null) return Failure(p_sMoniker + " has no InitView for " + p_objArgs.Length + " values.");
      return l_res + (Result)l_oInitView.Invoke(l_objChild, p_objArgs);
    }

    /// <summary>Runs a public rule of the applet for an event of the control p_sSourceId (raw id).</summary>
    internal Result RunRule(VisualApplet p_objApplet, string p_sRule, string p_sSourceId, params object[] p_objArgs)
    {
      MethodInfo l_oRule = p_objApplet.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(l_oMethod => l_oMethod.Name == p_sRule && l_oMethod.ReturnType == typeof(Result));
      if (l_oRule == null) return Failure("No rule " + p_sRule + ".");
      p_objApplet.VContext.SourceID = p_sSourceId == null ? null : p_objApplet.GetDecoratedName(p_sSourceId);
      ParameterInfo[] l_oParameters = l_oRule.GetParameters();
      object[] l_objValues = l_oParameters.Length == 0 ? new object[0]
        : l_oParameters[0].ParameterType == typeof(object[]) ? new object[] { p_objArgs ?? new object[0] } : p_objArgs;
      Log("rule " + p_sRule);
      return (Result)l_oRule.Invoke(p_objApplet, l_objValues);
    }

    internal Result OpenWindow(VisualApplet p_objApplet, string p_sUrl, string p_sTitle, bool p_bModal)
    {
      Window l_objWindow = Push(p_objApplet, p_sTitle, p_sUrl, p_bModal);
      l_objWindow.PendingLoad = true;
      if (p_bModal)
      {
        Welririx.UI.Web.Controls.Button l_objCancel = new Welririx.UI.Web.Controls.Button { ID = "btnCancel", Text = "Cancel" };
        l_objCancel.Attributes["OnClick"] = "DefaultCancelRule";
        l_objWindow.Buttons.Add(l_objCancel);
      }
      return Result.Success;
    }

    internal Result SetViewPage(VisualApplet p_objApplet, string p_sUrl)
    {
      Window l_objWindow = TopWindowOf(p_objApplet);
      if (l_objWindow == null) return Failure("No window to show " + p_sUrl + " in.");
      l_objWindow.Url = p_sUrl;
      l_objWindow.PendingLoad = true;
      return Result.Success;
    }

    /// <summary>Closes the applet's top window; the opener hears of it when the applet's last window closes.</summary>
    internal Result CloseWindow(VisualApplet p_objApplet, bool p_bCallBack, object[] p_objResults)
    {
      Window l_objWindow = TopWindowOf(p_objApplet);
      if (l_objWindow == null) return Failure("No window to close.");
      m_colWindows.Remove(l_objWindow);
      Log("window closed: " + l_objWindow.Title);
      bool l_bLast = TopWindowOf(p_objApplet) == null;
      if (p_bCallBack && (l_bLast || p_objResults != null) && p_objApplet.OnClose != null) return p_objApplet.OnClose(p_objResults ?? new object[0]);
      return Result.Success;
    }

    internal Result ShowMessage(string p_sText, CmdShowMessageBox.MessageBoxType p_eType, string p_sTitle, EventDelegate p_objOnAnswer, CmdShowMessageBox.MessageBoxButton p_eButtons)
    {
      MessageBox l_objBox = new MessageBox { Text = p_sText, Type = p_eType, Title = p_sTitle, OnAnswer = p_objOnAnswer, Buttons = p_eButtons };
      m_colMessages.Add(l_objBox);
      if (p_objOnAnswer != null) Question = l_objBox;
      Log("message " + p_eType + (string.IsNullOrEmpty(p_sTitle) ? "" : " (" + p_sTitle + ")") + ": " + p_sText);
      return Result.Success;
    }

    /// <summary>Opens a search window over the code table at the path, or behind the control that raised the event.</summary>
    internal Result OpenSearch(VisualApplet p_objApplet, string p_sPropertyPath, EventDelegate p_objOnClose, string p_sTitle)
    {
      string l_sPath = p_sPropertyPath;
      if (l_sPath == null)
      {
        Control l_objSource = FindAll<Control>(TopWindowOf(p_objApplet).Page).FirstOrDefault(l_objControl => p_objApplet.GetDecoratedName(l_objControl.ID) == p_objApplet.VContext.SourceID);
        l_sPath = l_objSource == null ? null : Attribute(l_objSource, "Binding");
      }
      CodeTable l_objTable = l_sPath == null ? null : Resolve(p_objApplet, l_sPath.Substring(0, Math.Max(0, l_sPath.LastIndexOf('.')))) as CodeTable;
      if (l_objTable == null) return Failure("No code table to search for " + (l_sPath ?? p_objApplet.VContext.SourceID) + ".");
      Search = new SearchWindow { Title = p_sTitle, Rows = l_objTable.Search(p_objOnClose == null ? l_objTable.Code : NullDefault.StringDefault), Applet = p_objApplet, PropertyPath = l_sPath, OnClose = p_objOnClose };
      Log("search window opened: " + l_sPath + " (" + Search.Rows.Rows.Count + " rows)");
      return Result.Success;
    }

    internal Result Apply(VisualApplet p_objApplet, ClientCommand p_objCommand)
    {
      Window l_objWindow = TopWindowOf(p_objApplet);
      if (l_objWindow == null || l_objWindow.Page == null)
      {
        Log(p_objCommand + " dropped: no page is shown");
        return Result.Success;
      }
      CmdAddTreeNode l_objAddNode = p_objCommand as CmdAddTreeNode;
      CmdSetInternalButtonDisabled l_objDisable = p_objCommand as CmdSetInternalButtonDisabled;
      CmdSetInternalButtonVisible l_objShow = p_objCommand as CmdSetInternalButtonVisible;
      CmdSetControlAttribute l_objAttribute = p_objCommand as CmdSetControlAttribute;
      CmdSetValidationMsg l_objValidation = p_objCommand as CmdSetValidationMsg;
      if (l_objAddNode != null)
      {
        Tree l_objTree = FindDecorated(p_objApplet, l_objWindow, l_objAddNode.TreeId, false) as Tree;
        return l_objTree == null ? Failure("No tree " + l_objAddNode.TreeId + ".") : l_objTree.AddNode(l_objAddNode.ParentNodeId, l_objAddNode.Node);
      }
      if (l_objDisable != null || l_objShow != null)
      {
        WebControl l_objButton = l_objWindow.Find(l_objDisable != null ? l_objDisable.ButtonId : l_objShow.ButtonId) as WebControl;
        if (l_objButton == null) return Result.Success;
        if (l_objDisable != null) l_objButton.Enabled = !l_objDisable.Disabled;
        else l_objButton.Visible = l_objShow.Visible;
        Log(l_objButton.ID + (l_objDisable != null ? (l_objDisable.Disabled ? " disabled" : " enabled") : (l_objShow.Visible ? " shown" : " hidden")));
      }
      else if (l_objAttribute != null)
      {
        WebControl l_objControl = FindDecorated(p_objApplet, l_objWindow, l_objAttribute.ControlId, false) as WebControl;
        if (l_objControl == null) return Failure("No control " + l_objAttribute.ControlId + ".");
        if (l_objAttribute.Attribute == "Visible") l_objControl.Visible = l_objAttribute.Value;
        else l_objControl.Attributes[l_objAttribute.Attribute] = l_objAttribute.Value ? "true" : "false";
        Log(l_objControl.ID + " " + l_objAttribute.Attribute + " " + l_objAttribute.Value);
      }
      else if (l_objValidation != null)
      {
        l_objWindow.Validation.Add(l_objValidation.Message);
      }
      return Result.Success;
    }

    internal Control FindControl(VisualApplet p_objApplet, string p_sId)
    {
      Window l_objWindow = TopWindowOf(p_objApplet);
      return l_objWindow == null ? null : l_objWindow.Find(p_sId);
    }

    internal object GetControlValue(VisualApplet p_objApplet, string p_sId, bool p_bContaining)
    {
      IValueControl l_objControl = FindDecorated(p_objApplet, TopWindowOf(p_objApplet), p_sId, p_bContaining) as IValueControl;
      return l_objControl == null ? null : l_objControl.Value;
    }

    internal Result SetControlValue(VisualApplet p_objApplet, string p_sId, bool p_bContaining, object p_oValue)
    {
      Control l_objControl = FindDecorated(p_objApplet, TopWindowOf(p_objApplet), p_sId, p_bContaining);
      if (!(l_objControl is IValueControl)) return new Result(this, 2, ResultSeverity.Error, "No control " + p_sId + " on the page.");
      return SetValue(p_objApplet, l_objControl, p_oValue);
    }

    /// <summary>True when every visible required control of the window has a value; else the window says which do not.</summary>
    public bool ValidatePage(Window p_objWindow)
    {
      if (p_objWindow == null || p_objWindow.Page == null) return true;
      p_objWindow.Validation.Clear();
      foreach (WebControl l_objControl in FindAll<WebControl>(p_objWindow.Page))
      {
        if (Attribute(l_objControl, "Required") == "true" && IsShown(l_objControl) && Converter.CastToString(((IValueControl)l_objControl).Value).Trim().Length == 0)
        {
          p_objWindow.Validation.Add((Attribute(l_objControl, "Caption") ?? l_objControl.ID) + " is required.");
        }
      }
      foreach (string l_sMessage in p_objWindow.Validation) Log("validation: " + l_sMessage);
      return p_objWindow.Validation.Count == 0;
    }

    /// <summary>The component, or the property's value, that a binding path names from the applet's CompList.</summary>
    public object ResolveBinding(Control p_objControl)
    {
      Window l_objWindow = m_colWindows.FirstOrDefault(l_objOpen => l_objOpen.Page != null && FindAll<Control>(l_objOpen.Page).Contains(p_objControl));
      string l_sPath = Attribute(p_objControl, "Binding");
      return l_objWindow == null || l_sPath == null ? null : Resolve(l_objWindow.Applet, l_sPath);
    }

    public Window TopWindowOf(VisualApplet p_objApplet)
    {
      return m_colWindows.LastOrDefault(l_objWindow => l_objWindow.Applet == p_objApplet);
    }

    #endregion

    #region Workings

    /// <summary>Runs one request of the user, then the page loads it caused.</summary>
    private Result Request(Func<Result> p_fnRequest)
    {
      Result l_res;
      m_iDepth++;
      try
      {
        l_res = p_fnRequest();
      }
      catch (Exception l_oException)
      {
        Exception l_oInner = l_oException is TargetInvocationException && l_oException.InnerException != null ? l_oException.InnerException : l_oException;
        l_res = new Result(0, ResultSeverity.Severe, "Request failed: " + l_oInner.GetType().Name + ": " + l_oInner.Message);
      }
      finally
      {
        m_iDepth--;
      }
      if (m_iDepth == 0)
      {
        l_res += LoadPendingPages();
        PullBindings();
      }
      if (!l_res.IsSuccess && m_iDepth == 0) Log("failure: " + l_res.Description);
      return l_res;
    }

    /// <summary>Builds each page waiting to be shown from its view, then runs its applet's InitialLoad.</summary>
    private Result LoadPendingPages()
    {
      Result l_res = Result.Success;
      Window l_objWindow;
      while ((l_objWindow = m_colWindows.FirstOrDefault(l_objOpen => l_objOpen.PendingLoad)) != null)
      {
        l_objWindow.PendingLoad = false;
        try
        {
          l_objWindow.Page = PageLoader.Load(l_objWindow.Url);
        }
        catch (Exception l_oException)
        {
          m_colWindows.Remove(l_objWindow);
          l_res += Failure("The window " + l_objWindow.Title + " did not open: view " + l_objWindow.Url + ": " + l_oException.Message);
          continue;
        }
        Log("page loaded: " + Path.GetFileName(l_objWindow.Url) + " in " + l_objWindow.Title);
        PullBindings();
        m_iDepth++;
        try
        {
          l_res += l_objWindow.Applet.RunInitialLoad();
        }
        catch (Exception l_oException)
        {
          l_res += new Result(0, ResultSeverity.Severe, "InitialLoad failed: " + l_oException.Message);
        }
        finally
        {
          m_iDepth--;
        }
      }
      return l_res;
    }

    /// <summary>Shows the bound components' values in their controls (component to control).</summary>
    private void PullBindings()
    {
      foreach (Window l_objWindow in m_colWindows.Where(l_objOpen => l_objOpen.Page != null))
      {
        foreach (Control l_objControl in FindAll<Control>(l_objWindow.Page))
        {
          string l_sPath = Attribute(l_objControl, "Binding");
          if (l_sPath != null && !(l_objControl is Grid)) ((IValueControl)l_objControl).Value = Resolve(l_objWindow.Applet, l_sPath);
        }
      }
    }

    /// <summary>The user's typing: the value goes to the control and its binding, then the control's change rule runs.</summary>
    private Result TypeIn(VisualApplet p_objApplet, Control p_objControl, object p_oValue)
    {
      Result l_res = SetValue(p_objApplet, p_objControl, p_oValue);
      string l_sRule = Attribute(p_objControl, "OnChange");
      return string.IsNullOrEmpty(l_sRule) || !l_res.IsSuccess ? l_res : l_res + RunRule(p_objApplet, l_sRule, p_objControl.ID);
    }

    /// <summary>The window of the to-do list opened last, or null.</summary>
    private Window ToDoWindow
    {
      get { return m_colWindows.LastOrDefault(l_objOpen => l_objOpen.Actions != null); }
    }

    /// <summary>The first grid of the window, or null.</summary>
    private static Grid GridOf(Window p_objWindow)
    {
      return p_objWindow == null ? null : FindAll<Grid>(p_objWindow.Page).FirstOrDefault();
    }

    /// <summary>Writes the value into the control and through its binding into the component.</summary>
    private Result SetValue(VisualApplet p_objApplet, Control p_objControl, object p_oValue)
    {
      ((IValueControl)p_objControl).Value = p_oValue;
      string l_sPath = Attribute(p_objControl, "Binding");
      if (l_sPath == null) return Result.Success;
      int l_iDot = l_sPath.LastIndexOf('.');
      object l_oOwner = Resolve(p_objApplet, l_sPath.Substring(0, Math.Max(0, l_iDot)));
      PropertyInfo l_oProperty = l_oOwner == null ? null : l_oOwner.GetType().GetProperty(l_sPath.Substring(l_iDot + 1));
      if (l_oProperty == null || !l_oProperty.CanWrite) return Result.Success;
      string l_sValue = Converter.CastToString(((IValueControl)p_objControl).Value);
      Type l_oType = l_oProperty.PropertyType;
      l_oProperty.SetValue(l_oOwner, l_oType.IsEnum ? Enum.Parse(l_oType, l_sValue, true) : Convert.ChangeType(l_sValue, l_oType, CultureInfo.InvariantCulture), null);
      return Result.Success;
    }

    private static object Resolve(VisualApplet p_objApplet, string p_sPath)
    {
      string[] l_sParts = p_sPath.Split('.');
      object l_oValue = p_objApplet.CompList.GetByID(l_sParts[0]);
      for (int l_iPart = 1; l_iPart < l_sParts.Length && l_oValue != null; l_iPart++)
      {
        PropertyInfo l_oProperty = l_oValue.GetType().GetProperty(l_sParts[l_iPart]);
        l_oValue = l_oProperty == null ? null : l_oProperty.GetValue(l_oValue, null);
      }
      return l_oValue;
    }

    /// <summary>The control whose decorated id is (or contains) p_sId on the window.</summary>
    private static Control FindDecorated(VisualApplet p_objApplet, Window p_objWindow, string p_sId, bool p_bContaining)
    {
      if (p_objWindow == null || p_objWindow.Page == null) return null;
      return FindAll<Control>(p_objWindow.Page).FirstOrDefault(l_objControl => l_objControl.ID != null
        && (p_bContaining ? p_objApplet.GetDecoratedName(l_objControl.ID).Contains(p_sId) : p_objApplet.GetDecoratedName(l_objControl.ID) == p_sId));
    }

    /// <summary>The controls of type T under p_objRoot, in depth.</summary>
    public static IEnumerable<T> FindAll<T>(Control p_objRoot) where T : Control
    {
      if (p_objRoot == null) yield break;
      foreach (Control l_objChild in p_objRoot.Controls)
      {
        if (l_objChild is T) yield return (T)l_objChild;
        foreach (T l_objInner in FindAll<T>(l_objChild)) yield return l_objInner;
      }
    }

    /// <summary>A control is shown when it and all its parents are visible.</summary>
    public static bool IsShown(Control p_objControl)
    {
      for (Control l_objControl = p_objControl; l_objControl != null; l_objControl = l_objControl.Parent)
      {
        if (!l_objControl.Visible) return false;
      }
      return true;
    }

    public static string Attribute(Control p_objControl, string p_sName)
    {
      WebControl l_objWebControl = p_objControl as WebControl;
      return l_objWebControl == null ? null : l_objWebControl.Attributes[p_sName];
    }

    private Window Push(VisualApplet p_objApplet, string p_sTitle, string p_sUrl, bool p_bModal)
    {
      Window l_objWindow = new Window { Applet = p_objApplet, Title = p_sTitle, Url = p_sUrl, IsModal = p_bModal };
      m_colWindows.Add(l_objWindow);
      Log("window opened: " + p_sTitle);
      return l_objWindow;
    }

    private static DataRow Row(string p_sTable, string p_sColumn, object p_oValue)
    {
      return Store.Current.Data.Tables[p_sTable].Rows.Cast<DataRow>().FirstOrDefault(l_drRow => Converter.CastToString(l_drRow[p_sColumn]) == Converter.CastToString(p_oValue));
    }

    private Result Failure(string p_sDescription)
    {
      return new Result(this, 0, ResultSeverity.Error, p_sDescription);
    }

    private void Log(string p_sEvent)
    {
      m_colEvents.Add(p_sEvent);
    }

    #endregion
  }
}
