/*
 * Code-behind for the store-app removal page; each constructor creates its own
 * RemoveUWPAppViewModel and passes it to the base View before loading the XAML.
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
    /// Interaction logic for RemoveUWPAppView.xaml
    /// </summary>
    [NoInstallViewName("Remove UWP app")]
    public partial class RemoveUWPAppView : Intel.Deployment.Bootstrapper.Views.View
    {
        public RemoveUWPAppView()
            : base(new RemoveUWPAppViewModel())
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wizard is set on the model by the object initializer, before the base constructor
        /// receives the model.
        /// </summary>
        public RemoveUWPAppView(Wizard wizard)
            : base(new RemoveUWPAppViewModel() { Wizard = wizard })
        {
            InitializeComponent();
        }
    }
}
