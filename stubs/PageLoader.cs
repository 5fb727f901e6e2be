// Stand-in for the Welririx web client (not the product's code): builds a page's control tree from its view.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Applet.UI.Web
{
  /// <summary>
  /// Reads a view (.aspx or .ascx): its directives, then the elements marked runat="server", and builds
  /// the real control tree under the code-behind class that Inherits names.
  /// </summary>
  public static class PageLoader
  {
    private static readonly Regex m_rxDirective = new Regex(@"<%@\s*(\w+)(.*?)%>", RegexOptions.Singleline);
    private static readonly Regex m_rxAttribute = new Regex(@"(\w+)\s*=\s*""([^""]*)""");

    /// <summary>The file a view url names, under the folder of the server.</summary>
    public static string MapPath(string p_sUrl)
    {
      return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p_sUrl.TrimStart('/', '~'));
    }

    /// <summary>Builds the page of the view; a user control (.ascx) is placed on a page of its own.</summary>
    public static System.Web.UI.Page Load(string p_sUrl)
    {
      string l_sMarkup = File.ReadAllText(MapPath(p_sUrl));
      Dictionary<string, string> l_colPrefixes = new Dictionary<string, string>();
      string l_sInherits = null;
      foreach (Match l_oDirective in m_rxDirective.Matches(l_sMarkup))
      {
        Dictionary<string, string> l_colAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Match l_oAttribute in m_rxAttribute.Matches(l_oDirective.Groups[2].Value))
        {
          l_colAttributes[l_oAttribute.Groups[1].Value] = l_oAttribute.Groups[2].Value;
        }
        if (l_oDirective.Groups[1].Value == "Register") l_colPrefixes[l_colAttributes["TagPrefix"]] = l_colAttributes["Namespace"];
        else if (l_colAttributes.ContainsKey("Inherits")) l_sInherits = l_colAttributes["Inherits"];
      }

      XmlDocument l_xdView = new XmlDocument();
      string l_sNamespaces = string.Join(" ", new List<string>(l_colPrefixes.Keys).ConvertAll(l_sPrefix => "xmlns:" + l_sPrefix + "=\"" + l_colPrefixes[l_sPrefix] + "\"").ToArray());
      // The view must be well-formed XML that uses only prefixes from Register directives, or
      // LoadXml throws an XmlException; ASP.NET accepts markup that is not XML and knows the asp
      // prefix without a Register.
      l_xdView.LoadXml("<view " + l_sNamespaces + ">" + m_rxDirective.Replace(l_sMarkup, "") + "</view>");

      Type l_oType = ServerApplication.FindType(l_sInherits);
      if (l_oType == null) throw new InvalidOperationException("No code-behind class " + l_sInherits + " for " + p_sUrl + ".");
      Control l_objView = (Control)Activator.CreateInstance(l_oType);
      System.Web.UI.Page l_objPage = l_objView as System.Web.UI.Page;
      if (l_objPage == null)
      {
        l_objPage = new Welririx.UI.Web.Controls.Page();
        l_objPage.Controls.Add(l_objView);
      }
      AddChildren(l_xdView.DocumentElement, l_objView);
      WireFields(l_objView);
      return l_objPage;
    }

    /// <summary>The control with that id under p_objRoot (or p_objRoot itself), searched in depth.</summary>
    public static Control Find(Control p_objRoot, string p_sId)
    {
      if (p_objRoot.ID == p_sId) return p_objRoot;
      foreach (Control l_objChild in p_objRoot.Controls)
      {
        Control l_objFound = Find(l_objChild, p_sId);
        if (l_objFound != null) return l_objFound;
      }
      return null;
    }

    private static void AddChildren(XmlElement p_xeElement, Control p_objParent)
    {
      foreach (XmlNode l_xnChild in p_xeElement.ChildNodes)
      {
        XmlElement l_xeChild = l_xnChild as XmlElement;
        if (l_xeChild == null) continue;
        // Elements without runat="server" and all text are dropped here, and their server children
        // go to p_objParent, whereas ASP.NET keeps such markup as literal controls.
        if (l_xeChild.GetAttribute("runat") != "server")
        {
          AddChildren(l_xeChild, p_objParent);
          continue;
        }
        if (l_xeChild.LocalName == "GridColumn")
        {
          GridColumn l_objColumn = new GridColumn(l_xeChild.GetAttribute("id"), l_xeChild.GetAttribute("Caption"));
          SetProperties(l_objColumn, l_xeChild, null);
          ((Grid)p_objParent).Columns.Add(l_objColumn);
          continue;
        }
        // Types come only from the assembly of GroupArea, with any Assembly in a Register ignored,
        // and form is the only HTML tag mapped: other unprefixed server tags fail to load, where
        // ASP.NET would make an HtmlGenericControl.
        Control l_objControl = l_xeChild.LocalName == "form" ? new System.Web.UI.HtmlControls.HtmlForm()
          : (Control)Activator.CreateInstance(Type.GetType(l_xeChild.NamespaceURI + "." + l_xeChild.LocalName + ", " + typeof(GroupArea).Assembly.FullName, true));
        SetProperties(l_objControl, l_xeChild, l_objControl as WebControl);
        p_objParent.Controls.Add(l_objControl);
        AddChildren(l_xeChild, l_objControl);
      }
    }

    /// <summary>Sets the properties the attributes name; the others go to the control's Attributes, as ASP.NET does.</summary>
    private static void SetProperties(object p_oTarget, XmlElement p_xeElement, WebControl p_objWebControl)
    {
      foreach (XmlAttribute l_xaAttribute in p_xeElement.Attributes)
      {
        string l_sName = l_xaAttribute.LocalName;
        if (l_sName == "runat" || l_xaAttribute.Prefix == "xmlns" || (l_sName == "id" && p_oTarget is GridColumn)) continue;
        if (l_sName == "Items" && p_oTarget is ListControl)
        {
          foreach (string l_sItem in l_xaAttribute.Value.Split(',')) ((ListControl)p_oTarget).Items.Add(l_sItem.Trim());
          continue;
        }
        PropertyInfo l_oProperty = p_oTarget.GetType().GetProperty(l_sName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        if (l_oProperty != null && l_oProperty.CanWrite && l_oProperty.GetSetMethod() != null)
        {
          l_oProperty.SetValue(p_oTarget, TypeDescriptor.GetConverter(l_oProperty.PropertyType).ConvertFromInvariantString(l_xaAttribute.Value), null);
        }
        else if (p_objWebControl != null)
        {
          p_objWebControl.Attributes[l_sName] = l_xaAttribute.Value;
        }
      }
    }

    /// <summary>Gives the code-behind's control fields the controls of the same id.</summary>
    private static void WireFields(Control p_objView)
    {
      foreach (FieldInfo l_oField in p_objView.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
      {
        Control l_objControl = Find(p_objView, l_oField.Name);
        if (l_objControl != null && !l_oField.IsPrivate && l_oField.FieldType.IsInstanceOfType(l_objControl)) l_oField.SetValue(p_objView, l_objControl);
      }
    }
  }
}
