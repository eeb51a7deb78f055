/*
 * Checks that SystemFun.ShowFilePropertys hands a temp file with a non-ASCII name to the shell
 * with the properties verb, by reading the single line expected in the log file named by
 * SHELL32_STUB_LOG.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using FSLib.Windows.Dialogs;
using Xunit;

namespace FSLib.Tests
{
    public class SystemFunTests
    {
        [Fact]
        public void ShowFilePropertys_AsksTheShellForThePropertiesVerb()
        {
            string file = Path.Combine(Path.GetTempPath(), "属性-" + Guid.NewGuid().ToString("N") + ".txt");
            string log = Path.GetTempFileName();
            File.WriteAllText(file, "x");
            try
            {
                Environment.SetEnvironmentVariable("SHELL32_STUB_LOG", log);
                SystemFun.ShowFilePropertys(file);
                // cbSize must equal the marshalled size of SHELLEXECUTEINFO, and the file path
                // must arrive unchanged.
                Assert.Equal(new[] { "verb=properties\tfile=" + file + "\tfMask=12\tcbSize=" + Marshal.SizeOf(typeof(SystemFun.SHELLEXECUTEINFO)) },
                    File.ReadAllLines(log));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SHELL32_STUB_LOG", null);
                File.Delete(file);
                File.Delete(log);
            }
        }
    }
}
