/*
 * Adds setup checks to a WiX Burn bootstrapper application and blocks the install when they fail.
 * The detected-related-bundle handler records whether any non-Entry bundle is already present. On
 * successful detection, the detect-complete handler uses that flag to run the architecture check
 * and then the drive-presence check. If either check fails, the base completion handler is never
 * reached. At plan completion, a bundle variable is set from the planned state of one package
 * before the base handler runs.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

namespace Intel.Deployment.Bootstrapper.CAS
{
    public class CASBA : BA
    {
        /// <summary>
        /// Set during related-bundle detection and never reset, so it must be filled before
        /// detection completes for the drive check to see it.
        /// </summary>
        bool NonEntryInstallationDetected = false;

        [DllImport("IntelSsdDetectDll.dll")]
        public static extern int getCountIntelDrives();

        [DllImport("IntelSsdDetectDll.dll")]
        public static extern int getCountIntelDrives2();

        /// <summary>
        /// Due to license constraints, the service cannot be installed and therefore must be suppressed currently if the KB is installed
        /// </summary>
        void SuppressServiceIfKBInstalled()
        {
            // kbDetected is true only when the package is absent on the system but this
            // application requested it to be present.
            var package = Bundle.Packages["KB3033929"];
            var kbDetected = (package.State == PackageState.Absent) && (package.BARequested == RequestState.Present);
            Bundle.SetBoolean("IIF_SupressServiceStart_IntelCAS", kbDetected);
        }

        bool IsSystemArchitectureValid()
        {
            // Only the Update action needs VersionNT64, so every other action passes this check.
            if (CommandSettings.Action == Intel.Deployment.Bootstrapper.CommandSettings.IIFAction.Update)
            {
                var x64_marker = Bundle.GetStringOrNull("VersionNT64");
                if (x64_marker == null)
                {
                    
                    //x64_marker is null -> 32-bit platform

                    Log.WriteLine("Aborting setup. 32-bit system architecture not supported.");
                    IndicateError(20002);
                    return false;
                }
            }
            return true;
        }
        bool IsIntelSSDRequirementSatisfied()
        {
            // The drive check runs only for an Entry SKU during Update, and only for a fresh
            // install or when a non-Entry bundle was found. For example, upgrading an existing
            // Entry-only install skips it.
            if (Bundle.GetStringOrNull("SkuFeatureSet") == "Entry" && CommandSettings.Action == Intel.Deployment.Bootstrapper.CommandSettings.IIFAction.Update)
            {
                if (Bundle.InstalledVersion == null || NonEntryInstallationDetected)
                {
                    return CheckIntelSSDPresence();
                }
            }
            
            return true;
        }

        bool IsProcessElevated()
        {
            // Any failure while querying the token counts as not elevated, so the caller reports
            // that detection is unavailable.
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception e)
            {
                Log.WriteException("Unable to obtain user/administrator privilege information.");
                Log.WriteException(e);
                return false;
            }
        }

        bool CheckIntelSSDPresence()
        {
            // A count below one from the second function, including a negative value, falls
            // through to the elevated fallback. Any positive count passes at once.
            if (getCountIntelDrives2() < 1) //check if CHCIDC is installed and use it when available
            {
                //CHCIDC is not installed --> try fall back

                //Check if process is elevated, abort if not
                if (!IsProcessElevated())
                {
                    IndicateError(CASError.IntelSSDDetectionUnavailable);
                    return false;
                }

                //run detection and abort if unsuccessful
                if (getCountIntelDrives() < 1) 
                {
                    Log.WriteLine("No intel SSDs detected - aborting install");
                    IndicateError(CASError.IntelSSDNotFound);
                    return false;
                }
            }
            return true;
        }

        #region Overrides

        public override void EnsureResourcesExist()
        {
	        base.EnsureResourcesExist();
	        // Registered after the base call so that this assembly's strings are added to the base
	        // resources.
	        ResourceStrings.AddResourceManager(Resource.ResourceManager, true);
        }

        protected override void InitializeSettings()
        {
            Bundle.SetString("IIFCommonUI_HelpView_Switch_5", "");
            Bundle.SetString("IIFCommonUI_HelpView_Switch_7", "");
            
            // Must be constructed and initialized here because the detect and plan checks read
            // CommandSettings.Action.
            CommandSettings = new CommandSettings();
	        CommandSettings.Initialize(this);
        }

        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
        {
            // The tag is matched by case-insensitive suffix. "X.ENTRY" leaves the flag unset,
            // while "X.Full" sets it.
            if (!args.BundleTag.EndsWith(".Entry", StringComparison.InvariantCultureIgnoreCase))
            {
                NonEntryInstallationDetected = true;
            }

            base.OnDetectRelatedBundle(args);
        }

        protected override void OnDetectComplete(int status)
        {
            if (HResult.Succeeded(status))
            {
                // Returning early skips the base handler, so setup stops after IndicateError. A
                // failed detection status skips both checks and goes straight to the base handler.
                if (!IsSystemArchitectureValid()) return;
                if (!IsIntelSSDRequirementSatisfied()) return;
            }

            base.OnDetectComplete(status);
        }
        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            // Runs before the base handler so that the variable is set while the base
            // plan-complete handling runs.
            SuppressServiceIfKBInstalled();
            
            base.OnPlanComplete(args);
        }
        #endregion
    }
}
