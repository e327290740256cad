/*
 * Exercises the minigame menu reached from the main page: its list of game, newsletter and restore
 * rows, starting, buying and restoring games, the newsletter signup, the back button and the
 * per-game enable switch. OpenMenu starts the app, fresh or on an earlier start's stored data, and
 * returns a snapshot of the list; Item picks one game row by title. Outcomes are checked through
 * messages the app prints, the application properties it saves and MinigameHandler.GameStatuses.
 */
using System.Linq;
using System.Threading.Tasks;
using Android;
using SolnoNix.Classes;
using SolnoNix.Controls;
using SolnoNix.Droid;
using SolnoNix.Pages;
using Xamarin.Forms;
using Xunit;

namespace SolnoNix.Tests
{
    public class MinigamesMenuTests
    {
        /// <summary>
        /// Passing Phone.Home starts on the previous start's files, so properties saved there are
        /// read; null starts fresh. The list counts as filled once it holds more than two items.
        /// </summary>
        static async Task<View[]> OpenMenu(string home = null)
        {
            Phone.Start<MainApplication, MainActivity>(home);
            await Phone.Tap("BtnMinigames");
            Assert.True(await Phone.WaitFor(() => Phone.Page is PlayGamePageEx && Phone.Find<StackLayout>("PnlItems").Children.Count > 2));
            // Returns a copy of the children at this moment; later changes to the list are not
            // seen in it, so some tests read PnlItems again.
            return await Phone.Run(() => Phone.Find<StackLayout>("PnlItems").Children.ToArray());
        }

        /// <summary>
        /// Single throws unless exactly one game row has that title.
        /// </summary>
        static MinigameItem Item(View[] items, string title) => items.OfType<MinigameItem>().Single(i => i.LblTitle.Text == title);

        [Fact]
        public async Task ListShowsEveryGameLockedOnesWithPurchaseNewsletterFirstRestoreLast()
        {
            Phone.Start<MainApplication, MainActivity>();
            // The first start saves a Runner highscore of 12, which the reopened menu must show.
            await Phone.Run(() => { Application.Current.Properties["Highscore|Runner"] = 12; return Application.Current.SavePropertiesAsync(); });
            var items = await OpenMenu(Phone.Home);
            Assert.Equal(4, Globals.Players.Count);
            Assert.IsType<SubscribeItem>(items[0]);
            Assert.IsType<RestoreItem>(items[items.Length - 1]);
            // 19 game rows, 11 locked, which leaves the 8 free games the start page counts.
            Assert.Equal(19, items.OfType<MinigameItem>().Count());
            Assert.Equal(11, items.OfType<MinigameItem>().Count(i => i.LblDisabled.Text == "Locked"));
            var moles = Item(items, "Moles");
            // A locked row shows Locked and Purchase instead of Start.
            Assert.True(moles.LblDisabled.IsVisible && moles.LblDisabled.Text == "Locked" && moles.BtnPurchase.IsVisible && !moles.BtnStart.IsVisible);
            // A game with no stored score shows 0.
            Assert.Equal("Highscore: 0", moles.LblHighscore.Text);
            Assert.Equal("Highscore: 12", Item(items, "Runner").LblHighscore.Text);
            var flags = Item(items, "Flags");
            Assert.True(!flags.LblDisabled.IsVisible && flags.BtnStart.IsVisible && !flags.BtnPurchase.IsVisible);
        }

        [Fact]
        public async Task StartOfABoughtGameOpensItAndCountsNoWinOrLoss()
        {
            var items = await OpenMenu();
            await Phone.Tap(Item(items, "Flags").BtnStart);
            Assert.True(await Phone.WaitFor(() => Phone.Page is MiniGames.Flags));
            await Phone.Tap("ImgChoise1");
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlFinish").IsVisible));
            await Phone.Tap("ImgFinish");
            Assert.True(await Phone.WaitFor(() => Phone.Page is PlayGamePageEx));
            // A game started from the menu leaves Globals.IsTesting true and every player's wins,
            // losses and drinks at 0.
            Assert.True(Globals.IsTesting);
            Assert.All(Globals.Players, p => Assert.Equal(0, p.Wins + p.Losses + p.TotalDrinks));
        }

        [Fact]
        public async Task PurchaseOfALockedGameFailsUnpaidAndItStaysLocked()
        {
            var items = await OpenMenu();
            var moles = Item(items, "Moles");
            // Purchase buys the all-games product, which the billing plugin reports here as not
            // paid.
            await Phone.Tap(moles.BtnPurchase);
            Assert.True(await Phone.WaitFor(() => Phone.Printed("Purchase failed, you have not been charged!")));
            Assert.True(Phone.Printed("billing: purchase allminigames: not paid"));
            // The row from the first snapshot is still the live one, so its state is checked
            // directly.
            Assert.True(moles.BtnPurchase.IsVisible && moles.LblDisabled.Text == "Locked");
            Assert.False(MinigameHandler.GameStatuses.Single(g => g.TileType == Map.ETileType.Moles).Purchased);
        }

        [Fact]
        public async Task RestoreWithNothingBoughtSaysSoAndAnOwnedProductUnlocksItsGame()
        {
            var items = await OpenMenu();
            await Phone.Tap(((RestoreItem)items.Last()).BtnRestore);
            Assert.True(await Phone.WaitFor(() => Phone.Printed("There are no registered transactions to restore!")));
            // Own makes the billing plugin report moles as owned on the next restore; Reset in
            // finally clears it so later tests see nothing owned.
            Plugin.InAppBilling.BillingStandIn.Own("moles");
            try
            {
                // Waits just over 3 s before tapping the same button again.
                await Task.Delay(3100);
                await Phone.Tap(((RestoreItem)items.Last()).BtnRestore);
                // Each poll reads a fresh copy of PnlItems.
                Assert.True(await Phone.WaitFor(() => Item(Phone.Find<StackLayout>("PnlItems").Children.ToArray(), "Moles").BtnStart.IsVisible));
                Assert.True(await Phone.Run(() => (bool)Application.Current.Properties["Purchased|Moles"]));
            }
            finally
            {
                Plugin.InAppBilling.BillingStandIn.Reset();
            }
        }

        /// <summary>
        /// Subscribed addresses are written to this records file under Phone.Home.
        /// </summary>
        static string Emails => System.IO.Path.Combine(Phone.Home, "Documents/firebase/game-database.example/Email/records.json");

        [Fact]
        public async Task SubscribeSendsTheEmailUnlocksMathAndTheNewsletterGoes()
        {
            var items = await OpenMenu();
            var sub = (SubscribeItem)items[0];
            // Sets the address text directly instead of typing it.
            await Phone.Run(() => sub.TxtEmail.Text = "someone@example.com");
            await Phone.Tap(sub.BtnSubscribe);
            // Success removes the newsletter row, so the first item stops being a SubscribeItem.
            Assert.True(await Phone.WaitFor(() => !(Phone.Find<StackLayout>("PnlItems").Children[0] is SubscribeItem)));
            Assert.Contains("someone@example.com", System.IO.File.ReadAllText(Emails));
            // Subscribing also unlocks Math, shown by its Start button in a fresh copy of the
            // list.
            Assert.True(Item(await Phone.Run(() => Phone.Find<StackLayout>("PnlItems").Children.ToArray()), "Math").BtnStart.IsVisible);
            Assert.True(await Phone.Run(() => (bool)Application.Current.Properties["Subscribed"] && (bool)Application.Current.Properties["Purchased|Math"]));
        }

        [Fact]
        public async Task SubscribeRefusesAnEmptyOrMalformedAddressAndSendsNothing()
        {
            var items = await OpenMenu();
            var sub = (SubscribeItem)items[0];
            await Phone.Tap(sub.BtnSubscribe);
            Assert.True(await Phone.WaitFor(() => Phone.Printed("Enter your email address!")));
            // Just over 3 s before Subscribe is tapped again.
            await Task.Delay(3100);
            await Phone.Run(() => sub.TxtEmail.Text = "someone@example");
            await Phone.Tap(sub.BtnSubscribe);
            Assert.True(await Phone.WaitFor(() => Phone.Printed("Enter a correct email address!")));
            // Neither refusal writes the records file or marks the game at index 12 purchased.
            Assert.False(System.IO.File.Exists(Emails));
            Assert.False(MinigameHandler.GameStatuses[12].Purchased);
        }

        [Fact]
        public async Task BackClosesThePageAndClearsThePlayersOnceForADoubleTap()
        {
            await OpenMenu();
            var back = Phone.Find<ImageEx>("ImgBack");
            // Two press-and-release pairs with no wait between make a double tap on Back.
            await Phone.Press(back); await Phone.Release(back);
            await Phone.Press(back); await Phone.Release(back);
            Assert.True(await Phone.WaitFor(() => Phone.Page is MainPage));
            // Gives a second handling of Back time to show before the checks.
            await Task.Delay(500);
            Assert.Empty(Globals.Players);
            // Only MainPage is left on the stack, so Back closed exactly one page.
            Assert.True(await Phone.Run(() => Phone.Page is MainPage && Phone.Page.Navigation.NavigationStack.Count == 1));
        }

        [Fact]
        public async Task DisablingAGameThroughItsIconSavesItAndTheRandomTileSkipsIt()
        {
            MinigameHandler.FinishUnhooking(); // as BoardHelper.StartGame: earlier tests' boards let go
            Globals.IsExiting = false;
            var items = await OpenMenu();
            // Every game except Flags is stored as disabled, save TrueOrFalse; once TrueOrFalse is
            // turned off through its icon, Flags is the one game the Random tile can pick.
            await Phone.Run(() => { foreach (var g in MinigameHandler.GameStatuses.Where(g => g.TileType != Map.ETileType.Flags)) Application.Current.Properties["Enabled|" + g.TileType] = g.TileType == Map.ETileType.TrueOrFalse; });
            var tf = Item(items, "True or False");
            // The queued true accepts the question the icon tap raises.
            Phone.Answers.Enqueue(true);
            await Phone.Tap(tf.ImgIcon);
            Assert.True(await Phone.WaitFor(() => tf.LblDisabled.IsVisible && tf.LblDisabled.Text == "Disabled"));
            // The switch is saved at once to Enabled|TrueOrFalse.
            Assert.False(await Phone.Run(() => (bool)Application.Current.Properties["Enabled|TrueOrFalse"]));
            await Phone.Tap("ImgBack");
            Assert.True(await Phone.WaitFor(() => Phone.Page is MainPage));
            await Task.Delay(2100);
            await Phone.Tap("BtnPlayers");
            Assert.True(await Phone.WaitFor(() => Phone.Page is PlayersPage));
            await Task.Delay(3100);
            await Phone.Tap("ImgStart");
            // The board is ready once GameScreen shows and Globals.PreviousMap is set.
            Assert.True(await Phone.WaitFor(() => Phone.Page is GameScreen && Globals.PreviousMap != null));
            await BoardHelper.RollOnto(Map.ETileType.Random);
            Assert.True(await Phone.WaitFor(() => !(Phone.Page is GameScreen), 30));
            Assert.IsType<MiniGames.Flags>(Phone.Page);
        }
    }
}
