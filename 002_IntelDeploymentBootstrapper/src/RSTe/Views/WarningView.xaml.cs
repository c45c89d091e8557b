/*
 * Code-behind for a wizard warning page. Every constructor creates a WarningViewModel from the
 * given resource id, link flag or wizard and passes it to the base View, then loads the XAML.
 */
using System.Windows;
using Intel.Deployment.Bootstrapper.Attributes;
using System.Windows.Controls;
using Intel.Deployment.Bootstrapper.ViewModels;
using Intel.Deployment.Bootstrapper.RSTe.ViewModels;
using Intel.Deployment.Bootstrapper.Models;
using Intel.Deployment.Bootstrapper.Views;

namespace Intel.Deployment.Bootstrapper.RSTe.Views
{
    /// <summary>
    /// The Interaction logic for the WarningView.
    /// </summary>
    [NoInstallViewName("Warning")]
    public partial class WarningView : Intel.Deployment.Bootstrapper.Views.View
    {
        public WarningView()
			: base(new WarningViewModel())
        {
            this.InitializeComponent();
        }

        public WarningView(string resourceId)
			: base(new WarningViewModel(resourceId))
        {
            this.InitializeComponent();
        }

        public WarningView(string resourceId, bool showLink)
            : base(new WarningViewModel(resourceId, showLink))
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// These overloads assign the wizard directly on the view model; the other constructors
        /// leave it unset. They do not take a link flag, so no link is shown outside design mode.
        /// </summary>
        public WarningView(Wizard wizard)
			: base(new WarningViewModel() { Wizard = wizard })
        {
            this.InitializeComponent();
        }

        public WarningView(Wizard wizard, string resourceId)
			: base(new WarningViewModel(resourceId) { Wizard = wizard })
        {
            this.InitializeComponent();
        }
    }
}
