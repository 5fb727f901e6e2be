// Stand-in for the CASS address certification service (not the product's code). The service is an outside
// one, sold under the "CASS Certification" licence, which this stand-in never holds: it only refuses.
using Welririx.Core;
using Welririx.Resources;

namespace Welririx.Core.Validation
{
  /// <summary>The CASS configuration: none is set up here.</summary>
  public class CASSSetup
  {
  }

  /// <summary>Validates and standardises postal addresses through CASS.</summary>
  public class CASSHelper
  {
    public CASSHelper(CASSSetup p_objSetup)
    {
    }

    public Result ValidateContact(IContact p_objContact, string p_sEntityName)
    {
      return new Result(this, 0, ResultSeverity.Error, "CASS address certification is not available.");
    }
  }
}
