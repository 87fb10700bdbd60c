/*
 * End-to-end tests that start the built ProcedoCLI.dll through dotnet in a fresh temporary folder,
 * with a stubs directory put first on PATH, and compare the lines it prints. Each test chains
 * several runs as separate processes: fetch a page from a one-shot local HTTP server, select nodes
 * by XPath, then read text or attributes. Later runs see earlier results only through what the CLI
 * leaves in the working folder, so the order of runs within a test matters. xUnit builds a new
 * instance per test, so each test gets its own folder, removed in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ProcedoCLI.Tests
{
    /// <summary>
    /// Runs the built ProcedoCLI as a user does, in a working
    /// folder of its own that holds fetcher.js, with stubs/
    /// on PATH, and reads what it prints.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so the folder exists when fetcher.js is
        /// copied into it.
        /// </summary>
        string workDir = Directory.CreateTempSubdirectory("procedo").FullName;

        public ProgramTests()
        {
            // The CLI runs with this folder as its working directory, so it needs its own copy of
            // fetcher.js here.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "fetcher.js"), Path.Combine(workDir, "fetcher.js"));
        }

        public void Dispose()
        {
            // Recursive delete also removes anything the runs wrote into the folder.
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
            var stubs = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs from the test output folder until an ancestor contains a stubs directory.
            while (!Directory.Exists(Path.Combine(stubs.FullName, "stubs")))
            {
                stubs = stubs.Parent;
            }
            // Prepending lets the stubs shadow programs of the same name found later on PATH.
            info.Environment["PATH"] = Path.Combine(stubs.FullName, "stubs") + Path.PathSeparator + info.Environment["PATH"];
            using (var process = Process.Start(info))
            {
                // Reading to the end before WaitForExit keeps a full output pipe from blocking the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Trimming removes the carriage returns of CRLF output, and empty lines are
                // dropped, so a silent run yields an empty array.
                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            }
        }

        /// <summary>
        /// Serves the page once on a free port of 127.0.0.1
        /// and returns its URL.
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        string Serve(string page)
        {
            // Port 0 makes the OS pick a free port; the probe is stopped so HttpListener can bind
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Answers one request and then stops, so each URL can be fetched only once.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(page));
                context.Response.Close();
                listener.Stop();
            });
            return url;
        }

        /// <summary>
        /// Upper-case P and A must still match //p and //a, and only the first link has a title.
        /// </summary>
        const string Links = "<html><body><a href=\"/one\" title=\"first\">One</a><P><A href=\"/two\">Two</A> too</P></body></html>";

        [Fact]
        public void FetchSelectListAndRead()
        {
            Assert.Empty(Run("-g", "data", Serve(Links)));
            Assert.Empty(Run("-s", "node", "list", "//a"));
            Assert.Equal(new[] { "/one", "/two" }, Run("-g", "attr", "href"));
            // An element without the attribute prints "null".
            Assert.Equal(new[] { "first", "null" }, Run("-g", "attr", "title"));
            Assert.Equal(new[] { "One", "Two" }, Run("-g", "text"));
            // The selected text node has no href, so the later attr run prints "null".
            Assert.Empty(Run("-s", "node", "list", "//p/text()"));
            Assert.Equal(new[] { "too" }, Run("-g", "text"));
            Assert.Equal(new[] { "null" }, Run("-g", "attr", "href"));
        }

        [Fact]
        public void SelectWithoutListKeepsFirstMatch()
        {
            Run("-g", "data", Serve(Links));
            // Without list only the first of the two links is kept.
            Assert.Empty(Run("-s", "node", "//a"));
            Assert.Equal(new[] { "One" }, Run("-g", "text"));
        }

        [Fact]
        public void FailuresPrintTheirMessages()
        {
            Assert.Equal(new[] { "Please enter a valid URL..." }, Run("-g", "data"));
            Assert.Equal(new[] { "Please enter a valid URL..." }, Run("-g", "data", Serve("<html><body></body></html>")));
            // Nothing was fetched in this fresh folder, so the selection fails.
            Assert.Equal(new[] { "Couldn't find nodes matching the XPATH..." }, Run("-s", "node", "//a"));
        }

        [Fact]
        public void UnknownCommandsAreNamed()
        {
            // With no arguments the command name is empty and the leading space is trimmed.
            Assert.Equal(new[] { "is not a valid command" }, Run());
            Assert.Equal(new[] { "-x is not a valid command" }, Run("-x"));
            Assert.Equal(new[] { "nothing is not a valid sub command for -g" }, Run("-g", "nothing"));
            Assert.Equal(new[] { "nothing is not a valid sub command for -s" }, Run("-s", "nothing"));
        }
    }
}
