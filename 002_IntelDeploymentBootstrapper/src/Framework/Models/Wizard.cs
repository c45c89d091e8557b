/*
 * Holds the wizard's pages in order and the index of the page shown, and raises PropertyChanged so
 * a bound window can follow both. CurrentView is not stored but read from Views at CurrentIndex on
 * each get, so a change to the list or to the index also announces CurrentView.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Intel.Deployment.Bootstrapper.Views;

namespace Intel.Deployment.Bootstrapper.Models
{
    /// <summary>
    /// The window's pages and the one shown.
    /// </summary>
    public class Wizard : INotifyPropertyChanged
    {
        private int currentIndex;

        public Wizard()
        {
            Views = new ObservableCollection<View>();
            // Inserting or adding a page can change which page sits at the current index, so
            // CurrentView is announced even though the index stays the same.
            Views.CollectionChanged += (sender, e) => OnPropertyChanged("CurrentView");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<View> Views { get; private set; }

        public int CurrentIndex
        {
            get { return currentIndex; }
            set
            {
                currentIndex = value;
                OnPropertyChanged("CurrentIndex");
                OnPropertyChanged("CurrentView");
            }
        }

        /// <summary>
        /// The page shown; null while there is none.
        /// </summary>
        public View CurrentView
        {
            // CurrentIndex takes any value without a check, so an index of -1 or past the end
            // gives null here.
            get { return currentIndex >= 0 && currentIndex < Views.Count ? Views[currentIndex] : null; }
        }

        public void InsertView(int index, View view)
        {
            Views.Insert(index, view);
        }

        public void AddView(View view)
        {
            Views.Add(view);
        }

        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
