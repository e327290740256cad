/*
 * Drives four board minigames end to end through the phone harness: each test opens a game from
 * its board tile with BoardHelper, plays it by tapping views found by name, then checks the first
 * player's wins, losses and drinks. View state is read through Phone.Run and waited on with
 * Phone.WaitFor polling, so most waits follow a visible condition rather than a fixed time.
 * Reported<T> is the shared check for games whose outcome can go either way.
 */
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Android;
using SolnoNix.Classes;
using SolnoNix.Controls;
using SolnoNix.MiniGames;
using Xamarin.Forms;
using Xunit;

namespace SolnoNix.Tests
{
    // Mathematics, Moles, Obstacles and Pong, each opened by its board tile (Globals.IsTesting false).
    public class MinigamesCTests
    {
        static Player First => Globals.Players[0];

        /// <summary>
        /// True once no page of type T is anywhere in the navigation stack, so a game page hidden
        /// under AssignDrinks still counts as open.
        /// </summary>
        static bool Closed<T>() => !Phone.Page.Navigation.NavigationStack.Any(p => p is T);

        /// <summary>Opens Math from its tile, starts it with the given button and taps the right answer.</summary>
        static async Task AnswerMathRight(string start)
        {
            Assert.IsType<Mathematics>(await BoardHelper.OpenFromTile(Map.ETileType.Math));
            await Phone.Tap(start);
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlGame").IsVisible));
            await Task.Delay(500); // answers count once the countdown runs
            // DataTable.Compute evaluates the question in LblStart as an expression, e.g. "6*3"
            // gives 18, and ToString gives the text the answer labels carry.
            string answer = await Phone.Run(() => new DataTable().Compute(Phone.Find<Label>("LblStart").Text, null).ToString());
            // Finds which of the four answer labels shows that text; First throws if none does,
            // and label n maps to tap target ImgBook n, e.g. Lbl3 to ImgBook3.
            int i = await Phone.Run(() => Enumerable.Range(1, 4).First(n => Phone.Find<Label>("Lbl" + n).Text == answer));
            await Phone.Tap("ImgBook" + i);
        }

        [Fact]
        public async Task MathRightAnswerWinsAndItsDrinksGoToAssignDrinks()
        {
            // The X2 start makes the win worth two extra drinks, which end up in
            // Globals.ExtraDrinks for AssignDrinks and not in the player's own total.
            await AnswerMathRight("ImgStartX2");
            // Math is still unpurchased here, so a locked game opens from its board tile anyway.
            Assert.False(MinigameHandler.GameStatuses.First(x => x.TileType == Map.ETileType.Math).Purchased);
            Assert.True(await Phone.WaitFor(() => Phone.Page is AssignDrinks && Closed<Mathematics>(), 10));
            Assert.Equal(2, Globals.ExtraDrinks);
            Assert.Equal((1, 0, 0), (First.Wins, First.Losses, First.TotalDrinks));
        }

        [Fact]
        public async Task MathFinishTappedRightAfterTheAnswerEndsTheGameOnce()
        {
            await AnswerMathRight("ImgStart");
            // Finish is tapped while the game still waits after the answer, so two ends of the
            // game compete.
            await Phone.Tap("ImgFinish");
            Assert.True(await Phone.WaitFor(() => Phone.Page is AssignDrinks && Closed<Mathematics>()));
            await Task.Delay(6000); // past the delay after the answer
            // Had the delayed end run as well, the page would have left AssignDrinks or a second
            // win would show.
            Assert.IsType<AssignDrinks>(Phone.Page);
            Assert.Equal((1, 0), (First.Wins, First.Losses));
        }

        [Fact]
        public async Task MolesTappedUntilTheTimeIsUpWin()
        {
            Assert.IsType<Moles>(await BoardHelper.OpenFromTile(Map.ETileType.Moles));
            await Task.Delay(3000); // the start buttons answer 3 s after the page is built
            await Phone.Tap("ImgStart");
            var board = Phone.Find<Grid>("PnlGameBoard");
            // Hitboxes already tapped during their current rise, so a mole that stays up is not
            // tapped twice.
            var tapped = new System.Collections.Generic.HashSet<View>();
            while (await Phone.Run(() => Phone.Page is Moles))
            {
                // a hole is its image, two sprites and its hitbox; a mole is up while a sprite shows
                var up = await Phone.Run(() => board.Children.Select((v, i) => (v, i)).Where(c => c.v.ClassId != null && !c.v.InputTransparent).Where(c =>
                {
                    // The two children just before a hitbox are its sprites; the mole is up while
                    // either has a source and non-zero opacity. E.g. a hitbox at index 7 checks
                    // children 5 and 6.
                    bool shown = board.Children.Skip(c.i - 2).Take(2).Any(e => ((Image)e).Source != null && e.Opacity > 0);
                    // Once down, the hitbox leaves the set, so the next rise of that hole is
                    // tapped again.
                    if (!shown) tapped.Remove(c.v);
                    // Only hitboxes whose ClassId starts with "Ene" are tapped; HashSet.Add
                    // returns false for one already tapped this rise.
                    return shown && c.v.ClassId.StartsWith("Ene") && tapped.Add(c.v);
                }).Select(c => Phone.Tap(c.v)).ToList());
                // All moles found up in one pass are tapped together, then the board is scanned
                // again 50 ms later.
                await Task.WhenAll(up);
                await Task.Delay(50);
            }
            Assert.True(await Phone.WaitFor(() => Phone.Page is AssignDrinks && Closed<Moles>()));
            Assert.Equal((1, 0, 0), (First.Wins, First.Losses, First.TotalDrinks));
            // A game played from a board tile stores no Moles highscore in the application
            // properties.
            Assert.False(await Phone.Run(() => Application.Current.Properties.ContainsKey("Highscore|Moles")));
        }

        /// <summary>The game's page is closed and its result counted on the player who played it.</summary>
        static async Task Reported<T>()
        {
            // A loss may leave GameScreen on top and a win shows AssignDrinks, as the branch below
            // checks.
            Assert.True(await Phone.WaitFor(() => Closed<T>() && (Phone.Page is GameScreen || Phone.Page is AssignDrinks)));
            if (First.Wins == 1)
                Assert.Equal((0, 0, true), (First.Losses, First.TotalDrinks, Phone.Page is AssignDrinks));
            else
            {
                Assert.Equal((0, 1), (First.Wins, First.Losses));
                // A loss charges the extra drinks plus one or two more; with ExtraDrinks at 0 the
                // total must be 1 or 2.
                Assert.InRange(First.TotalDrinks, Globals.ExtraDrinks + 1, Globals.ExtraDrinks + 2);
            }
        }

        [Fact]
        public async Task ObstaclesShotsEndInAWinOrALoss()
        {
            Assert.IsType<Obstacles>(await BoardHelper.OpenFromTile(Map.ETileType.Obstacles));
            await Phone.Tap("ImgStart");
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlGameBoard").IsVisible));
            // The fire control is the first child of the last Grid inside PnlBase; the reference
            // is taken once and tapped repeatedly.
            var shoot = await Phone.Run(() => Phone.Find<Grid>("PnlBase").Children.OfType<Grid>().Last().Children[0]);
            // At most 200 shots, stopping as soon as the page is gone.
            for (int i = 0; i < 200 && await Phone.Run(() => Phone.Page is Obstacles); i++)
                await Phone.Tap(shoot);
            await Reported<Obstacles>();
        }

        [Fact]
        public async Task PongAgainstAPlayerFromTheListIsPlayedToThreeGoals()
        {
            Assert.IsType<Pong>(await BoardHelper.OpenFromTile(Map.ETileType.Pong));
            await Phone.Tap("ImgStartPlayer");
            var list = Phone.Find<StackLayout>("LstPlayers");
            // The list must hold exactly one selectable opponent before its item is read.
            Assert.True(await Phone.WaitFor(() => list.Children.Count == 1));
            var item = (Grid)list.Children[0];
            Assert.Equal("Player 2", ((SelectPlayerItem)item).LblPlayer.Text);
            // The item's button is the first child of the last child of the item's first Grid.
            await Phone.Tap(((Grid)((Grid)item.Children[0]).Children.Last()).Children[0]);
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlGameBoard").IsVisible));
            // No input is given during the match; up to 120 s is allowed for it to end.
            Assert.True(await Phone.WaitFor(() => !(Phone.Page is Pong), 120));
            await Reported<Pong>();
        }

        [Fact]
        public async Task PongAgainstTheComputerWithThePaddleHeldDown()
        {
            Assert.IsType<Pong>(await BoardHelper.OpenFromTile(Map.ETileType.Pong));
            await Phone.Tap("ImgStart");
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlGameBoard").IsVisible));
            await Task.Delay(4500); // 3, 2, 1, GO!
            // Holds the paddle control, the last child of PnlBase, for 1.5 s after the countdown;
            // the match then runs without more input.
            await Phone.Hold(await Phone.Run(() => Phone.Find<Grid>("PnlBase").Children.Last()), 1500);
            Assert.True(await Phone.WaitFor(() => !(Phone.Page is Pong), 120));
            await Reported<Pong>();
        }
    }
}
