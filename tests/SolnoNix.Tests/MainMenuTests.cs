/*
 * Covers the main menu outside a match: sound settings kept across starts, share and rate dialogs,
 * the unlock-all purchase, crash logs sent on the next start, restoring a game left through
 * ExitPage, and the rating prompt after a finished game. Each test starts the app itself. Passing
 * Phone.Home to Phone.Start starts it again over the home of the run before, so saved data is read
 * back. Store reads what the app wrote to records.json files, and Prop reads saved Application
 * properties on the main thread. Dialog answers are queued in Phone.Answers before the tap, and
 * results are checked as lines printed to Phone.Output.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Plugin.InAppBilling;
using SolnoNix.Classes;
using SolnoNix.Controls;
using SolnoNix.Droid;
using SolnoNix.Pages;
using Xamarin.Forms;
using Xunit;

namespace SolnoNix.Tests
{
    public class MainMenuTests
    {
        static string Store(string child)
        {
            var file = Path.Combine(Phone.Home, "Documents", "firebase", "game-database.example", child, "records.json");
            // A missing file gives an empty string, so Contains checks keep polling until the app
            // writes the record.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        static Task<object> Prop(string key)
        {
            // A missing key gives null, which tests check with Assert.Null.
            return Phone.Run(() => Application.Current.Properties.TryGetValue(key, out var v) ? v : null);
        }

        [Fact]
        public async Task SoundTogglesSaveAndAreReadBackOnTheNextStart()
        {
            Phone.Start<MainApplication, MainActivity>();
            await Phone.Tap("ImgSound");
            await Phone.Tap("ImgSoundBkg");
            Assert.True(await Phone.WaitFor(() => Phone.Printed("sound: Sounds/bkg_main.mp3")));
            // After the two taps, SFX is saved false and Music true.
            Assert.Equal(false, await Prop("SFX"));
            Assert.Equal(true, await Prop("Music"));
            // The statics are flipped to the opposite values, so the checks after the restart can
            // only pass if the saved properties are read back.
            await Phone.Run(() => { Globals.SoundSFXEnabled = true; Globals.SoundMusicEnabled = false; });
            Phone.Start<MainApplication, MainActivity>(Phone.Home);
            Assert.True(await Phone.WaitFor(() => !Globals.SoundSFXEnabled && Globals.SoundMusicEnabled));
            Assert.True(await Phone.WaitFor(() => Phone.Printed("sound: Sounds/bkg_main.mp3")));
        }

        [Fact]
        public async Task ShareAsksAndSharesOnlyOnYes()
        {
            Phone.Start<MainApplication, MainActivity>();
            await Phone.Tap("ImgShare");
            // The first tap has no queued answer, and the count check below shows it leads to no
            // share.
            Assert.True(await Phone.WaitFor(() => Phone.Printed("alert: Share App |")));
            // The second tap gets true, so the share goes through. Assert.Single then shows only
            // one share line was printed.
            Phone.Answers.Enqueue(true);
            await Phone.Tap("ImgShare");
            Assert.True(await Phone.WaitFor(() => Phone.Printed("share: SolnoNix | Try this fun Party App! | https://play.google.com/")));
            Assert.Single(Phone.Output, l => l.StartsWith("share:"));
        }

        [Fact]
        public async Task RateOpensTheRatingDialog()
        {
            Phone.Start<MainApplication, MainActivity>();
            // The queued true picks Rate, as the expected line ends with "-> Rate".
            Phone.Answers.Enqueue(true);
            await Phone.Tap("ImgRate");
            Assert.True(await Phone.WaitFor(() => Phone.Printed("alert: SolnoNix | Do you enjoy SolnoNix? Rate it in the store. | Rate / Not now -> Rate")));
        }

        [Fact]
        public async Task UnlockAllFailsUnpaidAndUnlocksEverythingWhenOwned()
        {
            Phone.Start<MainApplication, MainActivity>();
            await Phone.Tap("BtnUnlockAll");
            // While the product is not owned, the purchase fails, an add-to-cart event with 30 is
            // printed, no Purchased|ALL key is saved, and the label stays at 8 of 19.
            Assert.True(await Phone.WaitFor(() => Phone.Printed("Purchase failed, you have not been charged!")));
            Assert.True(Phone.Printed("app event: fb_mobile_add_to_cart 30"));
            Assert.Null(await Prop("Purchased|ALL"));
            Assert.Equal("Unlocked: 8/19 minigames.", await Phone.Run(() => Phone.Find<Label>("LblGames").Text));
            // Globals.Log and LogPayment are called here, and their texts must reach the
            // ErrorAndroid and ErrorPayment records.
            await Phone.Run(() => { Globals.Log("menu log"); Globals.LogPayment("menu payment"); });
            Assert.True(await Phone.WaitFor(() => Store("ErrorAndroid").Contains("menu log") && Store("ErrorPayment").Contains("menu payment")));
            try
            {
                BillingStandIn.Own("allminigames");
                await Task.Delay(2000);
                await Phone.Tap("BtnUnlockAll");
                // Once owned, the same button unlocks all 19 games and hides itself.
                Assert.True(await Phone.WaitFor(() => Phone.Find<Label>("LblGames").Text == "Unlocked: 19/19 minigames." && !Phone.Find<ImageEx>("BtnUnlockAll").IsVisible));
            }
            finally
            {
                // The reset runs even when an assertion throws, so later tests in the same process
                // do not see the owned product.
                BillingStandIn.Reset();
            }
        }

        [Fact]
        public async Task CrashLogIsSentOnTheNextStartAndDeleted()
        {
            Phone.Start<MainApplication, MainActivity>();
            // An exception on the main thread ends the process. WaitForExit blocks until it has
            // ended, after which Fatal.log holds the message.
            Device.BeginInvokeOnMainThread(() => throw new System.InvalidOperationException("menu crash"));
            Phone.WaitForExit();
            var log = Path.Combine(Phone.Home, "Documents", "Fatal.log");
            Assert.Contains("menu crash", File.ReadAllText(log));
            Phone.Start<MainApplication, MainActivity>(Phone.Home);
            // On the next start over the same home, the log text reaches the Unhandled records and
            // Fatal.log is deleted.
            Assert.True(await Phone.WaitFor(() => Store("Unhandled").Contains("menu crash") && !File.Exists(log)));
        }

        [Fact]
        public async Task RestoreBringsBackTheGameLeftThroughTheExitPage()
        {
            Phone.Start<MainApplication, MainActivity>();
            // An empty player list makes ImgRestore report that no previous game was found.
            await Phone.Run(() => Globals.Players = new List<Player>());
            await Phone.Tap("ImgRestore");
            Assert.True(await Phone.WaitFor(() => Phone.Printed("alert: Restore Game | There are no players found from a previous game")));
            await Phone.Tap("BtnPlayers");
            await Task.Delay(3000);
            await Phone.Tap("ImgStart");
            Assert.True(await Phone.WaitFor(() => Phone.Page is GameScreen));
            // A copy of the players and the map reference are kept to compare after the restore.
            var players = Globals.Players.ToList();
            var map = Globals.PreviousMap;
            await Task.Delay(2000);
            await Phone.Tap("ImgCloseGame");
            Assert.True(await Phone.WaitFor(() => Phone.Page is ExitPage));
            await Phone.Tap("ImgSound");
            Assert.True(await Phone.WaitFor(() => false.Equals(Application.Current.Properties["SFX"])));
            await Task.Delay(3000);
            await Phone.Tap("ImgExit");
            Assert.True(await Phone.WaitFor(() => Phone.Page is MainPage));
            await Phone.Tap("ImgRestore");
            // Restore rebuilds navigation with PlayersPage under the GameScreen.
            Assert.True(await Phone.WaitFor(() => Phone.Page is GameScreen && Phone.Page.Navigation.NavigationStack[1] is PlayersPage));
            // Assert.Equal on the lists compares item by item, so the same players must come back
            // in the same order.
            Assert.Equal(players, Globals.Players);
            Assert.Same(map, Globals.PreviousMap);
        }

        [Fact]
        public async Task RatingPromptAfterAFinishedGameAsksOnce()
        {
            Phone.Start<MainApplication, MainActivity>();
            // Only one answer is queued. The loop's two finished games print the Rate App question
            // once, the yes leads to the "Do you enjoy" dialog, and RatedIt is saved as true.
            Phone.Answers.Enqueue(true);
            for (var i = 0; i < 2; i++)
            {
                await Phone.Run(() => PageHandler.ShowPage(new GameFinished()));
                Assert.True(await Phone.WaitFor(() => Phone.Page is GameFinished));
                await Phone.Tap("ImgBack");
                // DidFinishGame is false again once MainPage is back, after each finished game.
                Assert.True(await Phone.WaitFor(() => Phone.Page is MainPage && !Globals.DidFinishGame));
            }
            Assert.Single(Phone.Output, l => l.StartsWith("alert: Rate App | Would you like to rate SolnoNix?"));
            Assert.True(Phone.Printed("alert: SolnoNix | Do you enjoy"));
            Assert.Equal(true, await Prop("RatedIt"));
        }
    }
}
