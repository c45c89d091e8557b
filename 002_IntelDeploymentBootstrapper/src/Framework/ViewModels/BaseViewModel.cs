using System.ComponentModel;
using System.Windows;
using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// Base of the pages' view models.
    /// </summary>
    public class BaseViewModel : DependencyObject
    {
        public bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        /// <summary>
        /// The running application's bundle; null in the designer.
        /// </summary>
        public Bundle Bundle
        {
            get { return BA.Current == null ? null : BA.Current.Bundle; }
        }

        public Wizard Wizard { get; set; }

        /// <summary>
        /// The page's message.
        /// </summary>
        public string Message { get; set; }
    }
}
