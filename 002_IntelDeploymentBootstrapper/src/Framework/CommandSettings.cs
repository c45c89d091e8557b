using System;
using System.Globalization;
using Lamey.Tools.CommandLine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// The settings of a run: Burn's command, then the defaults, then the switches of the command line
    /// (the [Switch] properties of this class and of the product's subclass), then their verification.
    /// A verification failure throws: a Win32Exception carries its error code.
    /// </summary>
    public class CommandSettings
    {
        /// <summary>
        /// The actions of Burn, with their values, and this framework's own.
        /// </summary>
        public enum IIFAction
        {
            Unknown = LaunchAction.Unknown,
            Help = LaunchAction.Help,
            Layout = LaunchAction.Layout,
            Uninstall = LaunchAction.Uninstall,
            Cache = LaunchAction.Cache,
            Install = LaunchAction.Install,
            Modify = LaunchAction.Modify,
            Repair = LaunchAction.Repair,
            UpdateReplace = LaunchAction.UpdateReplace,
            UpdateReplaceEmbedded = LaunchAction.UpdateReplaceEmbedded,
            /// <summary>Installs over what is there, as Install does.</summary>
            Update,
            /// <summary>Update, with a restart after it.</summary>
            UpdateReboot,
            /// <summary>Detects only: checks that this system can take the package, and installs nothing.</summary>
            Compatibility
        }

        public static CommandSettings Current { get; private set; }

        public Command Command { get; private set; }

        public Bundle Bundle { get; private set; }

        [Switch("action")]
        public IIFAction Action { get; set; }

        [Switch("display")]
        public Display Display { get; set; }

        [Switch("restart")]
        public Restart Restart { get; set; }

        public bool AutomaticRestart
        {
            get { return Restart == Restart.Automatic; }
        }

        [Switch("culture")]
        public CultureInfo Culture { get; set; }

        [Switch("forcedowngrade", true)]
        public bool ForceDowngrade { get; set; }

        [Switch("installdriveronly", true)]
        public bool InstallDriverOnly { get; set; }

        /// <summary>
        /// Shows the pages, each by its NoInstallViewName, and installs nothing.
        /// </summary>
        [Switch("noinstall", true)]
        public bool NoInstall { get; set; }

        public void Initialize(BA ba)
        {
            Current = this;
            Bundle = ba.Bundle;
            Command = ba.Command;
            Action = (IIFAction)Command.Action;
            Display = (Display)Command.Display;
            Restart = Command.Restart;

            SetDefaultValues();
            // GetCommandLineArgs, which the obsolete note points to, calls shell32.dll.
#pragma warning disable 618
            CommandLineParser.Parse(this, Command.CommandLine);
#pragma warning restore 618
            VerifyAction();
            VerifyDisplay();
            VerifyPostParseSettings();
        }

        protected virtual void SetDefaultValues()
        {
            if (Action == IIFAction.Unknown)
            {
                Action = IIFAction.Install;
            }

            if (Display == Display.Unknown)
            {
                Display = Display.Full;
            }

            Culture = CultureInfo.CurrentUICulture;
        }

        protected virtual void VerifyAction()
        {
        }

        protected virtual void VerifyDisplay()
        {
        }

        protected virtual void VerifyPostParseSettings()
        {
        }

        /// <summary>
        /// The Burn action that plans this run's action.
        /// </summary>
        public LaunchAction LaunchAction
        {
            get { return Action == IIFAction.Update || Action == IIFAction.UpdateReboot ? LaunchAction.Install : (LaunchAction)Action; }
        }
    }
}
