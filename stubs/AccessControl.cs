// Stand-in for the Welririx application server (not the product's code): the signed-in user and employees.
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.Core.AccessControl
{
  /// <summary>
  /// A user of the server.
  /// </summary>
  public interface IAccessUser
  {
    Employee Employee { get; }
    bool HasPurchasedServerLicense(string p_sLicenseName);
    bool HasLicense(string p_sLicenseName);
  }

  /// <summary>
  /// An employee of the store's Employees table; Name is read from the EmployeeID when it is asked for.
  /// </summary>
  public class Employee : BusinessComponent
  {
    private string m_sEmployeeID = NullDefault.StringDefault;
    private DataRow m_drEmployee;

    public string EmployeeID
    {
      get { return m_sEmployeeID; }
      set { m_sEmployeeID = value ?? NullDefault.StringDefault; m_drEmployee = null; }
    }

    public string Name
    {
      get { return Converter.CastToString(Row == null ? null : Row["Name"]); }
    }

    /// <summary>The highest amount the employee may refund without a supervisor.</summary>
    public decimal ApprovalLimit
    {
      get { return Row == null ? NullDefault.DecimalDefault : (decimal)Converter.CastToDouble(Row["ApprovalLimit"]); }
    }

    public Result LoadByID()
    {
      m_drEmployee = null;
      return Row == null ? Result.NoDataFound : Result.Success;
    }

    private DataRow Row
    {
      get
      {
        if (m_drEmployee == null) m_drEmployee = FindRow("Employees", "EmployeeID", m_sEmployeeID);
        return m_drEmployee;
      }
    }
  }
}

namespace Welririx.AccessControl
{
  /// <summary>
  /// The user signed in to the stand-in server: an employee of the store. No licence is held here,
  /// and nothing can grant one.
  /// </summary>
  public sealed class AccessUser : IAccessUser
  {
    private readonly Employee m_objEmployee;

    public AccessUser(string p_sEmployeeID)
    {
      m_objEmployee = new Employee();
      m_objEmployee.EmployeeID = p_sEmployeeID;
      m_objEmployee.User = this;
    }

    public Employee Employee
    {
      get { return m_objEmployee; }
    }

    public bool HasPurchasedServerLicense(string p_sLicenseName)
    {
      return false;
    }

    public bool HasLicense(string p_sLicenseName)
    {
      return false;
    }
  }
}
