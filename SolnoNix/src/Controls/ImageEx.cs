/*
 * An image that, when OnPressed and OnReleased are called, plays a shrink-and-restore animation,
 * raises the Pressed and Released events and plays a click sound. The two public flags turn the
 * scaling and the sound off for each instance.
 */
using System;

using Xamarin.Forms;
using SolnoNix.Classes;

namespace SolnoNix.Controls
{
    public class ImageEx : Image
    {
        public bool UseClickEffect = true;
        public bool UseSound = true;

        public ImageEx ()
        {
        }

        public event EventHandler Pressed;
        public event EventHandler Released;

        /// <summary>
        /// Shrinks to 75% over 50 ms, then raises Pressed, then plays the sound; because the scale
        /// is awaited, the event fires only after the animation ends. Any exception, including one
        /// thrown by a Pressed handler, is caught and logged with both flag values, since an async
        /// void method cannot pass it back to its caller.
        /// </summary>
        public async void OnPressed()
        {
            try
            {
                if(UseClickEffect == true)
                {
                    await this.ScaleTo(0.75, 50, Easing.CubicOut);
                }

                if (Pressed != null)
                {
                    Pressed(this, EventArgs.Empty);
                }

                if(UseSound == true)
                {
                    Sound.PlayButtonPlop();
                }
            }
            catch(Exception Ex)
            {
                Globals.Log("OnPressed() UseSound: " + UseSound.ToString() 
                    + " UseClickEffect: " + UseClickEffect.ToString() + " Ex: " + Ex.ToString());
            }
        }

        /// <summary>
        /// Restores scale 1.0 over 50 ms before raising Released; no sound plays here, though the
        /// log line still reports UseSound.
        /// </summary>
        public async void OnReleased()
        {
            try
            {
                if(UseClickEffect == true)
                {
                    await this.ScaleTo(1.0, 50, Easing.Linear);
                }

                if (Released != null)
                {
                    Released(this, EventArgs.Empty);
                }
            }
            catch(Exception Ex)
            {
                Globals.Log("OnReleased() UseSound: " + UseSound.ToString() 
                    + " UseClickEffect: " + UseClickEffect.ToString() + " Ex: " + Ex.ToString());
            }
        }
    }
}
