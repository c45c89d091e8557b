/*
 * Customises the shared bootstrapper application for this product. It installs the product's own
 * CommandSettings, adds product strings and clears the NoRestart help text. After detection it
 * blocks setup when the installed and bundled versions are equal but the bundle is not marked as
 * installed. It also inserts warning views into the wizard for full-UI installs and uninstalls,
 * and adds them to the NoInstall view set.
 */
using IO = System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Intel.Deployment.Bootstrapper.Views;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.RSTe
{
    public class RSTeBootstrapperApplication : BA
    {
        /// <summary>
        /// Uses the RSTe CommandSettings subclass so that its switches and verification overrides
        /// apply when Initialize parses the command line.
        /// </summary>
        protected override void InitializeSettings()
        {
            this.CommandSettings = new CommandSettings();

            this.CommandSettings.Initialize(this);
        }

        /// <summary>
        /// Sets the bundle name and adds the product's resource manager, then clears the NoRestart
        /// help entries, all before the base string initialization runs.
        /// </summary>
        protected override void InitializeStringResources()
        {
            Bundle.Name = VROC.Resource.ProductName;

            ResourceStrings.AddResourceManager(VROC.Resource.ResourceManager, true);

            // remove redundant no-reboot help text
            RemoveNoRestartHelpText();

            base.InitializeStringResources();
        }

        /// <summary>
        /// When the bundle is not marked installed but the installed version equals this bundle's
        /// version, it reports error 1638 and does not call the base handler, so base
        /// detect-complete handling is skipped.
        /// </summary>
        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            if (Bundle.IsAlreadyInstalled == false && Bundle.InstalledVersion == Bundle.Version)
            {
                this.IndicateError(1638); // indicate error; do not install
            }
            else
            {
                // proceed with base behavior
                base.OnDetectComplete(args);
            }
        }

        /// <summary>
        /// Adds the warning views after the base views exist, on the dispatcher thread, and only in
        /// Full display. For uninstall, the intro view's custom Next button is reset and the
        /// warning view's Next performs the elevated Apply.
        /// </summary>
        protected override void InitializeWizardViews_PlanComplete()
        {
            base.InitializeWizardViews_PlanComplete();

            // add RSTe warning views
            Dispatcher.CheckAndInvoke(() =>
            {
                if (CommandSettings.Display == Display.Full)
                {
                    if (CommandSettings.Action == Deployment.Bootstrapper.CommandSettings.IIFAction.Install)
                    {
                        int introViewIndex = GetIntroViewIndex();
                        Wizard.InsertView(introViewIndex + 1, new Intel.Deployment.Bootstrapper.RSTe.Views.WarningView("Warning_Install"));
                    }
                    else if (CommandSettings.Action == Deployment.Bootstrapper.CommandSettings.IIFAction.Uninstall)
                    {
                        int introViewIndex = GetIntroViewIndex();

                        Wizard.Views[introViewIndex].ResetCustomNextButton();

                        Wizard.InsertView(introViewIndex + 1, new Intel.Deployment.Bootstrapper.RSTe.Views.WarningView("Warning_Uninstall", showLink: true)
                        {
                            NextAction = Apply,
                            NextActionRequiresElevation = true,
                            NextActionText = Deployment.Bootstrapper.Resource.Button_Uninstall,
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Matches the exact IntroView type only, so a subclass is not found. FindIndex returns -1
        /// when nothing matches, and the install branch then inserts at position 0.
        /// </summary>
        private int GetIntroViewIndex()
        {
            return Wizard.Views.ToList().FindIndex(view => view.GetType() == typeof(IntroView));
        }

        /// <summary>
        /// Finds help-switch strings whose value is exactly "NoRestart" (case-sensitive) and sets
        /// those bundle strings to null.
        /// </summary>
        private void RemoveNoRestartHelpText()
        {
            // clear NoRestart string contents
            foreach (KeyValuePair<string, string> idValuePair in Bundle.GetStringIndexedDictionary("IIFCommonUI_HelpView_Switch"))
            {
                if (idValuePair.Value == "NoRestart") // value matches literal command-line argument
                {
                    Bundle.SetString(idValuePair.Key, null);
                }
            }
        }

        /// <summary>
        /// Appends the install warning view and then the uninstall warning view after whatever the
        /// base added, each under its own NoInstall name.
        /// </summary>
        protected override void InitializeWizardViews_NoInstall()
        {
            base.InitializeWizardViews_NoInstall();

            // add NoInstall warning views
            Wizard.AddView(new Intel.Deployment.Bootstrapper.RSTe.Views.WarningView("Warning_Install") { NoInstallViewName = "Warning: Install" });
            Wizard.AddView(new Intel.Deployment.Bootstrapper.RSTe.Views.WarningView("Warning_Uninstall", showLink: true) { NoInstallViewName = "Warning: Uninstall", NextActionText = Deployment.Bootstrapper.Resource.Button_Uninstall });
        }
    }
}
