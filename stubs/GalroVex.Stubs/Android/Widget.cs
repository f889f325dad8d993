// Stand-in for Android's toasts (the phone host): a shown toast is written to the console.
using System;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        /// <summary>
        /// Writes "[toast] text" to the console.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("[toast] " + text);
        }
    }
}
