/*
 * Wraps the platform's native service so shared code can play sounds and reach analytics, crash
 * reports and key input. Every method catches and logs exceptions instead of throwing them. Sounds
 * are chosen by enum member, and the member's name is passed as the file name. Names containing
 * "bkg_" go to the background music channel and depend on Globals.SoundMusicEnabled; all others
 * depend on Globals.SoundSFXEnabled.
 */
using System;

namespace SolnoNix.Classes
{
    public class Sound
    {
        /// <summary>
        /// Resolved through DependencyService when the class is first used, and shared by every
        /// method here and by callers such as RateHandler.
        /// </summary>
        static public IDeviceSpecific Manager { get; } = Xamarin.Forms.DependencyService.Get<IDeviceSpecific>();//just to get access to all my options on this class

        public static void PlaySound(SoundsMP3 sound)
        {
            try
            {
                // Example: SoundsMP3.bkg_space becomes "bkg_space", which contains "bkg_", so it
                // goes to PlaySoundBkgMP3 and is skipped when music is off. SoundsMP3.coin goes to
                // PlaySoundMP3 and depends on the effects setting.
                if (sound.ToString().Contains("bkg_"))
                {
                    if (!Globals.SoundMusicEnabled)
                        return;
                    Manager.PlaySoundBkgMP3(sound.ToString());
                }
                else
                {
                    if (!Globals.SoundSFXEnabled)
                        return;
                    Manager.PlaySoundMP3(sound.ToString());
                }
            }
            catch (Exception ex)
            {
                Globals.Log("PlaySound() tried: " + sound + " with ex: " + ex);
            }
        }
        /// <summary>
        /// Same routing as the MP3 overload, using the WAV methods of the native service.
        /// </summary>
        public static void PlaySound(SoundsWAV sound)
        {
            try
            {
                if (sound.ToString().Contains("bkg_"))
                {
                    if (!Globals.SoundMusicEnabled)
                        return;
                    Manager.PlaySoundBkgWAV(sound.ToString());
                }
                else
                {
                    if (!Globals.SoundSFXEnabled)
                        return;
                    Manager.PlaySoundWAV(sound.ToString());
                }
            }
            catch (Exception ex)
            {
                Globals.Log("PlaySoundWav() tried: " + sound + " with ex: " + ex);
            }
        }
        public static void PlayButtonPlop()
        {
            try
            {
                PlaySound(SoundsMP3.plop);
            }
            catch (Exception ex)
            {
                Globals.Log("PlayButtonPlop() ex: " + ex);
            }
        }
        public static void StopBkg()
        {
            try
            {
                Manager.StopBkg();
            }
            catch (Exception ex)
            {
                Globals.Log("StopBkg() ex: " + ex);
            }
        }
        /// <summary>
        /// Forwards the string to the native service on every platform; no platform check is made
        /// here.
        /// </summary>
        public static void TrackWindowsEvent(string data)
        {
            try
            {
                Manager.TrackEvent(data);
            }
            catch(Exception ex)
            {
                Globals.Log("TrackWindowsEvent() ex: " + ex);
            }
        }
        /// <summary>
        /// Returns the empty string when the native call throws.
        /// </summary>
        public static string GetCrashReport()
        {
            string results = "";
            try
            {
                results = Manager.GetCrashReport();
            }
            catch(Exception ex)
            {
                Globals.Log("GetCrashReport() ex: " + ex);
            }
            return results;
        }
        public static void DeleteCrashReport()
        {
            try
            {
                Manager.DeleteCrashReport();
            }
            catch(Exception ex)
            {
                Globals.Log("DeleteCrashReport() ex: " + ex);
            }
        }
        /// <summary>
        /// Forwards only on UWP, and always returns false whatever the native KeyDown returns.
        /// </summary>
        public static bool KeyDown(string key)
        {
            try
            {
                if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
                {
                    Manager.KeyDown(key);
                }
            }
            catch(Exception ex)
            {
                Globals.Log("KeyDown() ex: " + ex);
            }
            return false;
        }
        public enum CustomAppEvent
        {
            /// <summary>
            /// Sent to the native service as its int value, so these numbers must stay in step with
            /// the platform code.
            /// </summary>
            AddToCart = 1,
            FinishedGame = 2
        };
        public static void LogPurchase()
        {
            try
            {
                Manager.LogPurchase();
            }
            catch(Exception ex)
            {
                Globals.Log("LogPurchase() ex: " + ex);
            }
        }

        public static void LogCustomEvent(CustomAppEvent ev)
        {
            try
            {
                Manager.LogCustomEvent((int)ev);
            }
            catch (Exception ex)
            {
                Globals.Log("LogCustomEvent() ex: " + ex);
            }
        }
        /// MP3
        public enum SoundsMP3//please use the file name rather then the sound type. 
        {
            /// <summary>
            /// Any member whose name contains "bkg_" is treated as background music by PlaySound.
            /// </summary>
            plop,
            explosion,
            explosion2,
            explosion3,
            lost,
            lost2,
            walking,
            running,
            dice_finished,
            laser_shot2,
            laser_shot3,
            laser_shot4,
            crash,
            airplane_launch,
            coin,
            knock,
            assign,
            powerup,
            powerup2,
            funny,
            game,
            bkg_medieval,
            bkg_jungle,
            bkg_puzzle,
            bkg_ninja,
            bkg_trueorfalse,
            bkg_space,
            bkg_moles,
            bkg_main,
            bkg_general,
            bkg_flyrun,
            won,
            slash
        };
        /// WAV
        public enum SoundsWAV//please use the file name rather then the sound application. 
        {
            /// <summary>
            /// No member here contains "bkg_", so each one plays through PlaySoundWAV as a sound
            /// effect.
            /// </summary>
            wrong,
            coin2
        };
    }
}
