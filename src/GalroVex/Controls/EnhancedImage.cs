/*
 * Extends the platform Image with two bindable command slots: one command-plus-parameter pair for
 * a tap and one for a long tap. Each CLR property reads and writes its value through GetValue and
 * SetValue on the matching static BindableProperty, so the value can come from a data binding or a
 * style. The class never executes either command itself. It only holds them for whatever code
 * handles the gestures.
 */
using Xamarin.Forms;
using System.Windows.Input;
using GalroVex.Controls;
using System.IO;
using Xamarin;
using GalroVex.Services;

namespace GalroVex.Controls
{
    public class EnhancedImage : Image
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create<EnhancedImage, ICommand> (
                                                        p => p.Command, null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create<EnhancedImage, object> (
                                                                     p => p.CommandParameter, null);

        public ICommand Command {
            get { return (ICommand)GetValue (CommandProperty); }
            set { SetValue (CommandProperty, value); }
        }

        public object CommandParameter {
            get { return GetValue (CommandParameterProperty); }
            set { SetValue (CommandParameterProperty, value); }
        }


        /// <summary>
        /// This pair is separate from CommandProperty, so a long tap can carry its own command and
        /// parameter. Both default to null, like the tap pair.
        /// </summary>
        public static readonly BindableProperty LongTapCommandProperty = BindableProperty.Create<EnhancedImage, ICommand> (
                                                        p => p.LongTapCommand, null);

        public static readonly BindableProperty LongTapCommandParameterProperty = BindableProperty.Create<EnhancedImage, object> (
                                                                     p => p.LongTapCommandParameter, null);

        public ICommand LongTapCommand {
            get { return (ICommand)GetValue (LongTapCommandProperty); }
            set { SetValue (LongTapCommandProperty, value); }
        }

        public object LongTapCommandParameter {
            get { return GetValue (LongTapCommandParameterProperty); }
            set { SetValue (LongTapCommandParameterProperty, value); }
        }
    }
}
