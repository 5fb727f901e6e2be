/*
 * Feeds a scripted console session into Program.Main and checks that a badly typed page number
 * only prints a hint, while the later select command still runs and lists account 100-0002.
 */
using System;
using System.IO;
using Welririx.Billing.Example;
using Xunit;

namespace Welririx.Billing.Tests
{
  /// <summary>The start: the console that does the web client's part.</summary>
  public class StartTests
  {
    [Fact]
    public void ANumberMistypedIsRefusedAndTheSessionGoesOn()
    {
      TextReader l_objIn = Console.In;
      TextWriter l_objOut = Console.Out;
      StringWriter l_objOutput = new StringWriter();
      // The console streams are swapped for the run and restored in finally, so later tests keep
      // the real console even if Main throws.
      try
      {
        Console.SetIn(new StringReader("todo Welririx.Billing.EligibleForRefundAccountsListApplet\npage two\nselect 1\n"));
        Console.SetOut(l_objOutput);
        Assert.Equal(0, Program.Main(new string[0]));
      }
      finally
      {
        Console.SetIn(l_objIn);
        Console.SetOut(l_objOut);
      }

      Assert.Contains("page takes whole numbers; type help", l_objOutput.ToString());
      Assert.Contains("> 1. 100-0002", l_objOutput.ToString());
    }
  }
}
