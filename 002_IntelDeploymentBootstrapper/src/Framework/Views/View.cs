using System;
using System.Linq;
using System.Windows.Controls;
using Intel.Deployment.Bootstrapper.Attributes;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// A page of the wizard. Next runs its NextAction when it has one (elevating first when asked),
    /// under NextActionText, then moves on; without one, Next just moves on.
    /// </summary>
    public class View : UserControl
    {
        public View(BaseViewModel viewModel)
        {
            DataContext = viewModel;
            var attribute = GetType().GetCustomAttributes(typeof(NoInstallViewNameAttribute), true).FirstOrDefault() as NoInstallViewNameAttribute;
            NoInstallViewName = attribute == null ? GetType().Name : attribute.Name;
        }

        public Action NextAction { get; set; }

        public bool NextActionRequiresElevation { get; set; }

        public string NextActionText { get; set; }

        public string NoInstallViewName { get; set; }

        /// <summary>
        /// Back to the plain Next button.
        /// </summary>
        public void ResetCustomNextButton()
        {
            NextAction = null;
            NextActionRequiresElevation = false;
            NextActionText = null;
        }
    }
}
