/*
 * Reports game statistics and log messages to a Firebase realtime database, and keeps simple
 * boolean flags in the app's local properties. Each remote method builds its own FirebaseClient on
 * DB_URL and is async void, so callers fire it and move on while every failure is swallowed
 * inside. Counters are string fields in a single entry under a fixed node: a method reads the
 * first entry, parses the counts, deletes the node and posts one replacement entry. Log-style
 * methods just post a new record tagged with the device's platform, idiom and local time.
 */
using Firebase.Xamarin.Database;
using Firebase.Xamarin.Database.Query;
using SolnoNix.Controls;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SolnoNix.Classes
{
    public class DatabaseHandler
    {
        /// <summary>
        /// Root every FirebaseClient here is created with; being public static and not readonly, it
        /// can be reassigned before any call.
        /// </summary>
        public static string DB_URL = "https://game-database.example/";

        /// <summary>
        /// Record posted under GameFinished; all values are strings, and PlayerCount is passed
        /// through unparsed.
        /// </summary>
        private class GameFinished
        {
            public string dDate { get; set; }
            public string Platform { get; set; }
            public string PlayerCount { get; set; }
        }

        /// <summary>
        /// Shape of the single counter entry under a Types node; Count holds the number as text and
        /// must parse as an int.
        /// </summary>
        private class GameType
        {
            public string Count { get; set; }
        }

        /// <summary>
        /// Each member's name, via ToString, is the node name of its counter, so renaming a member
        /// moves the counter to a new node.
        /// </summary>
        public enum Types
        {
            GameFinish,
            GameStart
        }

        /// <summary>
        /// Stores true under name and persists the property store; a failed save is silent, and the
        /// in-memory value set just before stays set.
        /// </summary>
        public static async void SaveLocal(string name)
        {
            try
            {
                Application.Current.Properties[name] = true;
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Any non-null stored value counts, so even a stored false gives true; a missing key
        /// leaves value null and gives false.
        /// </summary>
        public static bool GetLocal(string name)
        {
            object value;
            Application.Current.Properties.TryGetValue(name, out value);
            if (value != null)
                return true;
            return false;
        }

        /// <summary>
        /// Adds one to the counter node named after type, e.g. a stored Count of "41" is replaced
        /// by an entry with "42".
        /// </summary>
        public static async void IncreaseGameCounter(Types type)
        {
            int currentCount = 0;
            try
            {
                var firebase = new FirebaseClient(DB_URL);
                // Takes the first entry of the node; an empty node, a non-List result or a fetch
                // error throws into the catch with currentCount still 0.
                var playingGame = ((List<FirebaseObject<GameType>>)await firebase.Child(type.ToString()).OnceAsync<GameType>())[0].Object;
                currentCount = Int32.Parse(playingGame.Count);
                // Deleting before posting means that, after a successful post, the node holds only
                // the new entry for the next [0] read.
                await firebase.Child(type.ToString()).DeleteAsync();
                await firebase.Child(type.ToString()).PostAsync(new GameType()
                {
                    Count = (currentCount + 1).ToString()
                }, true);
            }
            catch
            {
                //Save if failed
                try
                {
                    // Only rewrites when a positive count was already parsed, i.e. the delete or
                    // post failed; then it posts count+1 again. After a read failure, or a stored
                    // 0, nothing is written.
                    if (currentCount > 0)
                    {
                        var firebase = new FirebaseClient(DB_URL);
                        await firebase.Child(type.ToString()).PostAsync(new GameType()
                        {
                            Count = (currentCount + 1).ToString()
                        }, true);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Single entry of game-start tallies by player count, each an int-parsable string.
        /// </summary>
        private class GameStartPlayers
        {
            public string Players1 { get; set; }
            public string Players2 { get; set; }
            public string Players3 { get; set; }
            public string Players4 { get; set; }
            public string Players5 { get; set; }
            public string PlayersMore { get; set; }
        }

        public static async void IncreasePlayers(int players)
        {
            try
            {
                var firebase = new FirebaseClient(DB_URL);
                var playingGame = ((List<FirebaseObject<GameStartPlayers>>)await firebase.Child("GameStartPlayers").OnceAsync<GameStartPlayers>())[0].Object;
                // All six fields are parsed before any write, so one missing or unparsable field
                // throws and leaves the stored tallies untouched.
                int players1 = Int32.Parse(playingGame.Players1);
                int players2 = Int32.Parse(playingGame.Players2);
                int players3 = Int32.Parse(playingGame.Players3);
                int players4 = Int32.Parse(playingGame.Players4);
                int players5 = Int32.Parse(playingGame.Players5);
                int playersMore = Int32.Parse(playingGame.PlayersMore);

                // 1 to 5 pick their own field; anything else, including 0, negatives and 6 or
                // more, goes to PlayersMore, e.g. players = 7 turns PlayersMore "3" into "4".
                switch (players)
                {
                    case 1:
                        players1++;
                        break;
                    case 2:
                        players2++;
                        break;
                    case 3:
                        players3++;
                        break;
                    case 4:
                        players4++;
                        break;
                    case 5:
                        players5++;
                        break;
                    default:
                        playersMore++;
                        break;
                }
                // Same delete-then-post replacement as IncreaseGameCounter, writing all six values
                // back even though only one changed.
                await firebase.Child("GameStartPlayers").DeleteAsync();
                await firebase.Child("GameStartPlayers").PostAsync(new GameStartPlayers()
                {
                    Players1 = players1.ToString(),
                    Players2 = players2.ToString(),
                    Players3 = players3.ToString(),
                    Players4 = players4.ToString(),
                    Players5 = players5.ToString(),
                    PlayersMore = playersMore.ToString(),
                }, true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Posts one error record under the node named errName; Globals.Log and LogPayment choose
        /// that name.
        /// </summary>
        public static async void SendLog(string errName, string ex)
        {
            try
            {
                var firebase = new FirebaseClient(DB_URL);
                // Platform joins runtime platform and idiom with a space, e.g. "Android Phone";
                // the date is local time formatted by the current culture.
                await firebase.Child(errName).PostAsync(new Globals.ErrorLogData()
                {
                    Error = ex,
                    Platform = Device.RuntimePlatform + " " + Device.Idiom,
                    dDate = DateTime.Now.ToString()
                }, true);
            }
            catch
            {

            }
        }

        public static async void SendFinished(string count)
        {
            try
            {
                var firebase = new FirebaseClient(DB_URL);
                // One new record per call, so finished games accumulate rather than overwrite.
                await firebase.Child("GameFinished").PostAsync(new GameFinished()
                {
                    Platform = Device.RuntimePlatform + " " + Device.Idiom,
                    dDate = DateTime.Now.ToString(),
                    PlayerCount = count
                }, true);
            }
            catch
            {

            }
        }
		/// <summary>
		/// Posts free text under General; Globals.LogGeneral is the caller here.
		/// </summary>
		public static async void SendGeneralLog(string text)
        {
            try
            {
                var firebase = new FirebaseClient(DB_URL);
                await firebase.Child("General").PostAsync(new Globals.GeneralLogData()
                {
                    Msg = text,
                    Platform = Device.RuntimePlatform + " " + Device.Idiom,
                    dDate = DateTime.Now.ToString()
                }, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Posts the given address under Email with platform and time; nothing checks its format.
        /// </summary>
        public static async void SendSubscription(string email)
        {
            try
            {
                var firebase = new FirebaseClient(DB_URL);
                await firebase.Child("Email").PostAsync(new SubscribeItem.EmailData()
                {
                    Email = email,
                    Platform = Device.RuntimePlatform + " " + Device.Idiom,
                    dDate = DateTime.Now.ToString()
                }, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Posts under Unhandled using MainPage's ErrorLogData type rather than the one in Globals.
        /// </summary>
        public static async void SendUnhandled(string errorText)
        {
            try
            {
                var firebase = new FirebaseClient(DB_URL);
                await firebase.Child("Unhandled").PostAsync(new MainPage.ErrorLogData()
                {
                    Error = errorText,
                    Platform = Device.RuntimePlatform + " " + Device.Idiom,
                    dDate = DateTime.Now.ToString()
                }, true);
            }
            catch
            {

            }
        }
    }


}
