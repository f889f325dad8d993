/*
 * A Xamarin.Forms Editor subclass whose constructor adds no behavior.
 */
using Xamarin.Forms;

namespace GalroVex.Controls
{
    public class AutoKeyboardEditor : Editor
    {
        public AutoKeyboardEditor()
        {
            
        }
    }
}
