using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Base of the products' bootstrapper applications. Run loads the resources and the settings, then
    /// detects, plans and applies: without a window in the silent displays, through the wizard's pages
    /// in the window otherwise. A failure ends the run with its error code.
    /// </summary>
    public abstract class BA : BootstrapperApplication
    {
        private readonly ManualResetEvent finished = new ManualResetEvent(false);
        private int exitCode;

        // The window path's WPF objects, held as object, and touched only in methods that are not inlined,
        // so that a silent run loads no WPF assembly.
        private object window, dispatcher, wizard;
        private IntPtr windowHandle;

        public static BA Current { get; private set; }

        public Bundle Bundle { get; private set; }

        public CommandSettings CommandSettings { get; set; }

        public System.Windows.Window Window
        {
            get { return (System.Windows.Window)window; }
        }

        public System.Windows.Threading.Dispatcher Dispatcher
        {
            get { return (System.Windows.Threading.Dispatcher)dispatcher; }
        }

        public Models.Wizard Wizard
        {
            get { return (Models.Wizard)wizard; }
        }

        /// <summary>
        /// Whether this run shows the window: in the full display, in PassiveAtEnd, and to show the pages
        /// of a run with nothing to install.
        /// </summary>
        private bool HasWindow
        {
            get { return CommandSettings.Display == Display.Full || CommandSettings.Display == Display.PassiveAtEnd || CommandSettings.NoInstall; }
        }

        protected override void Run()
        {
            Current = this;
            Bundle = new Bundle(Engine);
            Log.Writer = line => Engine.Log(LogLevel.Standard, line);

            if (InitializeRun())
            {
                try
                {
                    if (HasWindow)
                    {
                        RunWindow();
                    }
                    else
                    {
                        Engine.Detect();
                    }
                    finished.WaitOne();
                }
                catch (Exception e)
                {
                    Log.WriteException(e);
                    IndicateError(e.HResult);
                }
            }

            Engine.Quit(exitCode);
        }

        private bool InitializeRun()
        {
            try
            {
                EnsureResourcesExist();
                InitializeStringResources();
                InitializeSettings();
                Log.WriteLine("Action: {0}, display: {1}, restart: {2}", CommandSettings.Action, CommandSettings.Display, CommandSettings.Restart);
                return true;
            }
            catch (Win32Exception e)
            {
                Log.WriteException(e.Message);
                IndicateError(e.NativeErrorCode);
            }
            catch (Exception e)
            {
                // Settings that can't be parsed or verified make an invalid command line.
                Log.WriteException(e.Message);
                IndicateError(1639);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunWindow()
        {
            dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            wizard = new Models.Wizard();
            var mainWindow = new Views.MainWindow(Wizard);
            window = mainWindow;
            mainWindow.Closed += (sender, e) => Finish(exitCode);
            mainWindow.Show();
            windowHandle = new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle;

            if (CommandSettings.NoInstall)
            {
                InitializeWizardViews_NoInstall();
            }
            else
            {
                Engine.Detect();
            }

            System.Windows.Threading.Dispatcher.Run();
        }

        private void Finish(int code)
        {
            exitCode = code;
            finished.Set();
            if (dispatcher != null)
            {
                ShutDownDispatcher();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShutDownDispatcher()
        {
            Dispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Logs the resource message of the error code, shows it in the window when there is one, and
        /// ends the run with that code.
        /// </summary>
        public void IndicateError(int errorCode)
        {
            var message = ResourceStrings.GetString("ErrorMessage_" + errorCode) ?? new Win32Exception(errorCode).Message;
            Log.WriteException("{0} (error {1})", message, errorCode);

            if (window != null)
            {
                ShowMessage(errorCode, message);
            }
            else
            {
                Finish(errorCode);
            }
        }

        /// <summary>
        /// Shows the run's last message in the window; closing the window ends the run with the code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowMessage(int code, string message)
        {
            exitCode = code;
            Dispatcher.CheckAndInvoke(() => ((Views.MainWindow)window).ShowMessage(message));
        }

        public void Apply()
        {
            Engine.Apply(windowHandle);
        }

        internal bool ElevateEngine()
        {
            return Engine.Elevate(windowHandle);
        }

        #region Initialization

        /// <summary>
        /// Adds the framework's strings; products add theirs after.
        /// </summary>
        public virtual void EnsureResourcesExist()
        {
            ResourceStrings.AddResourceManager(Resource.ResourceManager);
        }

        protected virtual void InitializeStringResources()
        {
        }

        protected virtual void InitializeSettings()
        {
            CommandSettings = new CommandSettings();
            CommandSettings.Initialize(this);
        }

        /// <summary>
        /// Adds the pages that follow planning; products insert theirs after calling this.
        /// </summary>
        protected virtual void InitializeWizardViews_PlanComplete()
        {
            Dispatcher.CheckAndInvoke(() =>
            {
                if (CommandSettings.Display == Display.Full)
                {
                    var uninstall = CommandSettings.Action == CommandSettings.IIFAction.Uninstall;
                    Wizard.AddView(new Views.IntroView
                    {
                        NextAction = Apply,
                        NextActionRequiresElevation = true,
                        NextActionText = ResourceStrings.GetString(uninstall ? "Button_Uninstall" : "Button_Install"),
                    });
                }
            });
        }

        /// <summary>
        /// Adds the pages that a run with nothing to install shows by name.
        /// </summary>
        protected virtual void InitializeWizardViews_NoInstall()
        {
            Wizard.AddView(new Views.IntroView());
        }

        #endregion

        #region Engine events

        protected override void OnDetectBegin(DetectBeginEventArgs args)
        {
            Bundle.IsAlreadyInstalled = args.Installed;
            base.OnDetectBegin(args);
        }

        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
        {
            if (args.RelationType == RelationType.Upgrade)
            {
                Bundle.RelatedVersion = args.Version;
            }
            base.OnDetectRelatedBundle(args);
        }

        protected override void OnDetectPackageComplete(DetectPackageCompleteEventArgs args)
        {
            Bundle.Packages[args.PackageId].State = args.State;
            base.OnDetectPackageComplete(args);
        }

        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            base.OnDetectComplete(args);
            OnDetectComplete(args.Status);
        }

        /// <summary>
        /// Plans the run's action after a successful detection; Compatibility ends here.
        /// </summary>
        protected virtual void OnDetectComplete(int status)
        {
            if (!HResult.Succeeded(status))
            {
                IndicateError(status);
            }
            else if (CommandSettings.Action == CommandSettings.IIFAction.Compatibility)
            {
                Finish(0);
            }
            else
            {
                Engine.Plan(CommandSettings.LaunchAction);
            }
        }

        protected override void OnPlanPackageComplete(PlanPackageCompleteEventArgs args)
        {
            Bundle.Packages[args.PackageId].BARequested = args.Requested;
            base.OnPlanPackageComplete(args);
        }

        /// <summary>
        /// After a successful plan, the window shows its pages; a silent run applies.
        /// </summary>
        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            base.OnPlanComplete(args);

            if (!HResult.Succeeded(args.Status))
            {
                IndicateError(args.Status);
            }
            else if (window != null)
            {
                InitializeWizardViews_PlanComplete();
                if (CommandSettings.Display == Display.PassiveAtEnd)
                {
                    Apply();
                }
            }
            else
            {
                Apply();
            }
        }

        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            base.OnApplyComplete(args);

            if (!HResult.Succeeded(args.Status))
            {
                IndicateError(args.Status);
            }
            else if (window != null)
            {
                ShowMessage(args.Status, ResourceStrings.GetString("Message_ApplyComplete"));
            }
            else
            {
                Finish(args.Status);
            }
        }

        #endregion
    }
}
