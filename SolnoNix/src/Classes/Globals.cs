/*
 * Holds the game's process-wide state and helpers as static members: the player list and turn,
 * play and display settings, sound and graphics flags, and screen size. Random helpers wrap two
 * shared Random instances behind locks so calls from several threads are serialised. Log picks a
 * database node from the running platform, appends the current page, sends through
 * DatabaseHandler.SendLog and remembers the text so repeats are dropped; LogPayment and LogGeneral
 * send without that check. Being static and mutable, values persist across pages until reassigned.
 */
using SolnoNix.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SolnoNix.Classes
{
    internal class Globals
    {
        public enum Languages
        {
            ENG,
            SWE
        }

        public static bool DidFinishGame = false;

        public class ErrorLogData
        {
            public string Error;
            public string Platform;
            public string dDate;
        }


        public class GeneralLogData
        {
            public string Msg;
            public string Platform;
            public string dDate;
        }

        public static uint AnimationSpeed = 200;
        public static Easing AnimationType = Easing.Linear;
        public static bool PageAnimationsEnabled = false;
        public static bool IsExiting = false;
        public static bool Exited = false;
        public static int HardModeCount = 1;
        public static bool IsTesting = false;
        public static List<Player> Players = new List<Player>();
        public static int PlayerCount = 1; //Default
        public static int WhosTurn = 1;
        public static int PlayerListHeight = 150;
        public static int ExtraDrinks = 0;

        private static bool m_HighGFXEnabled = true;
        public static bool AutoMovement = true;
        public static bool SoundSFXEnabled = true;
        public static bool SoundMusicEnabled = false;
        public static int DiceSides = 6;
        public static double MapTileOpacity = 1; //Default map tile opacity
        public static Languages Language = Languages.ENG;
        public static Map PreviousMap;

        /// <summary>
        /// Separate Random and lock pairs for ints and doubles, so the two helpers never wait on
        /// each other.
        /// </summary>
        private static readonly Random getrandom = new Random();
        private static readonly object syncLock = new object();

        private static readonly Random getrandomDbl = new Random();
        private static readonly object syncLockDbl = new object();

        /// <summary>
        /// Texts already sent by Log; entries are only added, so the list grows with each distinct
        /// message.
        /// </summary>
        private static List<string> m_MessagesSent = new List<string>();

        public static double GAME_WIDTH;
        public static double GAME_HEIGHT;

        /// <summary>
        /// Each read returns a fresh 1 or 2 from RandomNumber, so two reads can differ; the setter
        /// stores nothing.
        /// </summary>
        public static int Drinks
        {
            get
            {
                return RandomNumber(1, 2);
            }
            set
            { }
        }
        public static void SetDrinks(int value)
        {
            ExtraDrinks = value;
        }

        /// <summary>
        /// Random base plus the ExtraDrinks set by SetDrinks, e.g. a roll of 2 with ExtraDrinks 3
        /// gives 5.
        /// </summary>
        public static int GetDrinks()
        {
            return Drinks + ExtraDrinks;
        }

        public static string DrinkWord()
        {
            return "Drink";
        }

        public static bool IsPhone()
        {
            return Device.Idiom == TargetIdiom.Phone;
        }

        public static bool IsWindows()
        {
            return Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "WinPhone" || Device.RuntimePlatform == "WinRT";
        }
        public static bool IsiOS()
        {
            // macOS is grouped with iOS, so Log files both under ErrorIOS.
            return Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "macOS";
        }
        public static bool IsAndroid()
        {
            return Device.RuntimePlatform == "Android";
        }

        public static bool IsHighGFX()
        {
            return !m_HighGFXEnabled;
        }

        public static void StartExitPage()
        {
            // Set before the page is shown, so the flag is already true while ExitPage is built
            // and displayed.
            IsExiting = true;
            PageHandler.ShowPage(new ExitPage());
        }

        public static int RandomNumber(int min, int max)
        {
            // Random.Next excludes its upper bound, so incrementing max makes the range inclusive:
            // RandomNumber(1, 2) returns 1 or 2.
            max++;
            // System.Random is not thread-safe, so each use of the shared instance goes through
            // the lock.
            lock (syncLock)
            {
                return getrandom.Next(min, max);
            }
        }

        public static double RandomNumberDbl()
        {
            lock (syncLockDbl)
            {
                return getrandomDbl.NextDouble();
            }
        }

        public static bool IsOdd(int value)
        {
            // Tests for a non-zero remainder so negatives work: -3 % 2 is -1, which counts as odd.
            return value % 2 != 0;
        }

        public static void Log(string ex)
        {
            try
            {
                // Repeats are dropped before any work, keyed on the text as passed in, before
                // platform or page suffixes are added.
                if (m_MessagesSent.Contains(ex))
                {
                    return;
                }
                string originalMessage = ex;
                try
                {
                    string dbPath = "ErrorUWP";
                    if (IsWindows())
                        dbPath = "ErrorUWP";
                    else if (IsiOS())
                        dbPath = "ErrorIOS";
                    else if (IsAndroid())
                        dbPath = "ErrorAndroid";
                    else
                    {
                        // Unrecognised platforms fall back to the UWP node, with a marker appended
                        // to tell them apart.
                        dbPath = "ErrorUWP";
                        ex += " WRONG PLATFORM ";
                    }
                    try
                    {
                        // Own try so a failure reading the current page still lets the log go out.
                        ex += " CurrentPage: " + PageHandler.CurrentPage;
                    }
                    catch { }


                    DatabaseHandler.SendLog(dbPath, ex);

                    // Recorded right after SendLog returns; since SendLog is async void, this
                    // happens whether or not the post later succeeds.
                    m_MessagesSent.Add(originalMessage);
                }
                catch (Exception exc)
                {
                }
            }
            catch (Exception exc)
            {

            }
        }
        public static void LogGeneral(string text)
        {
            try
            {
                // No repeat filtering here; SendGeneralLog adds platform and time itself.
                DatabaseHandler.SendGeneralLog(text);
            }
            catch (Exception exc)
            {

            }
        }
        public static void LogPayment(string ex)
        {
            try
            {
                try
                {
                    // Every branch resolves to ErrorPayment, so payment errors share one node
                    // across platforms, and repeated texts are not filtered as in Log.
                    string dbPath = "ErrorPayment";
                    if (IsWindows())
                        dbPath = "ErrorPayment";
                    else if (IsiOS())
                        dbPath = "ErrorPayment";
                    else if (IsAndroid())
                        dbPath = "ErrorPayment";
                    else
                    {
                        dbPath = "ErrorPayment";
                    }
                    try
                    {
                        ex += " CurrentPage: " + PageHandler.CurrentPage;
                    }
                    catch { }


                    DatabaseHandler.SendLog(dbPath, ex);
                }
                catch (Exception exc)
                {
                }
            }
            catch (Exception exc)
            {

            }
        }
        /// <summary>
        /// Thin wrapper over Rectangle.IntersectsWith.
        /// </summary>
        public static bool Intersects(Rectangle rec, Rectangle rec2)
        {
            return rec.IntersectsWith(rec2);
        }


    }
}
