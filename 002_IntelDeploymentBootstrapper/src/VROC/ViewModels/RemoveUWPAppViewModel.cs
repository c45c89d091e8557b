/*
 * Backs a wizard page that asks whether an installed store app should be replaced. The choice is
 * read from the bundle variable VROC_RemoveUWPApp and each change is written back to it. A command
 * opens the app's page in the store.
 */
using Intel.Deployment.Bootstrapper.ViewModels;
using System.Text;
using System.Windows;
using System.Windows.Input;


namespace Intel.Deployment.Bootstrapper.VROC.ViewModels
{
     public class RemoveUWPAppViewModel : Intel.Deployment.Bootstrapper.ViewModels.BaseViewModel
    {
         private const string AppId = "<STORE_PRODUCT_ID>";

         public RemoveUWPAppViewModel()
         {
             this.StoreAppLink = "ms-windows-store://pdp/?ProductId=<STORE_PRODUCT_ID>";

             // Only outside design mode are the command, the prompt and the bundle-backed choice
             // set up; a designer instance gets just the store link.
             if (!this.IsInDesignMode)
             {
                 this.OpenStoreAppLinkCommand = new RelayCommand(() => this.OpenStoreAppLink());
                 this.Message = ResourceStrings.GetString("RemoveUWPAppView_Prompt");
                 // Defaults to true when the bundle holds no value. A value that changes the
                 // property runs OnShallReplaceAppChanged, which writes it back to the same
                 // variable.
                 this.ShallReplaceApp = this.Bundle.GetBoolean("VROC_RemoveUWPApp", true);
             }
         }

        public string StoreAppLink { get; set; }

        public static readonly DependencyProperty ShallReplaceAppProperty = DO.DependencyPropertyRegister<RemoveUWPAppViewModel, bool>("ShallReplaceApp", o => o.OnShallReplaceAppChanged);

        public bool ShallReplaceApp
        {
            get { return (bool)this.GetValueThreadSafe(ShallReplaceAppProperty); }
            set { this.SetValueThreadSafe(ShallReplaceAppProperty, value); }
        }

        /// <summary>
        /// Keeps the bundle variable in step with the user's latest choice so later steps reading
        /// VROC_RemoveUWPApp see it.
        /// </summary>
        protected virtual void OnShallReplaceAppChanged(bool oldValue, bool newValue)
        {
            this.Bundle.SetBoolean("VROC_RemoveUWPApp", newValue);
        }

        private void OpenStoreAppLink()
        {
            // A null or empty link makes the command do nothing.
            if (!string.IsNullOrEmpty(this.StoreAppLink))
            {
                Helper.LaunchUrl(this.StoreAppLink, BA.Current.Window);
            }
        }

        public static readonly DependencyProperty OpenStoreAppLinkCommandProperty = DO.DependencyPropertyRegister<RemoveUWPAppViewModel, ICommand>("OpenStoreAppLinkCommand");

        public ICommand OpenStoreAppLinkCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(OpenStoreAppLinkCommandProperty); }
            set { this.SetValueThreadSafe(OpenStoreAppLinkCommandProperty, value); }
        }

    }
}
