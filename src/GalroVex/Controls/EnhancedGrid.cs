/*
 * Defines a Grid that holds a bindable long-tap command and its parameter, so either can be set
 * from a binding or from code; the class only stores them and never runs the command itself.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace GalroVex.Controls
{
    public class EnhancedGrid : Grid
    {
        /// <summary>
        /// Both properties are registered with a null default, so a grid with no binding returns
        /// null for each.
        /// </summary>
        public static readonly BindableProperty LongTapCommandProperty = BindableProperty.Create<EnhancedGrid, ICommand>(p => p.LongTapCommand, null);
        public static readonly BindableProperty LongTapCommandParameterProperty = BindableProperty.Create<EnhancedGrid, object>(p => p.LongTapCommandParameter, null);

        public EnhancedGrid()
        {

        }

        public ICommand LongTapCommand
        {
            get { return (ICommand)GetValue(LongTapCommandProperty); }
            set { SetValue(LongTapCommandProperty, value); }
        }

        public object LongTapCommandParameter
        {
            get { return GetValue(LongTapCommandParameterProperty); }
            set { SetValue(LongTapCommandParameterProperty, value); }
        }
    }
}
