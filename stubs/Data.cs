// Stand-in for the Welririx application server (not the product's code): the query operatives of searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Welririx.Core.Data
{
  #region Enums

  /// <summary>
  /// How an operative compares its column with its value.
  /// </summary>
  public enum ComparisonOperator
  {
    Like,
    NullDate,
    GreaterThanOrEqualTo
  }

  /// <summary>
  /// How a nest joins what stands before and after it (that spelling).
  /// </summary>
  public enum Concatinator
  {
    And,
    None
  }

  #endregion

  #region Operatives

  /// <summary>
  /// One condition of a query, evaluated against a row.
  /// </summary>
  public abstract class DBOperative
  {
    /// <summary>Whether the row, given by the value of each common id, meets the condition.</summary>
    public abstract bool Matches(Func<string, object> p_fnValueOf);
  }

  /// <summary>
  /// A list of conditions, all of which must hold (AND).
  /// </summary>
  public class DBOperativeCollection : DBOperative, IEnumerable<DBOperative>
  {
    private readonly List<DBOperative> m_lstOperatives = new List<DBOperative>();

    public void Add(DBOperative p_objOperative)
    {
      m_lstOperatives.Add(p_objOperative);
    }

    public int Count
    {
      get { return m_lstOperatives.Count; }
    }

    public override bool Matches(Func<string, object> p_fnValueOf)
    {
      foreach (DBOperative l_objOperative in m_lstOperatives)
      {
        if (!l_objOperative.Matches(p_fnValueOf)) return false;
      }
      return true;
    }

    public IEnumerator<DBOperative> GetEnumerator()
    {
      return m_lstOperatives.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

  /// <summary>
  /// A condition on the column that a common id names ("Contact.Identity.LastName").
  /// </summary>
  public class IDOperativeByCommonID : DBOperative
  {
    public IDOperativeByCommonID(string p_sProductFamily, string p_sCommonID, ComparisonOperator p_eOperator, object p_oValue)
    {
      ProductFamily = p_sProductFamily ?? NullDefault.StringDefault;
      CommonID = p_sCommonID ?? NullDefault.StringDefault;
      Operator = p_eOperator;
      Value = p_oValue;
    }

    public string ProductFamily { get; private set; }
    public string CommonID { get; private set; }
    public ComparisonOperator Operator { get; private set; }
    public object Value { get; private set; }

    /// <summary>
    /// Like: case-insensitive prefix match, '*' and '%' standing for any text; NullDate: the column is null;
    /// GreaterThanOrEqualTo: a date, number or text at least the value (a null column fails).
    /// </summary>
    public override bool Matches(Func<string, object> p_fnValueOf)
    {
      object l_oColumn = p_fnValueOf(CommonID);
      bool l_bNull = l_oColumn == null || l_oColumn is DBNull;
      switch (Operator)
      {
        case ComparisonOperator.Like:
          return IsLike(Converter.CastToString(l_oColumn), Converter.CastToString(Value));
        case ComparisonOperator.NullDate:
          return l_bNull;
        case ComparisonOperator.GreaterThanOrEqualTo:
          return !l_bNull && Compare(l_oColumn, Value) >= 0;
        default:
          return false;
      }
    }

    /// <summary>Whether a text starts like the pattern ('*' and '%' are wildcards), ignoring case.</summary>
    public static bool IsLike(string p_sText, string p_sPattern)
    {
      string l_sRegex = "^" + Regex.Escape(p_sPattern ?? NullDefault.StringDefault).Replace("\\*", ".*").Replace("%", ".*");
      return Regex.IsMatch(p_sText ?? NullDefault.StringDefault, l_sRegex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    private static int Compare(object p_oLeft, object p_oRight)
    {
      if (p_oLeft is DateTime || p_oRight is DateTime)
      {
        return Convert.ToDateTime(p_oLeft, CultureInfo.InvariantCulture).CompareTo(Convert.ToDateTime(p_oRight, CultureInfo.InvariantCulture));
      }
      if (IsNumber(p_oLeft) && IsNumber(p_oRight))
      {
        return Converter.CastToDouble(p_oLeft).CompareTo(Converter.CastToDouble(p_oRight));
      }
      return string.Compare(Converter.CastToString(p_oLeft), Converter.CastToString(p_oRight), StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsNumber(object p_oValue)
    {
      return p_oValue is int || p_oValue is long || p_oValue is decimal || p_oValue is double || p_oValue is float || p_oValue is short;
    }
  }

  /// <summary>
  /// A parenthesised group: its members are alternatives (OR); an empty group holds.
  /// </summary>
  public class IDOpNestCollection : DBOperative
  {
    private readonly DBOperativeCollection m_objInner;

    public IDOpNestCollection(DBOperativeCollection p_objInner, Concatinator p_eBefore, Concatinator p_eAfter)
    {
      m_objInner = p_objInner ?? new DBOperativeCollection();
      Before = p_eBefore;
      After = p_eAfter;
    }

    public Concatinator Before { get; private set; }
    public Concatinator After { get; private set; }

    public override bool Matches(Func<string, object> p_fnValueOf)
    {
      if (m_objInner.Count == 0) return true;
      foreach (DBOperative l_objOperative in m_objInner)
      {
        if (l_objOperative.Matches(p_fnValueOf)) return true;
      }
      return false;
    }
  }

  #endregion
}
