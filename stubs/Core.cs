// Stand-in for the Welririx application server (not the product's code): the core types the applets use.
using System;
using System.Globalization;
using System.Resources;
using Welririx.Core.AccessControl;

namespace Welririx.Core
{
  #region Result

  /// <summary>
  /// Severity of a result; every value but None marks a failure.
  /// </summary>
  public enum ResultSeverity
  {
    None,
    Application,
    Error,
    Severe
  }

  /// <summary>
  /// The outcome of a call: success, no data found, or the first failure met.
  /// </summary>
  public class Result
  {
    private readonly long m_lCode;
    private readonly ResultSeverity m_eSeverity;
    private readonly string m_sDescription;
    private readonly bool m_bNoDataFound;

    private Result(long p_lCode, ResultSeverity p_eSeverity, string p_sDescription, bool p_bNoDataFound)
    {
      m_lCode = p_lCode;
      m_eSeverity = p_eSeverity;
      m_sDescription = p_sDescription ?? NullDefault.StringDefault;
      m_bNoDataFound = p_bNoDataFound;
    }

    public Result(object p_oSource, long p_lCode, ResultSeverity p_eSeverity, string p_sDescription)
      : this(p_lCode, p_eSeverity, p_sDescription, false)
    {
      Source = p_oSource;
    }

    public Result(long p_lCode, ResultSeverity p_eSeverity, string p_sDescription)
      : this(p_lCode, p_eSeverity, p_sDescription, false)
    {
    }

    public Result(long p_lCode, ResultSeverity p_eSeverity, string p_sDescription, Exception p_oException)
      : this(p_lCode, p_eSeverity, p_sDescription + (p_oException == null ? "" : " " + p_oException.Message), false)
    {
      Exception = p_oException;
    }

    /// <summary>A fresh success on every read.</summary>
    public static Result Success
    {
      get { return new Result(0, ResultSeverity.None, null, false); }
    }

    /// <summary>A success that found no row.</summary>
    public static Result NoDataFound
    {
      get { return new Result(0, ResultSeverity.None, null, true); }
    }

    public object Source { get; private set; }
    public Exception Exception { get; private set; }
    public bool IsSuccess { get { return m_eSeverity == ResultSeverity.None; } }
    public bool IsNoDataFound { get { return m_bNoDataFound; } }
    public long Code { get { return m_lCode; } }
    public ResultSeverity Severity { get { return m_eSeverity; } }
    public string Description { get { return m_sDescription; } }

    public static Result operator +(Result p_a, Result p_b)
    {
      if (p_a == null) return p_b;
      if (p_b == null) return p_a;
      Result l_oFailure = !p_a.IsSuccess ? p_a : p_b;
      Result l_res = new Result(l_oFailure.m_lCode, l_oFailure.m_eSeverity, l_oFailure.m_sDescription, p_a.m_bNoDataFound || p_b.m_bNoDataFound);
      l_res.Source = l_oFailure.Source;
      l_res.Exception = l_oFailure.Exception;
      return l_res;
    }

    public override string ToString()
    {
      return IsSuccess ? (IsNoDataFound ? "no data found" : "success") : m_eSeverity + " " + m_lCode + ": " + m_sDescription;
    }
  }

  #endregion

  #region Defaults and conversions

  /// <summary>
  /// The values that stand for "not set".
  /// </summary>
  public static class NullDefault
  {
    public const string StringDefault = "";
    public const int IntDefault = 0;
    public const bool BoolDefault = false;
    public const double DoubleDefault = 0.0;
    public const decimal DecimalDefault = 0m;
    public static readonly DateTime DateTimeDefault = DateTime.MinValue;
  }

  /// <summary>
  /// Lenient conversions: null and DBNull become the defaults, enums their names or numbers.
  /// </summary>
  public static class Converter
  {
    public static string CastToString(object p_oValue)
    {
      if (p_oValue == null || p_oValue is DBNull) return NullDefault.StringDefault;
      if (p_oValue is double) return ((double)p_oValue).ToString("R", CultureInfo.InvariantCulture);
      IFormattable l_oFormattable = p_oValue as IFormattable;
      if (l_oFormattable != null && !(p_oValue is Enum) && !(p_oValue is DateTime)) return l_oFormattable.ToString(null, CultureInfo.InvariantCulture);
      return p_oValue.ToString();
    }

    public static int CastToInt(object p_oValue)
    {
      if (p_oValue == null || p_oValue is DBNull) return NullDefault.IntDefault;
      if (p_oValue is Enum) return Convert.ToInt32(p_oValue);
      if (p_oValue is string)
      {
        int l_iValue;
        if (int.TryParse((string)p_oValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out l_iValue)) return l_iValue;
        return (int)CastToDouble(p_oValue);
      }
      try { return Convert.ToInt32(p_oValue, CultureInfo.InvariantCulture); }
      catch (Exception) { return NullDefault.IntDefault; }
    }

    public static double CastToDouble(object p_oValue)
    {
      if (p_oValue == null || p_oValue is DBNull) return NullDefault.DoubleDefault;
      if (p_oValue is string)
      {
        double l_dValue;
        return double.TryParse((string)p_oValue, NumberStyles.Float, CultureInfo.InvariantCulture, out l_dValue) ? l_dValue : NullDefault.DoubleDefault;
      }
      try { return Convert.ToDouble(p_oValue, CultureInfo.InvariantCulture); }
      catch (Exception) { return NullDefault.DoubleDefault; }
    }
  }

  /// <summary>
  /// String helpers.
  /// </summary>
  public static class StringExtensions
  {
    public static bool IsNullOrWhitespace(this string p_sValue)
    {
      return string.IsNullOrWhiteSpace(p_sValue);
    }
  }

  #endregion

  #region Strings

  /// <summary>
  /// The localized string table: each owner's strings come from the resources named after its type.
  /// </summary>
  public class StringTable
  {
    public Result LoadLocalString(ref string p_sText, object p_oOwner, string p_sId, params string[] p_sArgs)
    {
      string l_sText;
      try
      {
        l_sText = new ResourceManager(p_oOwner.GetType()).GetString(p_sId, CultureInfo.CurrentUICulture);
      }
      catch (MissingManifestResourceException l_oException)
      {
        return new Result(0, ResultSeverity.Error, "No string resources for " + p_oOwner.GetType().FullName + ".", l_oException);
      }
      if (l_sText != null)
      {
        p_sText = p_sArgs != null && p_sArgs.Length > 0 ? string.Format(CultureInfo.CurrentCulture, l_sText, p_sArgs) : l_sText;
      }
      return Result.Success;
    }
  }

  #endregion

  #region Server application

  /// <summary>
  /// The server: component creation by moniker or interface, the strings and the clock.
  /// </summary>
  public static class ServerApplication
  {
    private static readonly StringTable m_objStrings = new StringTable();

    public static StringTable Strings
    {
      get { return m_objStrings; }
    }

    /// <summary>The user signed in to the server.</summary>
    public static IAccessUser CurrentUser { get; set; }

    public static DateTime GetDateNow()
    {
      return DateTime.Now;
    }

    /// <summary>
    /// Creates the component that a moniker names ("Welririx.Billing.Refund"), or null.
    /// </summary>
    public static object NewComponent(string p_sMoniker, IAccessUser p_objUser)
    {
      Type l_oType = FindType(p_sMoniker);
      if (l_oType == null || l_oType.IsAbstract || l_oType.GetConstructor(Type.EmptyTypes) == null) return null;
      object l_oComponent = Activator.CreateInstance(l_oType);
      Business.BusinessComponent l_objBusiness = l_oComponent as Business.BusinessComponent;
      if (l_objBusiness != null) l_objBusiness.User = p_objUser ?? CurrentUser;
      return l_oComponent;
    }

    /// <summary>
    /// Creates the component that implements interface T: IAccount names Welririx.Billing.Account.
    /// </summary>
    public static T NewComponent<T>()
    {
      return NewComponent<T>(CurrentUser);
    }

    public static T NewComponent<T>(IAccessUser p_objUser)
    {
      Type l_oInterface = typeof(T);
      string l_sName = l_oInterface.Name.StartsWith("I") ? l_oInterface.Name.Substring(1) : l_oInterface.Name;
      return (T)NewComponent(l_oInterface.Namespace + "." + l_sName, p_objUser);
    }

    /// <summary>
    /// Finds a type by its full name in the loaded assemblies, loading those beside the server when needed.
    /// </summary>
    public static Type FindType(string p_sFullName)
    {
      foreach (System.Reflection.Assembly l_oAssembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        Type l_oType = l_oAssembly.GetType(p_sFullName);
        if (l_oType != null) return l_oType;
      }
      foreach (string l_sFile in System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Welririx*.dll"))
      {
        Type l_oType = System.Reflection.Assembly.LoadFrom(l_sFile).GetType(p_sFullName);
        if (l_oType != null) return l_oType;
      }
      return null;
    }
  }

  #endregion
}
