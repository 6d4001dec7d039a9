/*
 * Runs the agent executable end to end through AgentRoot. Each test builds a fresh root directory,
 * writes script sources, a window file and registry settings, then launches the agent and checks
 * the text of its log. The settings live under one machine-wide registry key. These tests share
 * the "ProductKey" collection with the other tests that touch that key, so xUnit does not run them
 * in parallel with those tests.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests.RenriLix
{
    [Collection("ProductKey")]
    public class AgentProcessTests
    {
        /// <summary>
        /// Read from the sample folder beside the test binaries when the class is first used, and
        /// written into each new root's scripts folder.
        /// </summary>
        static readonly string SampleScript = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "sample", "ScriptSample.cs"));

        [Fact]
        public void TheAgentCompilesAndLoadsTheSampleScriptWhichGetsTheBrowsersEvents()
        {
            AgentRoot root = new AgentRoot();
            root.Script("ScriptSample.cs", SampleScript);
            root.Window(7, "http://start.example/");
            root.Settings(true, 0x0005E260);

            // Run returns once the log contains this text, so the last expected event is the stop
            // condition. The earlier lines can be asserted afterwards because the whole log is
            // read.
            string log = root.Run("ScriptSample: DocumentComplete http://start.example/");

            Assert.Contains("Credentials found: 1", log);
            Assert.Contains("Compile done, Success: 1, Errors: 0", log);
            Assert.Contains("ScriptSample: logon mode Default, credential UserName 'alice', variable Domain 'EXAMPLE'", log);
            Assert.Contains("Loading done, Success: 1, Errors: 0", log);
            Assert.Contains("ScriptSample: BeforeNavigate2 http://start.example/", log);
            Assert.Contains("ScriptSample: NavigateComplete2 http://start.example/", log);
            Assert.Contains("ScriptSample: DocumentComplete http://start.example/", log);
            // The compiled script is written next to its source in the root's scripts folder.
            Assert.True(File.Exists(Path.Combine(root.Dir, "scripts", "ScriptSample.dll")));
        }

        [Fact]
        public void WithoutTheEnableSSOSwitchAnUnsignedScriptIsNotLoaded()
        {
            AgentRoot root = new AgentRoot();
            root.Script("ScriptSample.cs", SampleScript);
            // Same script as the first test, but EnableSSO is 1 and no window file is written.
            // Compilation still succeeds, but the loader reports a failed signature check and
            // loads nothing.
            root.Settings(true, 1);

            string log = root.Run("Loading done");

            Assert.Contains("Compile done, Success: 1, Errors: 0", log);
            Assert.Contains("ScriptSample.dll, signature validation failed!", log);
            Assert.Contains("Loading done, Success: 0, Errors: 0", log);
            Assert.DoesNotContain("ScriptSample: logon mode", log);
        }

        [Fact]
        public void NoLogonClientOrNoRootPathStopsTheStart()
        {
            AgentRoot root = new AgentRoot();
            // Deleting the whole key makes the agent stop before it looks for a root path.
            Registry.LocalMachine.DeleteSubKeyTree(AgentRoot.ProductKey, false);
            Assert.Contains("ERROR No matching Logon Client installation found!", root.Run("No matching Logon Client"));

            // Settings(false, ...) writes the key without MSSORootPath. The missing "Credentials
            // found" line shows the agent stops before reading credentials.
            root.Settings(false, 0x0005E260);
            string log = root.Run("MSSORootPath is not set!");
            Assert.Contains("ERROR MSSORootPath is not set!", log);
            Assert.DoesNotContain("Credentials found", log);
        }
    }
}
