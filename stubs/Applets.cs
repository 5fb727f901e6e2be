// Stand-in for the Welririx application server (not the product's code): the applet bases, their components,
// state and commands, as the server and its web client hand them to an applet.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Applet.Coordinator;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
  /// <summary>A rule handed to a window, a message box or a child applet, called back when it is done.</summary>
  public delegate Result EventDelegate(params object[] p_objParams);
}

namespace Welririx.Core.BatchProcessing
{
  /// <summary>The applet that configures a calendar-based task for the task scheduler.</summary>
  public interface ICalendarBasedTaskApplet
  {
    string TaskConfig { get; set; }
    string TaskConfigPageName { get; }
    Result InitViewEx(object p_Key, string p_Id, string p_sConfig, int taskKey);
    Result OnValidate();
    Result GetCondition(int scheduleKey, out object condition);
  }
}

namespace Welririx.UI.Web
{
  #region Applet parts

  /// <summary>The named components of an applet, kept for its life.</summary>
  public class ComponentList
  {
    private readonly Dictionary<string, object> m_colComponents = new Dictionary<string, object>();
    private readonly VisualApplet m_objApplet;

    public ComponentList(VisualApplet p_objApplet)
    {
      m_objApplet = p_objApplet;
    }

    public Result Add(object p_oComponent, string p_sId)
    {
      m_colComponents[p_sId] = p_oComponent;
      return Result.Success;
    }

    /// <summary>Creates the component of the moniker for the applet's user and keeps it.</summary>
    public Result Add(string p_sMoniker, string p_sId)
    {
      object l_oComponent = ServerApplication.NewComponent(p_sMoniker, m_objApplet.CurrentUser);
      if (l_oComponent == null) return new Result(this, 0, ResultSeverity.Error, "No component " + p_sMoniker + ".");
      return Add(l_oComponent, p_sId);
    }

    public object GetByID(string p_sId)
    {
      object l_oComponent;
      return m_colComponents.TryGetValue(p_sId, out l_oComponent) ? l_oComponent : null;
    }

    public T GetById<T>(string p_sId)
    {
      return (T)GetByID(p_sId);
    }

    public Result RemoveByID(string p_sId)
    {
      m_colComponents.Remove(p_sId);
      return Result.Success;
    }
  }

  /// <summary>The context of the event being handled.</summary>
  public class ViewContext
  {
    /// <summary>The decorated id of the control that raised the event.</summary>
    public string SourceID { get; set; }
  }

  /// <summary>The page an applet shows, as far as commands go.</summary>
  public class PageCommands
  {
    private readonly VisualApplet m_objApplet;

    public PageCommands(VisualApplet p_objApplet)
    {
      m_objApplet = p_objApplet;
    }

    public Result AddCommand(ClientCommand p_objCommand)
    {
      return m_objApplet.Host.Apply(m_objApplet, p_objCommand);
    }
  }

  /// <summary>The to-do list part of an applet, hosted on the home page.</summary>
  public interface IToDoList
  {
    Result InitializeToDoListGrid(Grid p_grid, IAccessUser p_user, StringDictionary p_parameters);
    Result UpdateToDoListGrid(string p_gridId, GridState p_gsState, IAccessUser p_user, StringDictionary p_parameters);
    Result PopulateToDoListActionCommands(MenuCommandCollection p_commands);
  }

  #endregion

  #region Commands

  /// <summary>A command for the page shown in the client.</summary>
  public abstract class ClientCommand
  {
    public override string ToString()
    {
      return GetType().Name;
    }
  }

  public class CmdSetInternalButtonDisabled : ClientCommand
  {
    public CmdSetInternalButtonDisabled(string p_sButtonId, bool p_bDisabled) { ButtonId = p_sButtonId; Disabled = p_bDisabled; }
    public string ButtonId { get; private set; }
    public bool Disabled { get; private set; }
  }

  public class CmdSetInternalButtonVisible : ClientCommand
  {
    public CmdSetInternalButtonVisible(string p_sButtonId, bool p_bVisible) { ButtonId = p_sButtonId; Visible = p_bVisible; }
    public string ButtonId { get; private set; }
    public bool Visible { get; private set; }
  }

  public class CmdSetFocus : ClientCommand
  {
    public CmdSetFocus(string p_sControlId) { ControlId = p_sControlId; }
    public string ControlId { get; private set; }
  }

  public class CmdSetValidationMsg : ClientCommand
  {
    public CmdSetValidationMsg(string p_sControlId, string p_sMessage) { ControlId = p_sControlId; Message = p_sMessage; }
    public string ControlId { get; private set; }
    public string Message { get; private set; }
  }

  public class CmdAddTreeNode : ClientCommand
  {
    public CmdAddTreeNode(string p_sTreeId, string p_sParentNodeId, TreeNodeWeb p_objNode) { TreeId = p_sTreeId; ParentNodeId = p_sParentNodeId; Node = p_objNode; }
    public string TreeId { get; private set; }
    public string ParentNodeId { get; private set; }
    public TreeNodeWeb Node { get; private set; }
  }

  public class CmdSetControlAttribute : ClientCommand
  {
    public CmdSetControlAttribute(string p_sControlId, string p_sAttribute, bool p_bValue) { ControlId = p_sControlId; Attribute = p_sAttribute; Value = p_bValue; }
    public string ControlId { get; private set; }
    public string Attribute { get; private set; }
    public bool Value { get; private set; }
  }

  /// <summary>A message box.</summary>
  public class CmdShowMessageBox : ClientCommand
  {
    public enum MessageBoxType
    {
      Information,
      Warning,
      Question
    }

    public enum MessageBoxButton
    {
      OK,
      YesNo
    }
  }

  #endregion

  #region Applets

  /// <summary>
  /// An applet: it keeps its components and state values for its life, shows its pages in windows of the
  /// web client and answers their events with its public rules.
  /// </summary>
  public abstract class VisualApplet
  {
    private readonly Dictionary<string, object> m_colState = new Dictionary<string, object>();

    protected VisualApplet()
    {
      CompList = new ComponentList(this);
      VContext = new ViewContext();
      Page = new PageCommands(this);
    }

    #region Host's side

    public AppletHost Host { get; internal set; }

    /// <summary>The prefix that makes this instance's control ids unique on a page.</summary>
    public string Prefix { get; internal set; }

    /// <summary>The opener's rule to call when this applet's last window closes.</summary>
    public EventDelegate OnClose { get; internal set; }

    internal Result Start()
    {
      CleanUpStateSettings();
      return SetDefaultValues();
    }

    internal Result RunInitialLoad()
    {
      return InitialLoad();
    }

    #endregion

    #region Members for the applets

    protected virtual string PageUrl
    {
      get { return NullDefault.StringDefault; }
    }

    /// <summary>The folder the views are published in.</summary>
    protected string PagePath
    {
      get { return "Views"; }
    }

    public ComponentList CompList { get; private set; }
    public ViewContext VContext { get; private set; }
    public PageCommands Page { get; private set; }

    public IAccessUser CurrentUser
    {
      get { return Host.User; }
    }

    protected StringTable Strings
    {
      get { return ServerApplication.Strings; }
    }

    protected virtual void CleanUpStateSettings()
    {
    }

    protected virtual Result SetDefaultValues()
    {
      return Result.Success;
    }

    protected virtual Result InitialLoad()
    {
      return Result.Success;
    }

    public virtual Result DefaultCancelRule()
    {
      return CloseModalView();
    }

    public object NewComponent(string p_sMoniker)
    {
      return ServerApplication.NewComponent(p_sMoniker, CurrentUser);
    }

    public object NewComponent(string p_sMoniker, IAccessUser p_objUser)
    {
      return ServerApplication.NewComponent(p_sMoniker, p_objUser);
    }

    public T NewComponent<T>()
    {
      return ServerApplication.NewComponent<T>(CurrentUser);
    }

    public T NewComponent<T>(IAccessUser p_objUser)
    {
      return ServerApplication.NewComponent<T>(p_objUser);
    }

    public object GetStateValue(string p_sKey)
    {
      object l_oValue;
      return m_colState.TryGetValue(p_sKey, out l_oValue) ? l_oValue : null;
    }

    public Result SaveStateValue(string p_sKey, object p_oValue)
    {
      m_colState[p_sKey] = p_oValue;
      return Result.Success;
    }

    public Result ClearStateValue(string p_sKey)
    {
      m_colState.Remove(p_sKey);
      return Result.Success;
    }

    public string GetDecoratedName(string p_sId)
    {
      return Prefix + p_sId;
    }

    public object FindControl(string p_sId)
    {
      return Host.FindControl(this, p_sId);
    }

    public object GetControlValue(string p_sDecoratedId)
    {
      return Host.GetControlValue(this, p_sDecoratedId, false);
    }

    public object GetControlValueContaining(string p_sIdPart)
    {
      return Host.GetControlValue(this, p_sIdPart, true);
    }

    public Result SetControlValue(string p_sDecoratedId, object p_oValue)
    {
      return Host.SetControlValue(this, p_sDecoratedId, false, p_oValue);
    }

    public Result SetControlValueContaining(string p_sIdPart, object p_oValue)
    {
      return Host.SetControlValue(this, p_sIdPart, true, p_oValue);
    }

    public bool ValidatePageControls()
    {
      return Host.ValidatePage(Host.TopWindowOf(this));
    }

    public string LoadLocalString(string p_sId)
    {
      string l_sText = p_sId;
      ServerApplication.Strings.LoadLocalString(ref l_sText, this, p_sId);
      return l_sText;
    }

    public Result LoadLocalString(ref string p_sText, string p_sId, params string[] p_sArgs)
    {
      return ServerApplication.Strings.LoadLocalString(ref p_sText, this, p_sId, p_sArgs);
    }

    public Result OpenModalWindow(string p_sUrl, int p_iWidth, int p_iHeight, string p_sTitle)
    {
      return Host.OpenWindow(this, p_sUrl, p_sTitle, true);
    }

    public Result SetViewPage(string p_sUrl)
    {
      return Host.SetViewPage(this, p_sUrl);
    }

    public Result CloseModalView()
    {
      return Host.CloseWindow(this, true, null);
    }

    public Result CloseModalView(string p_sRule)
    {
      Result l_res = Host.CloseWindow(this, false, null);
      return l_res + Host.RunRule(this, p_sRule, null);
    }

    public Result CloseModalView(bool p_bCallBack, params object[] p_objResults)
    {
      return Host.CloseWindow(this, p_bCallBack, p_objResults);
    }

    public Result CloseWindow()
    {
      return Host.CloseWindow(this, false, null);
    }

    public Result CallChildApplet(string p_sMoniker, EventDelegate p_objOnClose, params object[] p_objArgs)
    {
      return Host.CallChildApplet(p_sMoniker, p_objOnClose, p_objArgs);
    }

    public Result OpenMessageBox(string p_sMessage, EventDelegate p_objOnAnswer, CmdShowMessageBox.MessageBoxButton p_eButtons)
    {
      return Host.ShowMessage(p_sMessage, CmdShowMessageBox.MessageBoxType.Question, NullDefault.StringDefault, p_objOnAnswer, p_eButtons);
    }

    public Result OpenMessageBox(string p_sMessage, CmdShowMessageBox.MessageBoxType p_eType, int p_iWidth, int p_iHeight, bool p_bModal, string p_sTitle, string p_sExtra)
    {
      return Host.ShowMessage(p_sMessage, p_eType, p_sTitle, null, CmdShowMessageBox.MessageBoxButton.OK);
    }

    public Result OpenMessageBox(string p_sMessage, CmdShowMessageBox.MessageBoxType p_eType, EventDelegate p_objOnAnswer, CmdShowMessageBox.MessageBoxButton p_eButtons)
    {
      return Host.ShowMessage(p_sMessage, p_eType, NullDefault.StringDefault, p_objOnAnswer, p_eButtons);
    }

    public Result OpenMessageBox(string p_sMessage, CmdShowMessageBox.MessageBoxType p_eType)
    {
      return Host.ShowMessage(p_sMessage, p_eType, NullDefault.StringDefault, null, CmdShowMessageBox.MessageBoxButton.OK);
    }

    /// <summary>Opens the search window of the code table behind the control that raised the event.</summary>
    public Result OpenGenericSearchWindow(EventDelegate p_objOnClose, bool p_bModal, bool p_bSingleSelect)
    {
      return OpenGenericSearchWindow(p_objOnClose, p_bModal, p_bSingleSelect, NullDefault.StringDefault);
    }

    public Result OpenGenericSearchWindow(EventDelegate p_objOnClose, bool p_bModal, bool p_bSingleSelect, string p_sTitle)
    {
      return Host.OpenSearch(this, null, p_objOnClose, p_sTitle);
    }

    /// <summary>Opens the search window of the code table at the property path; the row chosen goes to the bound control.</summary>
    public Result SystemPopupSearch(string p_sMoniker, string p_sPropertyPath)
    {
      return Host.OpenSearch(this, p_sPropertyPath, null, p_sMoniker);
    }

    #endregion
  }

  /// <summary>An applet opened by another one, in windows of its own.</summary>
  public abstract class ChildVisualApplet : VisualApplet
  {
  }

  /// <summary>An applet shown inside a container of the client, such as the task scheduler's task view.</summary>
  public abstract class ContainedVisualApplet : VisualApplet
  {
    public virtual Result OnValidate()
    {
      return Result.Success;
    }

    /// <summary>Takes the task's configuration and shows the applet's view in its container.</summary>
    public Result InitViewEx(object p_Key, string p_Id, string p_sConfig, int p_iTaskKey, bool? p_bRunImmediately)
    {
      Welririx.Core.BatchProcessing.ICalendarBasedTaskApplet l_objTask = this as Welririx.Core.BatchProcessing.ICalendarBasedTaskApplet;
      if (l_objTask != null) l_objTask.TaskConfig = p_sConfig ?? NullDefault.StringDefault;
      return Host.OpenWindow(this, PageUrl, p_Id, false);
    }
  }

  #endregion
}
