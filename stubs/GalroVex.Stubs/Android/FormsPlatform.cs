// Stand-in for the Android activity and renderer base of Xamarin.Forms (the phone host): the
// activity hands its application to the headless Forms platform (HeadlessHost) and passes sleep
// and resume on to it; a renderer gets its element and the touches the host delivers.
using System;
using Android.App;
using Android.Views;

namespace Xamarin.Forms
{
    /// <summary>
    /// Names the renderer for an element type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity that shows a Forms application.
    /// </summary>
    public class FormsApplicationActivity : Activity
    {
        Application application;
        bool paused;

        /// <summary>
        /// The platform showing the application.
        /// </summary>
        public HeadlessHost Host { get; private set; }

        /// <summary>
        /// Shows the application: hands it to a new HeadlessHost, which shows its main page and
        /// starts it.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            this.application = application;
            Host = new HeadlessHost();
            Host.Load(application);
        }

        /// <summary>
        /// The activity leaves the screen: the application goes to sleep.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            if (application != null)
            {
                paused = true;
                Host.Sleep();
            }
        }

        /// <summary>
        /// Back on the screen after a pause: the application resumes.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (application != null && paused)
            {
                paused = false;
                Host.Resume();
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs
        where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; private set; }
        public TElement NewElement { get; private set; }
    }

    /// <summary>
    /// Draws a Forms view on the phone and takes its touches.
    /// </summary>
    public class ViewRenderer
    {
        public View Element { get; private set; }

        /// <summary>
        /// Raised for each touch on the view. On Android Touch, GenericMotion and their argument
        /// types belong to the native view the renderer derives from.
        /// </summary>
        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>
        /// Raised for motion that is not a touch (mouse, trackball); the host has none to deliver.
        /// </summary>
#pragma warning disable CS0067
        public event EventHandler<GenericMotionEventArgs> GenericMotion;
#pragma warning restore CS0067

        /// <summary>
        /// Attaches the renderer to an element (null detaches it) and raises OnElementChanged.
        /// </summary>
        public void SetElement(View element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<View>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<View> e)
        {
        }

        /// <summary>
        /// Delivers a touch on the view, as the phone's screen does.
        /// </summary>
        public void DispatchTouch(MotionEvent e)
        {
            Touch?.Invoke(this, new TouchEventArgs(e));
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e)
            {
                Event = e;
            }

            public MotionEvent Event { get; private set; }
        }

        public class GenericMotionEventArgs : EventArgs
        {
            public GenericMotionEventArgs(MotionEvent e)
            {
                Event = e;
            }

            public MotionEvent Event { get; private set; }
        }
    }
}
