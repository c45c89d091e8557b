/*
 * Binds the window to a Wizard and keeps Back, Next and the page list in step with it: each change
 * to the wizard's index or pages ends in UpdateButtons, which derives the buttons from
 * CurrentIndex, CurrentView and closeOnNext. Next first runs the current page's NextAction, after
 * elevating if the page asks, then advances one page. After ShowMessage, Next closes the window
 * instead.
 */
using System.Linq;
using System.Windows;
using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// The window: the wizard's current page with Back and Next. In a run with nothing to install the
    /// pages are listed by name and Next only moves on. Once the run is finished, or has failed, its
    /// message shows and Next closes the window.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly Wizard wizard;
        /// <summary>
        /// Set only by ShowMessage and never cleared: from then on Back stays disabled and Next
        /// closes the window.
        /// </summary>
        private bool closeOnNext;

        public MainWindow(Wizard wizard)
        {
            InitializeComponent();
            this.wizard = wizard;
            DataContext = wizard;
            Title = BA.Current.Bundle.Name;
            BackButton.Content = ResourceStrings.GetString("Button_Back");
            wizard.PropertyChanged += (sender, e) => UpdateButtons();
            wizard.Views.CollectionChanged += (sender, e) =>
            {
                // The list is rebuilt from the pages' names on each change, so its indexes match
                // Views and SelectedIndex and CurrentIndex can be copied both ways.
                PageList.ItemsSource = wizard.Views.Select(view => view.NoInstallViewName).ToList();
                UpdateButtons();
            };
            if (BA.Current.CommandSettings.NoInstall)
            {
                PageList.Visibility = Visibility.Visible;
            }
            UpdateButtons();
        }

        /// <summary>
        /// Shows the run's last message; Next then closes the window.
        /// </summary>
        public void ShowMessage(string message)
        {
            MessageText.Text = message;
            MessageText.Visibility = Visibility.Visible;
            closeOnNext = true;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            var view = wizard.CurrentView;
            BackButton.IsEnabled = !closeOnNext && wizard.CurrentIndex > 0;
            NextButton.IsEnabled = closeOnNext || view != null;
            NextButton.Content = closeOnNext ? ResourceStrings.GetString("Button_Close")
                : view != null && view.NextActionText != null && !BA.Current.CommandSettings.NoInstall ? view.NextActionText
                : ResourceStrings.GetString("Button_Next");
            PageList.SelectedIndex = wizard.CurrentIndex;
        }

        private void OnBack(object sender, RoutedEventArgs e)
        {
            wizard.CurrentIndex--;
        }

        private void OnNext(object sender, RoutedEventArgs e)
        {
            if (closeOnNext)
            {
                Close();
                return;
            }

            var view = wizard.CurrentView;
            // In a NoInstall run the page's action is skipped, and Next only moves on.
            if (view.NextAction != null && !BA.Current.CommandSettings.NoInstall)
            {
                if (view.NextActionRequiresElevation && !BA.Current.ElevateEngine())
                {
                    // If elevation is refused, the page stays and its action does not run.
                    return;
                }
                view.NextAction();
            }

            if (wizard.CurrentIndex < wizard.Views.Count - 1)
            {
                wizard.CurrentIndex++;
            }
            else
            {
                // On the last page Next is disabled rather than moving past the end; the next
                // UpdateButtons call, for example from ShowMessage, enables it again.
                NextButton.IsEnabled = false;
            }
        }

        private void OnPageSelected(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example right after ItemsSource is
            // replaced; that must not move the wizard.
            if (PageList.SelectedIndex >= 0)
            {
                wizard.CurrentIndex = PageList.SelectedIndex;
            }
        }
    }
}
