/*
 * Page that receives a schedule view model through its constructor and uses it as the binding
 * context for its markup.
 */
using GalroVex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalroVex
{
    public partial class ScheduleItPage : ContentPage
    {
      
        public ScheduleItPage(GalroVex.ViewModels.ScheduleItViewModel vm)
        {
            this.InitializeComponent();
            this.BindingContext = ViewModel = vm;
        }
        public ScheduleItViewModel ViewModel { get; set; }
    }
}
