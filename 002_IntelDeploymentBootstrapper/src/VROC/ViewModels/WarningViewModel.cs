/*
 * Backs a warning page whose text comes from a resource identifier and which can offer a link to a
 * removdrv.txt file. When the link is shown outside design mode, Initialize resolves the file path
 * once, records whether the file exists and creates the command that opens it.
 */
using Intel.Deployment.Bootstrapper.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace Intel.Deployment.Bootstrapper.VROC.ViewModels
{
    public class WarningViewModel : Intel.Deployment.Bootstrapper.ViewModels.ResourceStringViewModel
    {
        public WarningViewModel()
        {
            // The parameterless form shows the link only in the designer, where Initialize skips
            // the file lookup, so at run time this form never offers the link.
            this.ShowLink = this.IsInDesignMode;
            this.Initialize();
        }

        public WarningViewModel(string identifier, bool showLink = false)
            : base(identifier)
        {
            this.ShowLink = showLink;
            this.Initialize();
        }

        public bool ShowLink { get; set; }
        public string TextFileLocation { get; set; }
        public bool TextFileExists { get; private set; }

        private void Initialize()
        {
            if (this.ShowLink && !this.IsInDesignMode)
            {
                this.TextFileLocation = this.GetTextFileLocation();
                this.TextFileExists = System.IO.File.Exists(this.TextFileLocation);

                this.OpenTextFileCommand = new RelayCommand(() => this.OpenTextFile());
            }
        }

        /// <summary>
        /// A culture other than en-US first tries a subfolder named after it, for example
        /// DefaultInstallFolder\de-DE\removdrv.txt. If that file is missing, or the culture is
        /// en-US, the path in the install folder itself is returned even when that file does not
        /// exist.
        /// </summary>
        private string GetTextFileLocation()
        {
            if (!CommandSettings.Current.Culture.Equals(System.Globalization.CultureInfo.GetCultureInfo("en-US")))
            {
                string path = System.IO.Path.Combine(this.Bundle.DefaultInstallFolder, CommandSettings.Current.Culture.Name, "removdrv.txt");

                if (System.IO.File.Exists(path))
                {
                    return path;
                }
            }

            return System.IO.Path.Combine(this.Bundle.DefaultInstallFolder, "removdrv.txt");
        }

        protected void OpenTextFile()
        {
            // Checked again on each click, since TextFileExists was recorded only once in
            // Initialize; a missing file makes the command do nothing.
            if (System.IO.File.Exists(this.TextFileLocation))
            {
                Helper.LaunchUrl(this.TextFileLocation, BA.Current.Window);
            }
        }       

        public static readonly DependencyProperty OpenTextFileCommandProperty = DO.DependencyPropertyRegister<WarningViewModel, ICommand>("OpenTextFileCommand");

        public ICommand OpenTextFileCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(OpenTextFileCommandProperty); }
            set { this.SetValueThreadSafe(OpenTextFileCommandProperty, value); }
        }
    }
}
