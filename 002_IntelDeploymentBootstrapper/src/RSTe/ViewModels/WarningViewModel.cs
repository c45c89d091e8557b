using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Intel.Deployment.Bootstrapper.ViewModels;
using BAC = Intel.Deployment.Bootstrapper.CommandSettings;


namespace Intel.Deployment.Bootstrapper.RSTe.ViewModels
{
    /// <summary>
    /// View model for the warning view.
    /// </summary>
    public class WarningViewModel : ResourceStringViewModel
    {
        #region Constructors

        public WarningViewModel()
        {
            // The parameterless constructor shows the link only in design mode. Outside design
            // mode, the link, the file lookup and the command stay off.
            ShowLink = IsInDesignMode;

            Initialize();
        }

        public WarningViewModel(string identifier, bool showLink = false)
            : base(identifier)
        {
            ShowLink = showLink;

            Initialize();
        }

        #endregion

        #region Public Properties

        public bool ShowLink { get; set; }
        public string TextFileLocation { get; set; }
        public bool TextFileExists { get; private set; }

        #endregion

        #region Public Methods

        private void Initialize()
        {
            // Without a link, or in the designer, TextFileLocation and OpenTextFileCommand stay
            // null and TextFileExists stays false.
            if (ShowLink && !IsInDesignMode)
            {
                // populate text and as well as link to it (if it exists)
                TextFileLocation = GetTextFileLocation();
                // Checked once here; it is not refreshed if the file later appears or disappears.
                TextFileExists = File.Exists(TextFileLocation);

                OpenTextFileCommand = new RelayCommand(OpenTextFile);
            }
        }

        /// <summary>
        /// en-US always uses the root removdrv.txt. Other cultures try a subfolder named by the
        /// exact culture name, such as de-DE\removdrv.txt, and fall back to the root file. No
        /// parent-culture folder is tried.
        /// </summary>
        private string GetTextFileLocation()
        {
            // define default value
            string textFileLocation = Path.Combine(Bundle.DefaultInstallFolder, "removdrv.txt");

            // look for culture-specific text file if localized content is applicable
            if (!(BAC.Current.Culture.Equals(CultureInfo.GetCultureInfo("en-US"))))
            {
                // Modify the textFileLocation to return the removdrv.txt file for current culture
                textFileLocation = Path.Combine(
                                                Bundle.DefaultInstallFolder,
                                                BAC.Current.Culture.Name,
                                                "removdrv.txt"
                                               );

                // fall-back to default if the culture specific file does not exist
                if (!File.Exists(textFileLocation))
                {
                    textFileLocation = Path.Combine(Bundle.DefaultInstallFolder, "removdrv.txt");
                }
            }

            return textFileLocation;
        }

        protected void OpenTextFile()
        {
            // Checked again at click time, so nothing opens if the file is missing.
            if (File.Exists(TextFileLocation))
            {
                Helper.LaunchUrl(TextFileLocation, BA.Current.Window);
            }
        }

        #endregion

        #region Public Dependency Properties

        /// <summary>
        /// The OpenTextFileCommand property wraps the OpenTextFileCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty OpenTextFileCommandProperty =
            System.Windows.DO.DependencyPropertyRegister<WarningViewModel, ICommand>("OpenTextFileCommand");

        /// <summary>
        /// The OpenTextFileCommand property is a command that opens the driver removal text file.
        /// </summary>
        public ICommand OpenTextFileCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(OpenTextFileCommandProperty); }
            set { this.SetValueThreadSafe(OpenTextFileCommandProperty, value); }
        }

        #endregion
    }
}
