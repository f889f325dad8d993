using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace GalroVex.Mvvm
{
    /// <summary>
    /// Base of the view models: the navigation of the page that shows it, and change notices.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public ViewModel(INavigation nav)
        {
            Navigation = nav;
        }

        public delegate ViewModel Factory(INavigation nav);

        public INavigation Navigation { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called when the page that shows this view model appears.
        /// </summary>
        public virtual void OnEnter()
        {
        }

        /// <summary>
        /// Called when the page that shows this view model disappears.
        /// </summary>
        public virtual void OnLeave()
        {
        }
    }
}
