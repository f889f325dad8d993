/*
 * A Label that stores a long-tap command and its parameter as bindable properties. The class only
 * holds these values and never invokes the command itself.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace GalroVex.Controls
{
	public class EnhancedLabel : Label
	{
		#region Fields

		/// <summary>
		/// Both properties default to null and bind one-way, so changes on the source reach the
		/// label but values set on the label are not sent back.
		/// </summary>
		public static readonly BindableProperty LongTapCommandProperty = BindableProperty.Create<EnhancedLabel, ICommand>(p => p.LongTapCommand, default(ICommand), BindingMode.OneWay);

		public static readonly BindableProperty LongTapCommandParameterProperty = BindableProperty.Create<EnhancedLabel, object>(p => p.LongTapCommandParameter, default(object), BindingMode.OneWay);

		#endregion

		#region Constructors

		public EnhancedLabel()
		{

		}

		#endregion


		#region Properties

		public ICommand LongTapCommand {
			get { return (ICommand)GetValue(LongTapCommandProperty); }
			set { SetValue(LongTapCommandProperty, value); }
		}

		public object LongTapCommandParameter {
			get { return GetValue(LongTapCommandParameterProperty); }
			set { SetValue(LongTapCommandParameterProperty, value); }
		}

		#endregion


	}

}
