/*
 * Holds a static handler with the signature of a keyboard press event.
 */
using Xamarin.Forms;
using SolnoNix.Classes;

namespace SolnoNix
{
    public class KeyboardUWP
    {
        public static void KeyboardPressed(object sender, object args)
        {
        }
    }
}
