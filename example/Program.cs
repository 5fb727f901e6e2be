// The start: a console that does the web client's part for the Refund Credits applets, over the stand-in server.
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Applet.Coordinator;
using Welririx.Core.TransactionServer;
using Welririx.UI;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing.Example
{
  /// <summary>
  /// Reads one command a line and prints, after each, what the user would see.
  /// Usage: RefundCredits.Example.exe [--data store.xml] [--user EmployeeID]
  /// </summary>
  public static class Program
  {
    private const string m_HELP = @"commands:
  todo <moniker>           open a to-do list on the home page
  task <moniker> [key]     open a calendar task: a new one, or the saved task of that key
  select <row> [row ...]   select grid rows of the top window (from 1)
  page <n>                 show page n of the grid
  refresh                  reload the to-do list
  action <caption>         run a to-do list action
  set <id> [value]         type a value into a control (empty clears it)
  check <node> / uncheck <node>   check or uncheck a tree node
  click <id>               click a button, a radio button or an edit box's search button
  rule <name>              run a rule of the top window's applet
  answer <Yes|No>          answer the message box
  choose <row>             choose a row of the search window
  save                     save the task
  show                     show the top window again
  quit";

    public static int Main(string[] p_sArgs)
    {
      string l_sData = Store.SampleFile;
      string l_sUser = "E100";
      // Arguments are read in pairs, so an odd last word is ignored and an unknown flag is skipped
      // together with its value. For example, `--user E200 --data x.xml` sets both, while a lone
      // `--user` keeps the default, since the loop test 0 + 1 < 1 is false.
      for (int l_iArg = 0; l_iArg + 1 < p_sArgs.Length; l_iArg += 2)
      {
        if (p_sArgs[l_iArg] == "--data") l_sData = p_sArgs[l_iArg + 1];
        else if (p_sArgs[l_iArg] == "--user") l_sUser = p_sArgs[l_iArg + 1];
      }
      AppletHost l_objHost = new AppletHost(Store.Load(l_sData), l_sUser);
      Console.WriteLine("Refund Credits — signed in as " + l_sUser + " (" + l_objHost.User.Employee.Name + "). Type help for the commands.");
      // The count of host events already printed. It lives across commands, so each event is
      // printed once, after the command that raised it.
      int l_iSeen = 0;
      string l_sLine;
      // `ReadLine` gives null at the end of input, so a piped script ends the loop and the program
      // returns 0, just as quit does.
      while ((l_sLine = Console.ReadLine()) != null)
      {
        l_sLine = l_sLine.Trim();
        // Blank lines and lines starting with # are skipped before the echo, which lets a script
        // carry its own comments.
        if (l_sLine.Length == 0 || l_sLine.StartsWith("#")) continue;
        Console.WriteLine("> " + l_sLine);
        // The line splits into the command word and the rest at the first space. `l_sParts` splits
        // the rest again, so `set Amount 12 50` gives the id `Amount` and the value `12 50`.
        string[] l_sWords = l_sLine.Split(new[] { ' ' }, 2);
        string l_sRest = l_sWords.Length > 1 ? l_sWords[1].Trim() : "";
        string[] l_sParts = l_sRest.Split(new[] { ' ' }, 2);
        Result l_res = Result.Success;
        try
        {
          // Only the command word is matched without regard to case; its arguments are passed on
          // as typed.
          switch (l_sWords[0].ToLowerInvariant())
          {
            case "quit": return 0;
            // `help` and an unknown command use `continue`, so neither prints events nor redraws
            // the window. `show` calls nothing on the host but falls through to the redraw.
            case "help": Console.WriteLine(m_HELP); continue;
            case "show": break;
            case "todo": l_res = l_objHost.OpenToDoList(l_sRest); break;
            // With no key the host gets 0, which the help text describes as a new task.
            case "task": l_res = l_objHost.OpenTask(l_sParts[0], l_sParts.Length > 1 ? int.Parse(l_sParts[1]) : 0); break;
            // Every word after `select` must parse, and extra spaces are dropped: `select 1  3`
            // passes [1, 3]. One bad word fails the whole command before the host is called.
            case "select": l_res = l_objHost.SelectRows(l_sRest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray()); break;
            case "page": l_res = l_objHost.GoToPage(int.Parse(l_sRest)); break;
            case "refresh": l_res = l_objHost.Refresh(); break;
            case "action": l_res = l_objHost.RunAction(l_sRest); break;
            case "set": l_res = l_objHost.SetValue(l_sParts[0], l_sParts.Length > 1 ? l_sParts[1] : ""); break;
            case "check": l_res = l_objHost.Check(l_sRest, true); break;
            case "uncheck": l_res = l_objHost.Check(l_sRest, false); break;
            case "click": l_res = l_objHost.Click(l_sRest); break;
            case "rule": l_res = l_objHost.Rule(l_sRest); break;
            case "answer": l_res = l_objHost.Answer(l_sRest); break;
            case "choose": l_res = l_objHost.Choose(int.Parse(l_sRest)); break;
            case "save": l_res = l_objHost.SaveTask(); break;
            default: Console.WriteLine("unknown command; type help"); continue;
          }
        }
        catch (Exception l_oException) when (l_oException is FormatException || l_oException is OverflowException)
        {
          // Only parse errors are caught here. Because the parse runs before the host call,
          // nothing reaches the host, and the window is not redrawn. Any other exception leaves
          // `Main`.
          Console.WriteLine("  " + l_sWords[0] + " takes whole numbers; type help");
          continue;
        }
        // Events added since the last command are printed in order. Those starting with "rule "
        // are passed over, yet still counted as seen.
        for (; l_iSeen < l_objHost.Events.Count; l_iSeen++)
        {
          string l_sEvent = l_objHost.Events[l_iSeen];
          if (!l_sEvent.StartsWith("rule ")) Console.WriteLine("  * " + Plain(l_sEvent));
        }
        // The top window is redrawn after every command that reached the host, whatever its
        // result.
        Show(l_objHost);
      }
      return 0;
    }

    #region Rendering

    /// <summary>
    /// The top window prints as follows: title, page controls, to-do actions, visible buttons, then
    /// validation messages. After the window come any waiting message box and the search window's
    /// rows.
    /// </summary>
    private static void Show(AppletHost p_objHost)
    {
      Window l_objWindow = p_objHost.Top;
      if (l_objWindow == null)
      {
        Console.WriteLine("  (no window open)");
        return;
      }
      // Only the last segment of the URL is shown, so `a/b/Page.aspx` prints as `[Page.aspx]`.
      Console.WriteLine("  == " + l_objWindow.Title + (l_objWindow.Url == null ? "" : " [" + System.IO.Path.GetFileName(l_objWindow.Url) + "]") + " ==");
      if (l_objWindow.Page != null) ShowControls(l_objWindow.Page, "    ");
      string l_sButtons = string.Join(" ", l_objWindow.Buttons.Where(l_objButton => l_objButton.Visible).Select(l_objButton => "[" + l_objButton.Text + "]").ToArray());
      if (l_objWindow.Actions != null) Console.WriteLine("    actions: " + string.Join(", ", l_objWindow.Actions.Select(l_objAction => l_objAction.Caption).ToArray()));
      if (l_sButtons.Length > 0) Console.WriteLine("    " + l_sButtons);
      foreach (string l_sMessage in l_objWindow.Validation) Console.WriteLine("    ! " + l_sMessage);
      if (p_objHost.Question != null) Console.WriteLine("  message box waiting: " + Plain(p_objHost.Question.Text) + " [Yes/No]");
      if (p_objHost.Search != null)
      {
        Console.WriteLine("  search window " + p_objHost.Search.Title + ":");
        int l_iRow = 0;
        // Rows are numbered from 1, the numbers the `choose` command takes. Each row must have
        // `Code` and `Description` columns.
        foreach (DataRow l_drRow in p_objHost.Search.Rows.Rows) Console.WriteLine("    " + (++l_iRow) + ". " + l_drRow["Code"] + "  " + l_drRow["Description"]);
      }
    }

    /// <summary>
    /// This walks the control tree depth first. A hidden control is skipped along with all of its
    /// children, and the first matching branch below decides how a control is shown.
    /// </summary>
    private static void ShowControls(Control p_objParent, string p_sIndent)
    {
      foreach (Control l_objControl in p_objParent.Controls)
      {
        if (!l_objControl.Visible) continue;
        string l_sCaption = AppletHost.Attribute(l_objControl, "Caption");
        // The name reads `Caption (ID)`, or just `(ID)` when there is no caption.
        string l_sName = (string.IsNullOrEmpty(l_sCaption) ? "" : l_sCaption + " ") + "(" + l_objControl.ID + ")";
        bool l_bRequired = AppletHost.Attribute(l_objControl, "Required") == "true";
        if (l_objControl is TextTemplate)
        {
          Console.WriteLine(p_sIndent + "- " + Template((TextTemplate)l_objControl));
          // A template's children are printed through `Template`, so the walk does not go into
          // them.
          continue;
        }
        if (l_objControl is Welririx.UI.Web.Controls.RadioButton)
        {
          Welririx.UI.Web.Controls.RadioButton l_objRadio = (Welririx.UI.Web.Controls.RadioButton)l_objControl;
          Console.WriteLine(p_sIndent + (l_objRadio.Checked ? "(o) " : "( ) ") + Plain(l_objRadio.Text) + " (" + l_objRadio.ID + ")");
        }
        else if (l_objControl is Tree) ShowTree((Tree)l_objControl, Tree.RootId, p_sIndent);
        else if (l_objControl is Grid) ShowGrid((Grid)l_objControl, p_sIndent);
        else if (l_objControl is DropDownBox) Console.WriteLine(p_sIndent + l_sName + ": " + ((DropDownBox)l_objControl).Value + " {" + string.Join("|", ((DropDownBox)l_objControl).Items.Cast<ListItem>().Select(l_oItem => l_oItem.Value).ToArray()) + "}");
        else if (l_objControl is IValueControl) Console.WriteLine(p_sIndent + l_sName + (l_bRequired ? " *" : "") + ": " + Plain(Converter.CastToString(((IValueControl)l_objControl).Value)));
        else if (l_objControl is Welririx.UI.Web.Controls.Button) Console.WriteLine(p_sIndent + "[" + ((Welririx.UI.Web.Controls.Button)l_objControl).Text + "] (" + l_objControl.ID + ")" + (((WebControl)l_objControl).Enabled ? "" : " disabled"));
        else if (!string.IsNullOrEmpty(l_sCaption)) Console.WriteLine(p_sIndent + l_sCaption);
        // Children are indented two more spaces only under a `GroupArea` with a caption; elsewhere
        // they stay at the parent's level.
        ShowControls(l_objControl, p_sIndent + (l_objControl is GroupArea && !string.IsNullOrEmpty(l_sCaption) ? "  " : ""));
      }
    }

    /// <summary>
    /// The text comes from the visible children's values, filled into `Format` once `{img:...}`
    /// placeholders are removed. Every visible child must be an `IValueControl`.
    /// </summary>
    private static string Template(TextTemplate p_objTemplate)
    {
      string[] l_sTexts = p_objTemplate.Controls.Cast<Control>().Where(l_objChild => l_objChild.Visible).Select(l_objChild => Converter.CastToString(((IValueControl)l_objChild).Value)).ToArray();
      string l_sFormat = Regex.Replace(p_objTemplate.Format ?? "", @"\{img:[^}]*\}", "");
      // Four empty strings pad the arguments, so the format may refer to up to four places past
      // the visible children. With two children, "{0} - {2}" gives "A - ".
      return Plain(string.Format(l_sFormat, l_sTexts.Concat(Enumerable.Repeat("", 4)).ToArray()));
    }

    /// <summary>
    /// Nodes whose `ParentId` is the given id print in `Nodes` order, each followed by its own
    /// children two spaces deeper. The walk starts at `Tree.RootId`. Only check-box nodes show
    /// their id, the id that `check` and `uncheck` take.
    /// </summary>
    private static void ShowTree(Tree p_objTree, string p_sParentId, string p_sIndent)
    {
      foreach (TreeNodeWeb l_objNode in p_objTree.Nodes.Where(l_objNode => l_objNode.ParentId == p_sParentId))
      {
        string l_sBox = l_objNode.HasCheckBox ? (l_objNode.CheckedState == TreeCheckedState.Checked ? "[x] " : "[ ] ") : "";
        Console.WriteLine(p_sIndent + l_sBox + l_objNode.DisplayText + (l_objNode.HasCheckBox ? "   {" + l_objNode.NodeId + "}" : ""));
        ShowTree(p_objTree, l_objNode.NodeId, p_sIndent + "  ");
      }
    }

    private static void ShowGrid(Grid p_objGrid, string p_sIndent)
    {
      // Columns marked `HideAlways` are left out of both the header and every row.
      GridColumn[] l_objColumns = p_objGrid.Columns.Where(l_objColumn => !l_objColumn.HideAlways).ToArray();
      Console.WriteLine(p_sIndent + "grid " + p_objGrid.ID + ": " + string.Join(" | ", l_objColumns.Select(l_objColumn => l_objColumn.Caption).ToArray()));
      if (p_objGrid.Data == null) return;
      for (int l_iRow = 0; l_iRow < p_objGrid.Data.Rows.Count; l_iRow++)
      {
        DataRow l_drRow = p_objGrid.Data.Rows[l_iRow];
        // `SelectedIndexes` is zero-based, while the printed row numbers start at 1, the same
        // numbering `select` uses. A column whose `DataField` is not in the data table prints an
        // empty cell.
        Console.WriteLine(p_sIndent + (p_objGrid.SelectedIndexes.Contains(l_iRow) ? "> " : "  ") + (l_iRow + 1) + ". "
          + string.Join(" | ", l_objColumns.Select(l_objColumn => l_drRow.Table.Columns.Contains(l_objColumn.DataField) ? Cell(l_drRow[l_objColumn.DataField], l_objColumn) : "").ToArray()));
      }
      Welririx.Core.Data.Paging.DataTablePager l_objPager = p_objGrid.Data as Welririx.Core.Data.Paging.DataTablePager;
      // `PageIndex` counts from 0, so the first of three pages prints "page 1 of 3".
      if (l_objPager != null) Console.WriteLine(p_sIndent + "page " + (l_objPager.PageIndex + 1) + " of " + l_objPager.PageCount + " (" + l_objPager.TotalRows + " rows)");
    }

    private static string Cell(object p_oValue, GridColumn p_objColumn)
    {
      // Currency columns use the "C" format of the current culture. A `DBNull` value skips that
      // format and goes through `CastToString` instead.
      return p_objColumn.Format == EditBox.TextFormats.Currency && !(p_oValue is DBNull) ? Convert.ToDecimal(p_oValue).ToString("C") : Converter.CastToString(p_oValue);
    }

    private static string Plain(string p_sHtml)
    {
      // Null gives an empty string. Only these three pieces of markup are replaced, so `A<br/>B`
      // becomes `A / B` and any other tag stays as it is.
      return (p_sHtml ?? "").Replace("&nbsp;", " ").Replace("<br/>", " / ").Replace("\n\n", " ");
    }

    #endregion
  }
}
