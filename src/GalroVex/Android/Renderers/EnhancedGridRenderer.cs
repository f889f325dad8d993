/*
 * Registers the Android renderer for EnhancedGrid and turns a long press on the native view into
 * execution of the grid's LongTapCommand. Touch and generic-motion events go to a GestureDetector,
 * and its FancyGestureListener raises LongPress. Those event handlers are attached and detached in
 * OnElementChanged as the element is set or cleared.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GalroVex.Android;
using GalroVex.Android.Renderers;
using GalroVex.Controls;

[assembly: ExportRenderer (typeof(EnhancedGrid), typeof(EnhancedGridRenderer))]
namespace GalroVex.Android.Renderers
{
    public class EnhancedGridRenderer : ViewRenderer
    {
        /// <summary>
        /// Created once per renderer in the constructor; the detector reports gestures to this
        /// listener.
        /// </summary>
        private readonly FancyGestureListener listener;
        private readonly GestureDetector detector;

        public EnhancedGridRenderer()
        {
            listener = new FancyGestureListener();
            detector = new GestureDetector(listener);

            listener.LongPress += HandleLongPress;
        }

        /// <summary>
        /// The cast is valid only while an EnhancedGrid is attached as Element.
        /// </summary>
        private EnhancedGrid EnhancedGrid { get { return (EnhancedGrid) Element; } }

        private void HandleLongPress()
        {
            // The command is optional, and CanExecute is checked with the same parameter later
            // passed to Execute, so a disabled command ignores the press.
            if (EnhancedGrid.LongTapCommand != null &&
                EnhancedGrid.LongTapCommand.CanExecute(EnhancedGrid.LongTapCommandParameter))
            {
                EnhancedGrid.LongTapCommand.Execute(EnhancedGrid.LongTapCommandParameter);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // Handlers are removed when the element goes away and added only on first attach. An
            // element swap, where both are non-null, leaves them in place, which avoids
            // subscribing twice.
            if (e.NewElement == null)
            {
                GenericMotion -= HandleGenericMotion;
                Touch -= HandleTouch;
            }
            if (e.OldElement == null)
            {
                GenericMotion += HandleGenericMotion;
                Touch += HandleTouch;
            }
        }

        private void HandleTouch(object sender, TouchEventArgs e)
        {
            // Every touch is fed to the detector, which decides from the event sequence whether a
            // long press occurred.
            detector.OnTouchEvent(e.Event);
        }

        private void HandleGenericMotion(object sender, GenericMotionEventArgs e)
        {
            detector.OnTouchEvent(e.Event);
        }
    }
}
