using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ProcedoCLI.Tests
{
    /// <summary>
    /// Runs the built ProcedoCLI as a user does, in a working
    /// folder of its own, and reads what it prints.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        string workDir = Directory.CreateTempSubdirectory("procedo").FullName;

        public void Dispose()
        {
            Directory.Delete(workDir, true);
        }

        /// <summary>
        /// Runs ProcedoCLI with the given arguments and
        /// returns the lines it prints.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        string[] Run(params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ProcedoCLI.dll"));
            foreach (var arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            }
        }

        [Fact]
        public void UnknownCommandsAreNamed()
        {
            Assert.Equal(new[] { "is not a valid command" }, Run());
            Assert.Equal(new[] { "-x is not a valid command" }, Run("-x"));
            Assert.Equal(new[] { "nothing is not a valid sub command for -g" }, Run("-g", "nothing"));
            Assert.Equal(new[] { "nothing is not a valid sub command for -s" }, Run("-s", "nothing"));
        }
    }
}
