using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// The bundle as the engine knows it: its variables, and what detection and planning found.
    /// </summary>
    public class Bundle
    {
        private readonly Engine engine;

        public Bundle(Engine engine)
        {
            this.engine = engine;
            Packages = new PackageCollection();
        }

        public string GetStringOrNull(string name)
        {
            return engine.StringVariables.Contains(name) ? engine.StringVariables[name] : null;
        }

        /// <summary>
        /// A null value clears the variable's text, as the blanked help switches are (Mono's marshalling of
        /// the engine's strings takes no null).
        /// </summary>
        public void SetString(string name, string value)
        {
            engine.StringVariables[name] = value ?? String.Empty;
        }

        /// <summary>
        /// A number, or null when the variable is unset or holds no number.
        /// </summary>
        public long? GetNumberOrNull(string name)
        {
            long value;
            return Int64.TryParse(GetStringOrNull(name), out value) ? value : (long?)null;
        }

        public void SetNumber(string name, long value)
        {
            engine.NumericVariables[name] = value;
        }

        /// <summary>
        /// Non-zero numbers and "true" are true, zero and "false" false; anything else gives the default.
        /// </summary>
        public bool GetBoolean(string name, bool defaultValue = false)
        {
            string text = GetStringOrNull(name);
            long number;
            bool value;
            return Int64.TryParse(text, out number) ? number != 0 : Boolean.TryParse(text, out value) ? value : defaultValue;
        }

        public void SetBoolean(string name, bool value)
        {
            SetNumber(name, value ? 1 : 0);
        }

        /// <summary>
        /// The enum value named (or numbered) by the variable, or null.
        /// </summary>
        public T? GetEnumOrNull<T>(string name) where T : struct
        {
            T value;
            return Enum.TryParse(GetStringOrNull(name), true, out value) ? value : (T?)null;
        }

        /// <summary>
        /// The variables prefix_1, prefix_2, ... up to the first unset one, by name.
        /// </summary>
        public Dictionary<string, string> GetStringIndexedDictionary(string prefix)
        {
            var variables = new Dictionary<string, string>();
            string value;
            for (int index = 1; (value = GetStringOrNull(prefix + "_" + index)) != null; index++)
            {
                variables.Add(prefix + "_" + index, value);
            }
            return variables;
        }

        public string Name
        {
            get { return GetStringOrNull("WixBundleName"); }
            set { SetString("WixBundleName", value); }
        }

        /// <summary>
        /// The folder the product installs to: the variable InstallFolder, empty while it is unset.
        /// </summary>
        public string DefaultInstallFolder
        {
            get { return GetStringOrNull("InstallFolder") ?? String.Empty; }
        }

        /// <summary>
        /// This bundle's version.
        /// </summary>
        public Version Version
        {
            get { return engine.VersionVariables.Contains("WixBundleVersion") ? engine.VersionVariables["WixBundleVersion"] : null; }
        }

        /// <summary>
        /// Whether detection found this bundle installed.
        /// </summary>
        public bool IsAlreadyInstalled { get; internal set; }

        /// <summary>
        /// The installed version: this bundle's when it is installed, else a detected upgrade-related
        /// bundle's; null on a fresh system.
        /// </summary>
        public Version InstalledVersion
        {
            get { return IsAlreadyInstalled ? Version : RelatedVersion; }
        }

        internal Version RelatedVersion { get; set; }

        public PackageCollection Packages { get; private set; }
    }

    public class Package
    {
        /// <summary>
        /// The state detection found.
        /// </summary>
        public PackageState State { get; internal set; }

        /// <summary>
        /// The state the application requested when planning.
        /// </summary>
        public RequestState BARequested { get; internal set; }
    }

    public class PackageCollection
    {
        private readonly Dictionary<string, Package> packages = new Dictionary<string, Package>();

        /// <summary>
        /// A package that detection has not reported yet reads as Unknown, requested None.
        /// </summary>
        public Package this[string id]
        {
            get
            {
                Package package;
                if (!packages.TryGetValue(id, out package))
                {
                    packages[id] = package = new Package();
                }
                return package;
            }
        }
    }
}
