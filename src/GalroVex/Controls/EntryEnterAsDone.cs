/*
 * An Entry subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace GalroVex.Controls
{
	public class EntryEnterAsDone : Entry
	{
		public EntryEnterAsDone ()
		{
		}
	}
}
