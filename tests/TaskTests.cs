/*
 * Opens, fills and saves the refund-credits-run task through the host's task calls, then reads the
 * stored configuration text back from the Tasks table. A task key of 0 opens a new task, and the
 * key read from Host.Top.TaskKey after SaveTask reopens the saved one. Validation failures,
 * whether a missing field or an unknown code, must leave the Tasks table empty.
 */
using System.Data;
using System.Linq;
using Welririx.Core.Applet.Coordinator;
using Xunit;

namespace Welririx.Billing.Tests
{
  /// <summary>The refund-credits-run task (RefundCreditsTaskManagerApplet) as the task scheduler hosts it.</summary>
  public class TaskTests : HostTest
  {
    /// <summary>
    /// Returns the TaskConfig of the one task row with this key, as text; Single throws if there is
    /// no such row or more than one.
    /// </summary>
    private string SavedConfig(int p_iTaskKey)
    {
      return Table("Tasks").Rows.Cast<DataRow>().Single(l_drRow => (int)l_drRow["TaskKey"] == p_iTaskKey)["TaskConfig"].ToString();
    }

    [Fact]
    public void NewTaskOpensWithItsTaskTypesDefaultConfiguration()
    {
      Ok(Host.OpenTask(RefundTask, 0));

      Assert.Equal("RefundCreditsTaskManager.ascx", Page);
      Assert.Equal("Extract", Value("ddRunType"));
      // Extract is the default run type, and Credit Exceeding stays hidden for it.
      Assert.False(Shown("ebCreditExceeding"));
      Assert.Equal("", Value("ebGroup"));
    }

    [Fact]
    public void SavedConfigurationOpensAgainWithRunAndControlsFilled()
    {
      Ok(Host.OpenTask(RefundTask, 0));
      Ok(Host.SetValue("ddRunType", "ReExtract"));
      Ok(Host.SetValue("ebCreditExceeding", "25.5"));
      Ok(Host.SetValue("ebGroup", "COM"));
      Ok(Host.SetValue("ebAccountClass", "STD"));
      Ok(Host.SaveTask());
      int l_iTaskKey = Host.Top.TaskKey;
      // The configuration is stored as XML-style elements named after each setting, with values
      // written as typed.
      Assert.Contains("<Group>COM</Group>", SavedConfig(l_iTaskKey));
      Assert.Contains("<CreditExceeding>25.5</CreditExceeding>", SavedConfig(l_iTaskKey));

      Ok(Host.OpenTask(RefundTask, l_iTaskKey));

      Assert.Equal("ReExtract", Value("ddRunType"));
      Assert.True(Shown("ebCreditExceeding"));
      Assert.Equal("25.5", Value("ebCreditExceeding"));
      Assert.Equal("COM", Value("ebGroup"));
      Assert.Equal("STD", Value("ebAccountClass"));
    }

    [Fact]
    public void RunTypeShowsAndRequiresCreditExceedingOnlyForReExtract()
    {
      Ok(Host.OpenTask(RefundTask, 0));
      Ok(Host.SetValue("ddRunType", "ReExtract"));
      Assert.True(Shown("ebCreditExceeding"));
      // An empty Credit Exceeding is an error only while ReExtract is chosen; switching back to
      // Extract lets the same save succeed.
      Ok(Host.SetValue("ebCreditExceeding", ""));

      Assert.False(Host.SaveTask().IsSuccess);
      Assert.Contains("Credit Exceeding is required.", Host.Top.Validation);
      Assert.Equal(0, Table("Tasks").Rows.Count);

      Ok(Host.SetValue("ddRunType", "Extract"));
      Assert.False(Shown("ebCreditExceeding"));
      Ok(Host.SaveTask());
      // The Extract run type is stored as 1.
      Assert.Contains("<RefundCreditRunType>1</RefundCreditRunType>", SavedConfig(Host.Top.TaskKey));
    }

    [Theory]
    [InlineData("ebGroup", 100, "The account group is not valid.")]
    [InlineData("ebSubGroup", 200, "The account sub-group is not valid.")]
    [InlineData("ebBillingCycle", 300, "The billing cycle is not valid.")]
    [InlineData("ebAccountArea", 400, "The account area is not valid.")]
    [InlineData("ebAccountClass", 500, "The account class is not valid.")]
    public void UnknownCodeFailsWithItsMessageAndNothingIsSaved(string p_sControl, long p_lCode, string p_sMessage)
    {
      Ok(Host.OpenTask(RefundTask, 0));
      Ok(Host.SetValue(p_sControl, "NOPE"));

      // Each unknown code fails with its own result code, 100 to 500 in steps of 100, and its own
      // message.
      var l_res = Host.SaveTask();

      Assert.Equal(p_lCode, l_res.Code);
      Assert.Equal(p_sMessage, l_res.Description);
      Assert.Equal(0, Table("Tasks").Rows.Count);
    }
  }
}
