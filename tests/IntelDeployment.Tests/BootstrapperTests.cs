/*
 * Runs each bootstrapper application (CAS, OLED, RSTe) end to end through the BurnHost engine.
 * Start turns a space-separated command line into an Engine, runs it on the application's build
 * folder under Root and returns it, so the tests assert on its ExitCode, Variables, Lines and
 * Packages. Two checks start a separate mono process instead: one lists the assemblies mono loads,
 * and one runs unprivileged through setpriv. CasEntry sets the SSD environment variables only for
 * its own run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using BurnHost;
using Xunit;

namespace Intel.Deployment.Tests
{
    /// <summary>Starts the applications through the Burn stand-in: factory, Run, engine callbacks.</summary>
    public class BootstrapperTests
    {
        static readonly string Root = FindRoot();

        static string FindRoot()
        {
            // Climbs from the test assembly's folder one parent at a time; if no folder above it
            // holds IntelDeployment.slnx, GetDirectoryName ends at null and Path.Combine throws
            // during type initialisation.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "IntelDeployment.slnx"))) root = Path.GetDirectoryName(root);
            return root;
        }

        /// <summary>Runs the application with the arguments (space-separated), as version 1.0.0.0 unless given.</summary>
        public static Engine Start(string application, string args)
        {
            // Splitting on spaces means no argument can hold a space; RemoveEmptyEntries drops the
            // empty piece a trailing space leaves, as in CasEntry called with no extra arguments.
            var list = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // BurnHost's usage text lists --version=V as required, so a default is added unless
            // the caller passes one (RsteStopsWhenThisVersionIsRegisteredButNotInstalled does).
            if (!list.Any(arg => arg.StartsWith("--version="))) list.Add("--version=1.0.0.0");
            // Same split as BurnHost's Main: the switches go to the Engine constructor and the
            // folder to Run. An ArgumentException, which Main would print, escapes here and fails
            // the test.
            var engine = new Engine(list);
            engine.Run(Path.Combine(Root, "002_IntelDeploymentBootstrapper", "bin", application));
            return engine;
        }

        static string Variable(Engine engine, string name)
        {
            string value;
            // Null means the engine never set the variable, so tests can tell that apart from a
            // variable blanked to "".
            return engine.Variables.TryGetValue(name, out value) ? value : null;
        }

        [Fact]
        public void SilentRunGoesFromCommandLineToApplyWithoutWpf()
        {
            var engine = Start("RSTe", "/quiet -nogui -IASM_HOST srv --package=Driver,Absent NAME=VALUE");

            Assert.Equal(0, engine.ExitCode);
            Assert.Equal("1", engine.Variables["RSTe_SuppressGUI"]);
            Assert.Equal("VALUE", engine.Variables["NAME"]);
            // Unescaped this reads /s /v/qn /v"HOST=\"srv\"": the silent prefix for /quiet, then
            // -IASM_HOST's value in escaped quotes inside one /v"...".
            Assert.Equal("/s /v/qn /v\"HOST=\\\"srv\\\"\"", engine.Variables["ASMCommand"]);
            Assert.Equal("5", engine.Variables["WixBundleAction"]);
            Assert.Equal(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ActionState.Install, engine.Packages.Single().Execute);

            // Mono lists each assembly it loads; a process of its own, since other runs here load WPF.
            var start = new ProcessStartInfo("mono", "stubs/BurnHost/bin/BurnHost.exe 002_IntelDeploymentBootstrapper/bin/RSTe /quiet --version=1.0.0.0")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Root };
            // This level and mask make mono log each assembly it loads; the test reads that log
            // from standard output.
            start.EnvironmentVariables["MONO_LOG_LEVEL"] = "info";
            start.EnvironmentVariables["MONO_LOG_MASK"] = "asm";
            using (var process = Process.Start(start))
            {
                // The output is read to its end before WaitForExit, so a full pipe cannot stall
                // the child.
                var loaded = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("Intel.Deployment.Bootstrapper.RSTe.dll", loaded);
                Assert.DoesNotMatch("PresentationFramework|PresentationCore|WindowsBase|System.Xaml", loaded);
            }
        }

        #region CAS

        /// <summary>
        /// Ends in a space so a case's arguments can be appended directly; VersionNT64 and
        /// SkuFeatureSet are plain NAME=VALUE engine variables.
        /// </summary>
        const string CasUpdate = "/quiet -action Update VersionNT64=603 SkuFeatureSet=Full ";

        /// <summary>
        /// SkuOS picks the NTProductType check. MultiOS skips it, Workstation accepts 1 and refuses
        /// 3, and Enterprise accepts 2 and refuses 1. Workstation with no NTProductType variable
        /// stops the run, because the variable can't be read.
        /// </summary>
        [Theory]
        [InlineData("-action UpdateReboot", 1639, "The 'UpdateReboot' command functionality is not implemented")]
        [InlineData("SkuOS=MultiOS -forcedowngrade", 1639, "This setup program does not allow downgrades.")]
        [InlineData("SkuOS=MultiOS", 0, "Skipping NTProductType check.")]
        [InlineData("SkuOS=Workstation NTProductType=1", 0, "System NTProductType: 1")]
        [InlineData("SkuOS=Workstation NTProductType=3", 20002, "This setup package does not support this system. (error 20002)")]
        [InlineData("SkuOS=Enterprise NTProductType=2", 0, "System NTProductType: 2")]
        [InlineData("SkuOS=Enterprise NTProductType=1", 20002, "The system NTProductType does not match")]
        [InlineData("SkuOS=Workstation", 1639, "Unable to retrieve variable: NTProductType")]
        public void CasRefusesCommandLinesAndSystemsItDoesNotSupport(string args, int exitCode, string logged)
        {
            var engine = Start("CAS", CasUpdate + args);

            Assert.Equal(exitCode, engine.ExitCode);
            Assert.Contains(engine.Lines, line => line.Contains(logged));
        }

        [Fact]
        public void CasSetsItsDefaultsAndBlanksTwoHelpSwitches()
        {
            var engine = Start("CAS", "/quiet IIFCommonUI_HelpView_Switch_5=Log IIFCommonUI_HelpView_Switch_6=Quiet IIFCommonUI_HelpView_Switch_7=Repair");

            Assert.Equal(0, engine.ExitCode);
            Assert.Equal("0", Variable(engine, "IIF_IgnoreCertificateRequirement"));
            Assert.Equal("0", Variable(engine, "IIF_IgnoreCacheStoppedRequirement"));
            // Switches 5 (Log) and 7 (Repair) come back blanked, while 6 keeps Quiet.
            Assert.Equal(new[] { "", "Quiet", "" }, new[] { 5, 6, 7 }.Select(index => Variable(engine, "IIFCommonUI_HelpView_Switch_" + index)));
        }

        static bool Elevated
        {
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }

        /// <summary>
        /// The counts are process environment variables, set for this one run and removed in
        /// finally (null deletes them), so later tests start without them.
        /// </summary>
        static Engine CasEntry(string ssdCount2, string ssdCount, string args = "")
        {
            Environment.SetEnvironmentVariable("INTEL_SSD_COUNT2", ssdCount2);
            Environment.SetEnvironmentVariable("INTEL_SSD_COUNT", ssdCount);
            try
            {
                return Start("CAS", "/quiet -action Update SkuOS=MultiOS VersionNT64=603 SkuFeatureSet=Entry " + args);
            }
            finally
            {
                Environment.SetEnvironmentVariable("INTEL_SSD_COUNT2", null);
                Environment.SetEnvironmentVariable("INTEL_SSD_COUNT", null);
            }
        }

        /// <summary>Runs CAS's Entry update as the user nobody (not elevated), from a copy that nobody can read.</summary>
        static string CasEntryNotElevated(string ssdCount2)
        {
            // The copy holds bin (BurnHost's build) and CAS side by side, to match the relative
            // paths in the command below; only the files directly in each folder are copied.
            var copy = Path.Combine("/tmp", Path.GetRandomFileName());
            foreach (var folder in new[] { "stubs/BurnHost/bin", "002_IntelDeploymentBootstrapper/bin/CAS" })
            {
                Directory.CreateDirectory(Path.Combine(copy, Path.GetFileName(folder)));
                foreach (var file in Directory.GetFiles(Path.Combine(Root, folder))) File.Copy(file, Path.Combine(copy, Path.GetFileName(folder), Path.GetFileName(file)));
            }
            // setpriv runs mono as uid and gid 65534 with no supplementary groups; changing user
            // this way needs root, which the caller checks first.
            var start = new ProcessStartInfo("setpriv", "--reuid=65534 --regid=65534 --clear-groups mono bin/BurnHost.exe CAS /quiet -action Update SkuOS=MultiOS VersionNT64=603 SkuFeatureSet=Entry --version=1.0.0.0")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = copy };
            start.EnvironmentVariables["INTEL_SSD_COUNT2"] = ssdCount2;
            try
            {
                using (var process = Process.Start(start))
                {
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            finally { Directory.Delete(copy, true); }
        }

        [Fact]
        public void CasChecksTheArchitectureAndTheSsdsOfAnEntryUpdate()
        {
            // Without VersionNT64 a Full update is refused with 20002, the same code as an
            // unsupported NTProductType.
            Assert.Equal(20002, Start("CAS", "/quiet -action Update SkuOS=MultiOS SkuFeatureSet=Full").ExitCode);
            // An older CAS.Entry bundle already present lets the Entry update pass with no SSD
            // counted; INTEL_SSD_COUNT2 at 1 passes whether elevated or not.
            Assert.Equal(0, CasEntry("0", "0", "--related=Old,CAS.Entry,0.9.0.0").ExitCode);
            Assert.Equal(0, CasEntry("1", "0").ExitCode);

            // With no count, the result turns on elevation: 30003 with a no-SSD message when
            // elevated, and 30004 asking to elevate when not. A related CAS.Full bundle doesn't
            // change this, and INTEL_SSD_COUNT alone counts only when elevated.
            int notFound = Elevated ? 30003 : 30004;
            var fresh = CasEntry("0", "0");
            Assert.Equal(notFound, fresh.ExitCode);
            Assert.Contains(fresh.Lines, line => line.Contains(Elevated ? "No Intel SSD detected." : "Please elevate process and try again."));
            Assert.Equal(notFound, CasEntry("0", "0", "--related=Old,CAS.Full,0.9.0.0").ExitCode);
            Assert.Equal(Elevated ? 0 : 30004, CasEntry("0", "1").ExitCode);

            // Only root can use setpriv's user switch; the unprivileged rerun then shows 30004
            // with no count and 0 with INTEL_SSD_COUNT2 at 1.
            if (Elevated && Environment.UserName == "root")
            {
                Assert.Contains("Quit with code 30004", CasEntryNotElevated("0"));
                Assert.Contains("Quit with code 0", CasEntryNotElevated("1"));
            }
        }

        [Theory]
        [InlineData("Absent", "1")]
        [InlineData("Present", "0")]
        public void CasSuppressesTheServiceWhenPlanningInstallsTheKb(string kbState, string suppressed)
        {
            // With KB3033929 Absent the plan installs it and the service start is suppressed
            // ("1"); with it Present the variable stays "0".
            var engine = Start("CAS", CasUpdate + "SkuOS=MultiOS --package=KB3033929," + kbState);

            Assert.Equal(0, engine.ExitCode);
            Assert.Equal(suppressed, engine.Variables["IIF_SupressServiceStart_IntelCAS"]);
        }

        #endregion

        #region OLED

        [Fact]
        public void OledAppliesItsDefaultsAndRefusesWhatItLacks()
        {
            // No display switch means Full, which OLED reassigns to PassiveAtEnd; below,
            // /promptrestart is overridden to Automatic in a quiet run.
            var full = Start("OLED", "");
            Assert.Contains("The initial command specified 'Full' display mode. It has been reassigned to 'PassiveAtEnd'.", full.Lines);
            Assert.Contains(full.Lines, line => line.Contains("display: PassiveAtEnd"));

            var quiet = Start("OLED", "/quiet /promptrestart");
            Assert.Equal(0, quiet.ExitCode);
            Assert.Contains(quiet.Lines, line => line.EndsWith("restart: Automatic"));
            Assert.Equal("Intel OLED", quiet.Variables["WixBundleName"]);

            var layout = Start("OLED", "/quiet /layout");
            Assert.Equal(1639, layout.ExitCode);
            Assert.Contains(layout.Lines, line => line.Contains("The 'Layout' command functionality is not implemented"));

            var active = Start("OLED", "/quiet -display Active");
            Assert.Equal(1639, active.ExitCode);
            Assert.Contains(active.Lines, line => line.Contains("display command functionality is not implemented"));
        }

        #endregion

        #region RSTe

        /// <summary>
        /// Flag switches stand alone and the others take one value; no value starts with '-', which
        /// the loop in RsteSwitchesLandInTheirVariables relies on to tell them apart.
        /// </summary>
        const string AllIasmSwitches = "-IASM_INSTALL_IN_SILENT -IASM_HOST h -IASM_PORT 1 -IASM_OA_AUTH_PROVIDER domain -IASM_HTTPS false -IASM_CERTIFICATE c " +
            "-IASM_WEB_SERVER_INSTALL true -IASM_WEB_SERVER false -IASM_WEB_CONTENT w -IASM_OA_SERVER true -IASM_OA_SERVER_HOST oh -IASM_OA_SERVER_PORT 2 " +
            "-IASM_OA_GRANTS_CODE -IASM_OA_GRANTS_IMPLICIT -IASM_OA_GRANTS_PASSWORD -IASM_AGENT_URL u -IASM_AUTHORIZATION_URL a";

        [Fact]
        public void RsteSwitchesLandInTheirVariables()
        {
            // -asmcommand x goes ahead of /s /v/qn, and this command line ends with restart
            // Automatic, though plain /quiet gives Never.
            var engine = Start("RSTe", "/quiet -nogui -noservice -notray -b -asmcommand x " + AllIasmSwitches);

            Assert.Equal(0, engine.ExitCode);
            Assert.Equal(new[] { "1", "1", "1" }, new[] { "RSTe_SuppressGUI", "RSTe_SuppressService", "RSTe_SuppressTray" }.Select(name => Variable(engine, name)));
            Assert.StartsWith("x /s /v/qn", engine.Variables["ASMCommand"]);
            Assert.Contains(engine.Lines, line => line.EndsWith("restart: Automatic"));
            var iasm = AllIasmSwitches.Split(' ');
            // For example, -IASM_INSTALL_IN_SILENT is followed by -IASM_HOST, so it is a flag and
            // its variable must read "1". -IASM_HOST is followed by h, so IASM_HOST must read "h"
            // and i steps past h.
            for (int i = 0; i < iasm.Length; i++)
            {
                bool flag = i + 1 == iasm.Length || iasm[i + 1].StartsWith("-");
                Assert.Equal(flag ? "1" : iasm[i + 1], Variable(engine, iasm[i].Substring(1)));
                if (!flag) i++;
            }

            var driverOnly = Start("RSTe", "/quiet -installdriveronly");
            Assert.Equal(new[] { "1", "1", "1" }, new[] { "RSTe_SuppressGUI", "RSTe_SuppressService", "RSTe_SuppressTray" }.Select(name => Variable(driverOnly, name)));
        }

        [Theory]
        [InlineData("", "Prompt")]
        [InlineData("/quiet", "Never")]
        [InlineData("/passive", "Never")]
        [InlineData("/quiet -automaticrestart", "Automatic")]
        public void RsteDefaultsTheRestartByDisplay(string args, string restart)
        {
            Assert.Contains(Start("RSTe", args).Lines, line => line.EndsWith("restart: " + restart));
        }

        [Theory]
        [InlineData("-action Cache", "The 'Cache' command functionality is not implemented")]
        [InlineData("-action Compatibility", "The 'Compatibility' command functionality is not implemented")]
        [InlineData("-display Foo", "'Foo' is not a valid value of the switch '-display'.")]
        public void RsteRefusesWhatItLacks(string args, string logged)
        {
            var engine = Start("RSTe", "/quiet " + args);

            // The -display Foo text is what CommandLineParser.Parse throws when a switch's value
            // can't be converted.
            Assert.Equal(1639, engine.ExitCode);
            Assert.Contains(engine.Lines, line => line.Contains(logged));
        }

        /// <summary>
        /// Worked mappings: OA_AUTH_PROVIDER domain gives "2" and local gives "1"; true gives "1"
        /// and false gives ""; WEB_SERVER_INSTALL true gives ADDLOCAL ALL and false gives
        /// RESTful_Service. The second case has no display switch, so it has no /s /v/qn prefix,
        /// and it leaves out switches it doesn't give, except the three OA_GRANTS ones, which
        /// appear as "" once one is set.
        /// </summary>
        [Theory]
        [InlineData("/quiet -asmcommand x " + AllIasmSwitches, "x /s /v/qn /v\"HOST=\\\"h\\\" PORT=\\\"1\\\" OA_AUTH_PROVIDER=\\\"2\\\" HTTPS=\\\"\\\" CERTIFICATE=\\\"c\\\" " +
            "ADDLOCAL=\\\"ALL\\\" WEB_SERVER=\\\"\\\" WEB_CONTENT=\\\"w\\\" OA_SERVER=\\\"1\\\" OA_SERVER_HOST=\\\"oh\\\" OA_SERVER_PORT=\\\"2\\\" " +
            "OA_GRANTS_CODE=\\\"1\\\" OA_GRANTS_IMPLICIT=\\\"1\\\" OA_GRANTS_PASSWORD=\\\"1\\\" AGENT_URL_ARRAY=\\\"u\\\" AUTHORIZATION_URL=\\\"a\\\"\"")]
        [InlineData("-IASM_OA_AUTH_PROVIDER local -IASM_HTTPS true -IASM_WEB_SERVER_INSTALL false -IASM_WEB_SERVER true -IASM_OA_SERVER false -IASM_OA_GRANTS_IMPLICIT",
            "/v\"OA_AUTH_PROVIDER=\\\"1\\\" HTTPS=\\\"1\\\" ADDLOCAL=\\\"RESTful_Service\\\" WEB_SERVER=\\\"1\\\" OA_SERVER=\\\"\\\" " +
            "OA_GRANTS_CODE=\\\"\\\" OA_GRANTS_IMPLICIT=\\\"1\\\" OA_GRANTS_PASSWORD=\\\"\\\"\"")]
        [InlineData("/passive", "/s /v/qn")]
        public void RsteBuildsTheAsmCommand(string args, string asmCommand)
        {
            Assert.Equal(asmCommand, Variable(Start("RSTe", args), "ASMCommand"));
        }

        [Fact]
        public void RsteStopsWhenThisVersionIsRegisteredButNotInstalled()
        {
            // A related bundle at this same version, without --installed, stops the run with 1638;
            // --installed or an older related version lets it reach 0.
            var sameVersion = Start("RSTe", "/quiet --version=1.0.0.0 --related=Other,tag,1.0.0.0");
            Assert.Equal(1638, sameVersion.ExitCode);
            Assert.Contains("Error: Another version of this product is already installed. (error 1638)", sameVersion.Lines);

            Assert.Equal(0, Start("RSTe", "/quiet --installed --version=1.0.0.0").ExitCode);
            Assert.Equal(0, Start("RSTe", "/quiet --version=1.0.0.0 --related=Other,tag,0.9.0.0").ExitCode);
        }

        [Fact]
        public void RsteClearsTheNoRestartHelpText()
        {
            var engine = Start("RSTe", "/quiet IIFCommonUI_HelpView_Switch_1=Quiet IIFCommonUI_HelpView_Switch_2=NoRestart IIFCommonUI_HelpView_Switch_3=NoRestart IIFCommonUI_HelpView_Switch_4=Log");

            // Switches 2 and 3, whose text is NoRestart, come back blanked; Quiet and Log are
            // kept.
            Assert.Equal(new[] { "Quiet", "", "", "Log" }, new[] { 1, 2, 3, 4 }.Select(index => Variable(engine, "IIFCommonUI_HelpView_Switch_" + index)));
        }

        #endregion
    }
}
