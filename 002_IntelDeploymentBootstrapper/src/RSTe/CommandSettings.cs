/*
 * Reads the installer's command-line switches into bundle variables and adjusts them into a final
 * setup for this product. Every switch property reads and writes a named variable through Bundle
 * rather than a field, so a value set here can be read back through the same property later. After
 * parsing, VerifyPostParseSettings fills in a restart mode and the suppress flags, runs the base
 * checks, and then builds the ASM command. That command may get a silent-mode prefix and a /v"..."
 * argument assembled from the IASM_* switches. Cache and Compatibility actions are refused before
 * the base action check runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.Deployment.Bootstrapper.ViewModels;
using Lamey.Tools.CommandLine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.RSTe
{
    /// <summary>
    /// Class to parse command-line arguments and manage settings.
    /// </summary>
    /// <remarks>
    /// <para>The command line argument switches and parameters are exposed as public members with corresponding Switch attributes.</para>
    /// <para>Call <see cref="CommandSettings.Initialize"/> for an instance of this class to load command line params, and handle command-line errors during intiailization.</para>
    /// </remarks>
    internal class CommandSettings : Deployment.Bootstrapper.CommandSettings
    {
        /// <summary>
        /// Default values for the three suppress flags. The getters fall back to them when the
        /// bundle variable is missing, and SetDefaultValues writes them back explicitly.
        /// </summary>
        private const bool SuppressGUIInstallation_DefaultValue = false;
        private const bool SuppressServiceInstallation_DefaultValue = false;
        private const bool SuppressTrayIconInstallation_DefaultValue = false;

        #region Public Switch Params

        /// <summary>
        /// Each get reads the bundle variable afresh, so a value set by the parser or by
        /// VerifyPostParseSettings shows up on the next read.
        /// </summary>
        [Switch("nogui", true)]
        public bool SuppressGUIInstallation
        {
            get { return Bundle.GetBoolean("RSTe_SuppressGUI", SuppressGUIInstallation_DefaultValue); }
            set { Bundle.SetBoolean("RSTe_SuppressGUI", value); }
        }

        [Switch("noservice", true)]
        public bool SuppressServiceInstallation
        {
            get { return Bundle.GetBoolean("RSTe_SuppressService", SuppressServiceInstallation_DefaultValue); }
            set { Bundle.SetBoolean("RSTe_SuppressService", value); }
        }

        [Switch("notray", true)]
        public bool SuppressTrayIconInstallation
        {
            get { return Bundle.GetBoolean("RSTe_SuppressTray", SuppressTrayIconInstallation_DefaultValue); }
            set { Bundle.SetBoolean("RSTe_SuppressTray", value); }
        }

        /// <summary>
        /// Hides the base member with 'new' and maps two switch names onto it; the value is derived
        /// from Restart and has no storage of its own. Setting it to false gives Restart.Never,
        /// which also replaces a Prompt setting.
        /// </summary>
        [Switch("b", true)]
        [Switch("automaticrestart", true)]
        public new bool AutomaticRestart
        {
            get { return Restart == Restart.Automatic; }
            set { Restart = value ? Restart.Automatic : Restart.Never; }
        }


        /// <summary>
        /// This is the argument string that SupplementAsmCommand later extends. Null means no
        /// asmcommand switch was given.
        /// </summary>
        [Switch("asmcommand")]
        public string ASMCommand
        {
            get { return Bundle.GetStringOrNull("ASMCommand"); }
            set { Bundle.SetString("ASMCommand", value); }
        }

        #region IASM command-line params

        [Switch("IASM_INSTALL_IN_SILENT", true)]
        public bool IASM_INSTALL_IN_SILENT
        {
            get { return Bundle.GetBoolean("IASM_INSTALL_IN_SILENT"); }
            set { Bundle.SetBoolean("IASM_INSTALL_IN_SILENT", value); }
        }

        [Switch("IASM_HOST")]
        public string IASM_HOST
        {
            get { return Bundle.GetStringOrNull("IASM_HOST"); }
            set { Bundle.SetString("IASM_HOST", value); }
        }

        /// <summary>
        /// A missing variable reads as -1, and GetAsmParamsCommandArg treats -1 as "not given", so
        /// a port of -1 cannot be passed through.
        /// </summary>
        [Switch("IASM_PORT")]
        public long IASM_PORT
        {
            get { return Bundle.GetNumberOrNull("IASM_PORT") ?? -1; }
            set { Bundle.SetNumber("IASM_PORT", value); }
        }

        [Switch("IASM_OA_AUTH_PROVIDER")]
        public string IASM_OA_AUTH_PROVIDER
        {
            get { return Bundle.GetStringOrNull("IASM_OA_AUTH_PROVIDER"); }
            set { Bundle.SetString("IASM_OA_AUTH_PROVIDER", value); }
        }

        /// <summary>
        /// Kept as a string rather than a bool so that "not given" (null) stays distinct from
        /// "false". Only "true" and "false" are recognised later; any other text is dropped.
        /// </summary>
        [Switch("IASM_HTTPS")]
        public string IASM_HTTPS
        {
            get { return Bundle.GetStringOrNull("IASM_HTTPS"); }
            set { Bundle.SetString("IASM_HTTPS", value); }
        }

        [Switch("IASM_CERTIFICATE")]
        public string IASM_CERTIFICATE
        {
            get { return Bundle.GetStringOrNull("IASM_CERTIFICATE"); }
            set { Bundle.SetString("IASM_CERTIFICATE", value); }
        }

        [Switch("IASM_WEB_SERVER_INSTALL")]
        public string IASM_WEB_SERVER_INSTALL
        {
            get { return Bundle.GetStringOrNull("IASM_WEB_SERVER_INSTALL"); }
            set { Bundle.SetString("IASM_WEB_SERVER_INSTALL", value); }
        }

        [Switch("IASM_WEB_SERVER")]
        public string IASM_WEB_SERVER
        {
            get { return Bundle.GetStringOrNull("IASM_WEB_SERVER"); }
            set { Bundle.SetString("IASM_WEB_SERVER", value); }
        }

        [Switch("IASM_WEB_CONTENT")]
        public string IASM_WEB_CONTENT
        {
            get { return Bundle.GetStringOrNull("IASM_WEB_CONTENT"); }
            set { Bundle.SetString("IASM_WEB_CONTENT", value); }
        }

        [Switch("IASM_OA_SERVER")]
        public string IASM_OA_SERVER
        {
            get { return Bundle.GetStringOrNull("IASM_OA_SERVER"); }
            set { Bundle.SetString("IASM_OA_SERVER", value); }
        }

        [Switch("IASM_OA_SERVER_HOST")]
        public string IASM_OA_SERVER_HOST
        {
            get { return Bundle.GetStringOrNull("IASM_OA_SERVER_HOST"); }
            set { Bundle.SetString("IASM_OA_SERVER_HOST", value); }
        }

        [Switch("IASM_OA_SERVER_PORT")]
        public long IASM_OA_SERVER_PORT
        {
            get { return Bundle.GetNumberOrNull("IASM_OA_SERVER_PORT") ?? -1; }
            set { Bundle.SetNumber("IASM_OA_SERVER_PORT", value); }
        }

        [Switch("IASM_OA_GRANTS_CODE", true)]
        public bool IASM_OA_GRANTS_CODE
        {
            get { return Bundle.GetBoolean("IASM_OA_GRANTS_CODE"); }
            set { Bundle.SetBoolean("IASM_OA_GRANTS_CODE", value); }
        }

        [Switch("IASM_OA_GRANTS_IMPLICIT", true)]
        public bool IASM_OA_GRANTS_IMPLICIT
        {
            get { return Bundle.GetBoolean("IASM_OA_GRANTS_IMPLICIT"); }
            set { Bundle.SetBoolean("IASM_OA_GRANTS_IMPLICIT", value); }
        }

        [Switch("IASM_OA_GRANTS_PASSWORD", true)]
        public bool IASM_OA_GRANTS_PASSWORD
        {
            get { return Bundle.GetBoolean("IASM_OA_GRANTS_PASSWORD"); }
            set { Bundle.SetBoolean("IASM_OA_GRANTS_PASSWORD", value); }
        }

        [Switch("IASM_AGENT_URL")]
        public string IASM_AGENT_URL
        {
            get { return Bundle.GetStringOrNull("IASM_AGENT_URL"); }
            set { Bundle.SetString("IASM_AGENT_URL", value); }
        }

        [Switch("IASM_AUTHORIZATION_URL")]
        public string IASM_AUTHORIZATION_URL
        {
            get { return Bundle.GetStringOrNull("IASM_AUTHORIZATION_URL"); }
            set { Bundle.SetString("IASM_AUTHORIZATION_URL", value); }
        }

        #endregion

        #endregion

        #region Initialization

        /// <summary>
        /// Runs the base defaults first, then resets the suppress flags and turns off automatic
        /// restart for the None and Passive display modes.
        /// </summary>
        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();

            SuppressGUIInstallation = SuppressGUIInstallation_DefaultValue;
            SuppressServiceInstallation = SuppressServiceInstallation_DefaultValue;
            SuppressTrayIconInstallation = SuppressTrayIconInstallation_DefaultValue;

            if (AutomaticRestart) // restart ignored by RSTe bootstrapper setup
            {
                if (Display == Display.None || Display == Display.Passive)
                {
                    AutomaticRestart = false;
                }
            }
        }

        /// <summary>
        /// Rejects the Cache and Compatibility actions with NotImplementedException before the base
        /// check gets a chance to accept them.
        /// </summary>
        protected override void VerifyAction()
        {
            if (Action == IIFAction.Cache || Action == IIFAction.Compatibility)
            {
                throw new NotImplementedException(string.Format("The '{0}' command functionality is not implemented in this product's installer.", Action));
            }

            base.VerifyAction();
        }

        protected override void VerifyPostParseSettings()
        {
            // default restart settings based on other parameters
            if (Restart == Restart.Unknown)
            {
                // reboot prompt in interactive GUI mode and no restart in quiet modes
                Restart = (Display == Display.Full) ? Restart.Prompt : Restart.Never;
            }

            // Driver-only installs force all three components off, overriding any
            // nogui/noservice/notray value given on the command line.
            if (InstallDriverOnly)
            {
                SuppressGUIInstallation = true;
                SuppressServiceInstallation = true;
                SuppressTrayIconInstallation = true;
            }

            // The base verification runs after the restart default and the suppress overrides are
            // in place. The ASM command is built last, so it sees the final Display value.
            base.VerifyPostParseSettings();

            SupplementAsmCommand();
        }

        /// <summary>
        /// Builds the text to add from the display mode and the IASM params, then sets it as
        /// ASMCommand or appends it after a space. Example: Display Passive, IASM_HOST=srv and no
        /// asmcommand give ASMCommand = /s /v/qn /v"HOST=\"srv\"". With asmcommand /x given, the
        /// result is /x /s /v/qn /v"HOST=\"srv\"".
        /// </summary>
        private void SupplementAsmCommand()
        {
            string asmCommand = string.Empty;
            string asmParamsCommandArg = null;
            try
            {
                // This depends on the Display enum's ordering: every mode that compares below Full
                // gets the silent arguments.
                if (Display < Display.Full) { asmCommand += "/s /v/qn"; } // always silent (in case display is changed to none)

                // supplement ASM command with any registered asmparams
                if ((asmParamsCommandArg = GetAsmParamsCommandArg()) != null) // if there are registered ASM params
                {
                    // A space separator is added only when the silent prefix is already there, so
                    // params alone carry no leading space.
                    asmCommand += (asmCommand.Length > 0 ? " " : "") + asmParamsCommandArg;
                }

                // When nothing was built (Full display and no IASM params), ASMCommand is left
                // untouched, which keeps null as null.
                if (!string.IsNullOrEmpty(asmCommand)) // only update asm command if something is to be set
                {
                    if (string.IsNullOrEmpty(ASMCommand)) // if no asmcommand was set, set it to the supplemental values
                    {
                        ASMCommand = asmCommand;
                    }
                    else // append the silent command and asmparams to the existing ASM command args
                    {
                        ASMCommand = ASMCommand + " " + asmCommand;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs a context message and the exception, then rethrows with 'throw' so the
                // original stack trace reaches the caller.
                Log.WriteException("An error occurred while supplementing the ASM command line arguments.");
                Log.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Turns each given IASM switch into a NAME=\"value\" pair, in the fixed order of the
        /// checks below. It returns them all inside one /v"..." argument, or null when none apply.
        /// Null strings and -1 ports are skipped.
        /// </summary>
        private string GetAsmParamsCommandArg()
        {
            var asmParams = new List<string>();

            if (IASM_HOST != null)
            {
                asmParams.Add(PropertyForIS("HOST", IASM_HOST));
            }

            if (IASM_PORT != -1)
            {
                asmParams.Add(PropertyForIS("PORT", IASM_PORT));
            }

            // Only "local" (1) and "domain" (2), compared case-insensitively, produce
            // OA_AUTH_PROVIDER; any other value is silently ignored.
            if (IASM_OA_AUTH_PROVIDER != null)
            {
                if (IASM_OA_AUTH_PROVIDER.Equals("local", StringComparison.InvariantCultureIgnoreCase))
                {
                    asmParams.Add(PropertyForIS("OA_AUTH_PROVIDER", 1));
                }
                else if (IASM_OA_AUTH_PROVIDER.Equals("domain", StringComparison.InvariantCultureIgnoreCase))
                {
                    asmParams.Add(PropertyForIS("OA_AUTH_PROVIDER", 2));
                }
            }

            if (IASM_HTTPS != null)
            {
                if (IASM_HTTPS.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    asmParams.Add(PropertyForIS("HTTPS", 1));
                }
                else if (IASM_HTTPS.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A null value goes through PropertyForIS as an empty string, so "false" sends
                    // HTTPS=\"\" rather than omitting the property.
                    asmParams.Add(PropertyForIS("HTTPS", null));
                }
            }

            if (IASM_CERTIFICATE != null)
            {
                asmParams.Add(PropertyForIS("CERTIFICATE", IASM_CERTIFICATE));
            }

            // This switch maps to ADDLOCAL rather than a property of its own: "true" selects ALL
            // and "false" selects only RESTful_Service.
            if (IASM_WEB_SERVER_INSTALL != null)
            {
                if (IASM_WEB_SERVER_INSTALL.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    asmParams.Add(PropertyForIS("ADDLOCAL", "ALL"));
                }
                else if (IASM_WEB_SERVER_INSTALL.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                {
                    asmParams.Add(PropertyForIS("ADDLOCAL", "RESTful_Service"));
                }
            }

            if (IASM_WEB_SERVER != null)
            {
                if (IASM_WEB_SERVER.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    asmParams.Add(PropertyForIS("WEB_SERVER", 1));
                }
                else if (IASM_WEB_SERVER.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                {
                    asmParams.Add(PropertyForIS("WEB_SERVER", null));
                }
            }

            if (IASM_WEB_CONTENT != null)
            {
                asmParams.Add(PropertyForIS("WEB_CONTENT", IASM_WEB_CONTENT));
            }

            if (IASM_OA_SERVER != null)
            {
                if (IASM_OA_SERVER.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    asmParams.Add(PropertyForIS("OA_SERVER", 1));
                }
                else if (IASM_OA_SERVER.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                {
                    asmParams.Add(PropertyForIS("OA_SERVER", null));
                }
            }

            if (IASM_OA_SERVER_HOST != null)
            {
                asmParams.Add(PropertyForIS("OA_SERVER_HOST", IASM_OA_SERVER_HOST));
            }

            if (IASM_OA_SERVER_PORT != -1)
            {
                asmParams.Add(PropertyForIS("OA_SERVER_PORT", IASM_OA_SERVER_PORT));
            }

            // If any one grant flag is set, all three properties are sent, and the unset ones are
            // given empty values. Example: only IASM_OA_GRANTS_CODE gives OA_GRANTS_CODE=\"1\"
            // OA_GRANTS_IMPLICIT=\"\" OA_GRANTS_PASSWORD=\"\".
            if (IASM_OA_GRANTS_CODE || IASM_OA_GRANTS_IMPLICIT || IASM_OA_GRANTS_PASSWORD)
            {
                // the other OA_GRANTS switches can only be TRUE, or not specified.
                asmParams.Add(PropertyForIS("OA_GRANTS_CODE", IASM_OA_GRANTS_CODE ? "1" : ""));
                asmParams.Add(PropertyForIS("OA_GRANTS_IMPLICIT", IASM_OA_GRANTS_IMPLICIT ? "1" : ""));
                asmParams.Add(PropertyForIS("OA_GRANTS_PASSWORD", IASM_OA_GRANTS_PASSWORD ? "1" : ""));
            }

            // The agent URL is passed under the AGENT_URL_ARRAY property name.
            if (IASM_AGENT_URL != null)
            {
                asmParams.Add(PropertyForIS("AGENT_URL_ARRAY", IASM_AGENT_URL));
            }

            if (IASM_AUTHORIZATION_URL != null)
            {
                asmParams.Add(PropertyForIS("AUTHORIZATION_URL", IASM_AUTHORIZATION_URL));
            }

            if (asmParams.Count > 0)
            {
                // The pairs are joined with single spaces inside one pair of outer quotes, which
                // is why each inner value has its quotes escaped with backslashes.
                return String.Format("/v\"{0}\"", String.Join(" ", asmParams.ToArray()));
            }

            // Null tells SupplementAsmCommand that there is nothing to append.
            return null;
        }

        /// <summary>
        /// Formats the value by string concatenation, so numbers go in as their ToString text and
        /// null becomes an empty value. Example: ("PORT", 8443L) gives PORT=\"8443\".
        /// </summary>
        private string PropertyForIS(string propertyName, object propertyValue = null)
        {
            if (propertyValue == null)
            {
                propertyValue = string.Empty;
            }

            return propertyName + "=\\\"" + propertyValue + "\\\"";
        }

        #endregion
    }
}
