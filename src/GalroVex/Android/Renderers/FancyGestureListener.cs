using System;
using Android.Views;

namespace GalroVex.Android.Renderers
{
    /// <summary>
    /// Turns the detector's long press into a plain event for the renderer that owns it.
    /// </summary>
    public class FancyGestureListener : GestureDetector.SimpleOnGestureListener
    {
        /// <summary>
        /// Raised when the detector recognises a long press.
        /// </summary>
        public event Action LongPress;

        public override void OnLongPress(MotionEvent e)
        {
            LongPress?.Invoke();
        }
    }
}
