/*
 * Code-behind for the warning page; each constructor builds a WarningViewModel from the given
 * resource identifier, link flag or wizard and hands it to the base View before loading the XAML.
 */
using Intel.Deployment.Bootstrapper.Attributes;
using Intel.Deployment.Bootstrapper.Models;
using Intel.Deployment.Bootstrapper.VROC.ViewModels;
using Intel.Deployment.Bootstrapper.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Intel.Deployment.Bootstrapper.VROC.Views
{
    /// <summary>
    /// Interaction logic for WarningView.xaml
    /// </summary>
    [NoInstallViewName("Warning")]
    public partial class WarningView : Intel.Deployment.Bootstrapper.Views.View
    {
        public WarningView()
            : base(new WarningViewModel())
        {
            InitializeComponent();
        }

        /// <summary>
        /// Without showLink the model keeps the link off, so no text file command is created.
        /// </summary>
        public WarningView(string resourceId)
            : base(new WarningViewModel(resourceId))
        {
            InitializeComponent();
        }

        public WarningView(string resourceId, bool showLink)
            : base(new WarningViewModel(resourceId, showLink))
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses the parameterless model, so the text file link is never shown at run time.
        /// </summary>
        public WarningView(Wizard wizard)
            : base(new WarningViewModel() { Wizard = wizard})
        {
            InitializeComponent();
        }

        public WarningView(Wizard wizard, string resourceId)
            : base(new WarningViewModel(resourceId) { Wizard = wizard })
        {
            InitializeComponent();
        }
    }
}
