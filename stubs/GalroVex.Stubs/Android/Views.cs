// Stand-in for Android's touch events and gesture detector (the phone host): the host delivers
// touches as motion events, and the detector recognises a long press from them.
using System;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    /// <summary>
    /// One touch event; times are in milliseconds.
    /// </summary>
    public class MotionEvent
    {
        public MotionEventActions Action { get; private set; }

        /// <summary>
        /// When the finger went down for the gesture this event belongs to.
        /// </summary>
        public long DownTime { get; private set; }

        public long EventTime { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, X = x, Y = y };
        }
    }

    /// <summary>
    /// Recognises gestures in the touch events handed to it and tells its listener. Android decides
    /// a long press with a timer while the finger is still down; this stand-in has no such timer
    /// and decides it when the touch ends: an up event 500 ms or more after its down event is a
    /// long press, reported with the down event.
    /// </summary>
    public class GestureDetector
    {
        public const long LongPressTimeout = 500;

        readonly SimpleOnGestureListener listener;
        MotionEvent down;

        public GestureDetector(SimpleOnGestureListener listener)
        {
            this.listener = listener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = e;
                    return listener.OnDown(e);
                case MotionEventActions.Up:
                    var pressed = down;
                    down = null;
                    if (pressed != null && e.EventTime - pressed.EventTime >= LongPressTimeout)
                    {
                        listener.OnLongPress(pressed);
                        return true;
                    }
                    return pressed != null && listener.OnSingleTapUp(e);
                case MotionEventActions.Cancel:
                    down = null;
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A listener that ignores every gesture; subclasses override the ones they want.
        /// </summary>
        public class SimpleOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnSingleTapUp(MotionEvent e)
            {
                return false;
            }

            public virtual void OnLongPress(MotionEvent e)
            {
            }
        }
    }
}
