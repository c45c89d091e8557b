// Stand-in for WiX's Burn engine, the Windows program that loads a bootstrapper application. It does
// Burn's part and no more: loads the application from its folder through BootstrapperCore's factory, in
// an AppDomain with the folder's BootstrapperCore.config; keeps the variables; hands Burn's own switches
// to the Command; runs Detect, Plan and Apply by calling the application's callbacks in Burn's order, on
// an engine thread, with the bundle state it is given; writes the log to standard output; and ends with
// the code passed to Quit. It installs nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnHost
{
    public class RelatedBundle
    {
        public string Id, Tag;
        public Version Version;
        public RelationType Relation;
    }

    public class Package
    {
        public string Id;
        public PackageState State;
        public RequestState Requested;
        public ActionState Execute;
    }

    public class Engine : MarshalByRefObject, IBootstrapperEngine
    {
        const int S_OK = 0, E_NOTFOUND = unchecked((int)0x80070490), E_MOREDATA = unchecked((int)0x800700EA), E_NOTIMPL = unchecked((int)0x80004001), E_TYPEMISMATCH = unchecked((int)0x80020005);
        static readonly HashSet<string> QuietSwitches = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "q", "quiet", "s", "silent" };

        public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
        public readonly List<RelatedBundle> RelatedBundles = new List<RelatedBundle>();
        public readonly List<Package> Packages = new List<Package>();
        public bool Installed;
        public LaunchAction Action = LaunchAction.Install;
        public Display Display = Display.Full;
        public Restart Restart = Restart.Unknown;
        public string LayoutDirectory;
        /// <summary>The application's own arguments: what Burn doesn't take.</summary>
        public readonly List<string> CommandLine = new List<string>();
        public int ExitCode;
        /// <summary>The log's lines, as written to standard output.</summary>
        public readonly List<string> Lines = new List<string>();

        IBootstrapperApplication application;
        readonly ManualResetEvent quit = new ManualResetEvent(false);
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        /// <summary>Reads Burn's switches, NAME=VALUE variables and the bundle state:
        /// --installed, --version=V, --related=ID,TAG,VERSION[,RELATION], --package=ID,STATE, --state=FILE
        /// (a file of such arguments, one a line, # starting a comment). Every other argument is the application's.</summary>
        public Engine(IEnumerable<string> args)
        {
            var list = args.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                string arg = list[i], name = arg.StartsWith("--") ? null : arg.TrimStart('-', '/');
                if (arg.StartsWith("--state="))
                {
                    list.InsertRange(i + 1, File.ReadAllLines(arg.Substring(8)).Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#")));
                }
                else if (arg == "--installed") Installed = true;
                else if (arg.StartsWith("--version=")) Variables["WixBundleVersion"] = Version.Parse(arg.Substring(10)).ToString();
                else if (arg.StartsWith("--related="))
                {
                    var parts = arg.Substring(10).Split(',');
                    RelatedBundles.Add(new RelatedBundle { Id = parts[0], Tag = parts[1], Version = Version.Parse(parts[2]), Relation = parts.Length > 3 ? Parse<RelationType>(parts[3]) : RelationType.Upgrade });
                }
                else if (arg.StartsWith("--package="))
                {
                    var parts = arg.Substring(10).Split(',');
                    Packages.Add(new Package { Id = parts[0], State = Parse<PackageState>(parts[1]) });
                }
                else if (arg.StartsWith("--")) throw new ArgumentException("Unknown option " + arg);
                else if (arg != name && QuietSwitches.Contains(name)) SetDisplay(Display.None);
                else if (arg != name && name.Equals("passive", StringComparison.OrdinalIgnoreCase)) SetDisplay(Display.Passive);
                else if (arg != name && name.Equals("norestart", StringComparison.OrdinalIgnoreCase)) Restart = Restart.Never;
                else if (arg != name && name.Equals("forcerestart", StringComparison.OrdinalIgnoreCase)) Restart = Restart.Always;
                else if (arg != name && name.Equals("promptrestart", StringComparison.OrdinalIgnoreCase)) Restart = Restart.Prompt;
                else if (arg != name && (name == "?" || name.Equals("help", StringComparison.OrdinalIgnoreCase))) Action = LaunchAction.Help;
                else if (arg != name && new[] { "install", "uninstall", "repair", "modify", "layout" }.Contains(name.ToLowerInvariant()))
                {
                    Action = Parse<LaunchAction>(name);
                    if (Action == LaunchAction.Layout && i + 1 < list.Count && !list[i + 1].StartsWith("-") && !list[i + 1].StartsWith("/")) LayoutDirectory = list[++i];
                }
                else if (arg != name && (name.Equals("log", StringComparison.OrdinalIgnoreCase) || name == "l")) i++; // the log goes to standard output
                else if (IsVariable(arg)) Variables[arg.Substring(0, arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);
                else CommandLine.Add(arg);
            }
            // A bundle always has its version: Burn reads it from the bundle itself.
            if (!Variables.ContainsKey("WixBundleVersion")) throw new ArgumentException("The bundle's version is missing: give --version=V.");
        }

        static T Parse<T>(string value) { return (T)Enum.Parse(typeof(T), value, true); }

        static bool IsVariable(string arg)
        {
            int equals = arg.IndexOf('=');
            return equals > 0 && arg.Take(equals).All(c => Char.IsLetterOrDigit(c) || c == '_' || c == '.');
        }

        void SetDisplay(Display display)
        {
            Display = display;
            // Burn restarts on its own in its quiet and passive displays unless told otherwise.
            if (Restart == Restart.Unknown) Restart = Restart.Automatic;
        }

        /// <summary>Loads the application from its folder, starts it, and returns the code it quits with.</summary>
        public int Run(string applicationFolder)
        {
            applicationFolder = Path.GetFullPath(applicationFolder);
            var setup = new AppDomainSetup { ApplicationBase = applicationFolder, ConfigurationFile = Path.Combine(applicationFolder, "BootstrapperCore.config") };
            var domain = AppDomain.CreateDomain("BootstrapperApplication", null, setup);
            var factory = (IBootstrapperApplicationFactory)domain.CreateInstanceAndUnwrap("BootstrapperCore", typeof(BootstrapperApplicationFactory).FullName);

            object command = new Command();
            SetField(command, "action", Action);
            SetField(command, "display", Display);
            SetField(command, "restart", Restart);
            SetField(command, "wzCommandLine", String.Join(" ", CommandLine.Select(arg => arg.Contains(' ') || arg.Length == 0 ? "\"" + arg.Replace("\"", "\\\"") + "\"" : arg)));
            SetField(command, "wzLayoutDirectory", LayoutDirectory);
            var startCommand = (Command)command;

            var engineThread = new Thread(() => { foreach (var step in work.GetConsumingEnumerable()) step(); }) { IsBackground = true };
            engineThread.Start();
            application = factory.Create(this, ref startCommand);
            application.OnStartup();
            quit.WaitOne();
            application.OnShutdown();
            work.CompleteAdding();
            return ExitCode;
        }

        static void SetField(object command, string name, object value)
        {
            typeof(Command).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(command, value);
        }

        public void Log(LogLevel level, string message)
        {
            lock (Lines) Lines.Add(message);
            Console.WriteLine("[{0}] {1}", level, message);
        }

        public void Quit(int exitCode)
        {
            ExitCode = exitCode;
            Log(LogLevel.Standard, "Quit with code " + exitCode);
            quit.Set();
        }

        #region Detect, Plan, Apply

        public void Detect(IntPtr hwndParent)
        {
            work.Add(() =>
            {
                application.OnDetectBegin(Installed, Packages.Count);
                var version = BundleVersion;
                foreach (var bundle in RelatedBundles)
                {
                    var operation = bundle.Relation != RelationType.Upgrade || version == null ? RelatedOperation.None
                        : bundle.Version < version ? RelatedOperation.MajorUpgrade : bundle.Version > version ? RelatedOperation.Downgrade : RelatedOperation.None;
                    application.OnDetectRelatedBundle(bundle.Id, bundle.Relation, bundle.Tag, true, VersionToLong(bundle.Version), operation);
                }
                foreach (var package in Packages)
                {
                    application.OnDetectPackageBegin(package.Id);
                    application.OnDetectPackageComplete(package.Id, S_OK, package.State);
                }
                application.OnDetectComplete(S_OK);
            });
        }

        public void Plan(LaunchAction action)
        {
            work.Add(() =>
            {
                Variables["WixBundleAction"] = ((int)action).ToString(CultureInfo.InvariantCulture);
                application.OnPlanBegin(Packages.Count);
                foreach (var bundle in RelatedBundles)
                {
                    var request = RequestState.None;
                    application.OnPlanRelatedBundle(bundle.Id, ref request);
                }
                foreach (var package in Packages)
                {
                    var request = action == LaunchAction.Uninstall ? RequestState.Absent : action == LaunchAction.Repair ? RequestState.Repair
                        : action == LaunchAction.Cache ? RequestState.Cache : action == LaunchAction.Layout || action == LaunchAction.Help ? RequestState.None : RequestState.Present;
                    application.OnPlanPackageBegin(package.Id, ref request);
                    package.Requested = request;
                    package.Execute = request == RequestState.Repair ? ActionState.Repair
                        : request == RequestState.Present && package.State != PackageState.Present ? ActionState.Install
                        : (request == RequestState.Absent || request == RequestState.ForceAbsent) && package.State == PackageState.Present ? ActionState.Uninstall : ActionState.None;
                    // The rollback action is always None in this stub; Burn plans one for each
                    // package, such as an uninstall for a package it installs.
                    application.OnPlanPackageComplete(package.Id, S_OK, package.State, request, package.Execute, ActionState.None);
                }
                application.OnPlanComplete(S_OK);
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            work.Add(() =>
            {
                // Apply raises only these begin and complete callbacks here; Burn also raises
                // progress callbacks and a cache callback for each package between them.
                application.OnApplyBegin();
                application.OnCacheBegin();
                application.OnCacheComplete(S_OK);
                var executing = Packages.Where(package => package.Execute != ActionState.None).ToList();
                application.OnExecuteBegin(executing.Count);
                foreach (var package in executing)
                {
                    application.OnExecutePackageBegin(package.Id, true);
                    Log(LogLevel.Standard, String.Format("Package {0}: {1} (nothing is installed here)", package.Id, package.Execute));
                    // Each package completes with no restart and a result of zero in this stub,
                    // while Burn reports the restart the package actually needs.
                    application.OnExecutePackageComplete(package.Id, S_OK, ApplyRestart.None, 0);
                }
                application.OnExecuteComplete(S_OK);
                application.OnApplyComplete(S_OK, ApplyRestart.None);
            });
        }

        /// <summary>
        /// Elevation always succeeds in this stub, with no prompt and no elevated process; Burn
        /// shows the elevation prompt and returns a failure when it is declined.
        /// </summary>
        public int Elevate(IntPtr hwndParent)
        {
            return S_OK;
        }

        public void GetPackageCount(out int count)
        {
            count = Packages.Count;
        }

        #endregion

        #region Variables

        Version BundleVersion
        {
            get { string value; return Variables.TryGetValue("WixBundleVersion", out value) ? Version.Parse(value) : null; }
        }

        public int GetVariableNumeric(string name, out long value)
        {
            string text;
            value = 0;
            if (!Variables.TryGetValue(name, out text)) return E_NOTFOUND;
            return Int64.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? S_OK : E_TYPEMISMATCH;
        }

        public int GetVariableString(string name, IntPtr value, ref int capacity)
        {
            string text;
            if (!Variables.TryGetValue(name, out text)) return E_NOTFOUND;
            if (value == IntPtr.Zero || capacity < text.Length + 1)
            {
                capacity = text.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy((text + "\0").ToCharArray(), 0, value, text.Length + 1);
            return S_OK;
        }

        public int GetVariableVersion(string name, out long value)
        {
            string text;
            Version version;
            value = 0;
            if (!Variables.TryGetValue(name, out text)) return E_NOTFOUND;
            if (!Version.TryParse(text, out version)) return E_TYPEMISMATCH;
            value = VersionToLong(version);
            return S_OK;
        }

        public void SetVariableNumeric(string name, long value)
        {
            Variables[name] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetVariableString(string name, IntPtr value)
        {
            if (value == IntPtr.Zero) Variables.Remove(name);
            else Variables[name] = Marshal.PtrToStringUni(value);
        }

        public void SetVariableVersion(string name, long value)
        {
            Variables[name] = String.Join(".", new[] { 48, 32, 16, 0 }.Select(shift => (value >> shift) & 0xFFFF));
        }

        static long VersionToLong(Version version)
        {
            return ((long)version.Major << 48) | ((long)version.Minor << 32) | ((long)Math.Max(version.Build, 0) << 16) | (long)Math.Max(version.Revision, 0);
        }

        #endregion

        #region Not used by the applications

        /// <summary>
        /// FormatString returns E_NOTIMPL in this stub, unlike Burn, which replaces the bracketed
        /// variable references in the text with their values.
        /// </summary>
        public int FormatString(string format, StringBuilder value, ref int capacity) { return E_NOTIMPL; }
        public int EscapeString(string text, StringBuilder value, ref int capacity) { return E_NOTIMPL; }
        /// <summary>
        /// Throws in this stub, unlike Burn, which evaluates the condition against the bundle's
        /// variables.
        /// </summary>
        public void EvaluateCondition(string condition, out bool value) { throw new NotImplementedException(); }
        public void SendEmbeddedError(int errorCode, string message, int uiHint, out int result) { result = 0; }
        public void SendEmbeddedProgress(int progressPercentage, int overallPercentage, out int result) { result = 0; }
        /// <summary>
        /// These three do nothing in this stub; in Burn they record the bundle's update or a
        /// payload's local or download source for later acquisition.
        /// </summary>
        public void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, byte[] hash, int hashSize) { }
        public void SetLocalSource(string packageOrContainerId, string payloadId, string path) { }
        public void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password) { }
        public void CloseSplashScreen() { }
        /// <summary>
        /// Throws in this stub, unlike Burn, which launches the approved executable elevated.
        /// </summary>
        public void LaunchApprovedExe(IntPtr hwndParent, string approvedExeForElevationId, string arguments, int waitForInputIdleTimeout) { throw new NotImplementedException(); }

        #endregion

        /// <summary>The engine lives as long as the process.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
