/*
 * Opens minigames from their board tiles through BoardHelper and checks how each reports its
 * result on the current player's wins, losses, drinks, shield and damage. Open also clears
 * MinigameHandler.DrinksAlreadyAdded on the main thread and returns the player whose turn it is.
 * That player's fields are checked after Closed sees the game page leave its navigation stack.
 * Flags answers are picked by reading the private m_CorrectFlag, and a Flags win leads into
 * AssignDrinks, where a player's row is tapped by name. Locked games are opened from their tiles
 * all the same.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android;
using SolnoNix.Classes;
using SolnoNix.Controls;
using SolnoNix.MiniGames;
using Xamarin.Forms;
using Xunit;

namespace SolnoNix.Tests
{
    public class MinigamesATests
    {
        // Opens the game from its tile; returns the page and the player whose turn it is.
        static async Task<(Page, Player)> Open(Map.ETileType type, int players = 2)
        {
            var page = await BoardHelper.OpenFromTile(type, players);
            // The player is read on the main thread with the flag cleared there too, before any
            // game input is given.
            return (page, await Phone.Run(() => { MinigameHandler.DrinksAlreadyAdded = false; return MinigameHandler.CurrentPlayer; }));
        }

        // The game reported its result and its page is gone: the board (or its WaitingPage) is on top again.
        static async Task Closed(Page game, double seconds = 15)
        {
            // Passes only when the game page is gone from its own navigation stack and either the
            // board or WaitingPage is on top.
            Assert.True(await Phone.WaitFor(() => (Phone.Page is GameScreen || Phone.Page is Pages.WaitingPage) && !game.Navigation.NavigationStack.Contains(game), seconds));
        }

        // Never bought: the game stays locked (LoadGames) while its tile plays it.
        static void Locked(Map.ETileType type) => Assert.False(MinigameHandler.GameStatuses.First(s => s.TileType == type).Purchased);

        // The flag the player sees, which the player knows.
        static string Right(Page flags) => (string)typeof(Flags).GetField("m_CorrectFlag", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(flags);

        [Fact]
        public async Task ArrowsLockedOpensFromItsTileAndLosesWhenTimeRunsOut()
        {
            var (page, p) = await Open(Map.ETileType.Arrows);
            Assert.IsType<Arrows>(page);
            Locked(Map.ETileType.Arrows);
            // Nothing is tapped after ImgStartX3, so the time runs out. The 40 s wait covers the
            // whole run.
            await Phone.Tap("ImgStartX3");
            await Closed(page, 40);
            Assert.Equal((0, 1), (p.Wins, p.Losses));
            // Drinks beyond Globals.ExtraDrinks come to 1 or 2 on a loss.
            Assert.InRange(p.TotalDrinks - Globals.ExtraDrinks, 1, 2);
        }

        [Fact]
        public async Task FlagsWrongAnswerLoses()
        {
            var (page, p) = await Open(Map.ETileType.Flags);
            var right = Right(page);
            // Picks the first of the four LblFlag labels whose text is not the correct flag, and
            // taps the matching ImgChoise button.
            int wrong = Enumerable.Range(1, 4).First(i => Phone.Find<Label>("LblFlag" + i).Text != right);
            await Phone.Tap("ImgChoise" + wrong);
            Assert.True(await Phone.WaitFor(() => Phone.Find<Grid>("PnlFinish").IsVisible));
            Assert.Contains("was WRONG!", Phone.Find<Label>("LblIsCorrect").Text);
            await Phone.Tap("ImgFinish");
            await Closed(page);
            Assert.Equal((0, 1), (p.Wins, p.Losses));
            Assert.InRange(p.TotalDrinks - Globals.ExtraDrinks, 1, 2);
        }

        // Flags answered right with two players: AssignDrinks opens, the tapped player gets the drinks.
        static async Task<(Page, Player, Player)> AssignAfterFlagsWin()
        {
            var (page, p) = await Open(Map.ETileType.Flags);
            var right = Right(page);
            await Phone.Tap("ImgChoise" + Enumerable.Range(1, 4).First(i => Phone.Find<Label>("LblFlag" + i).Text == right));
            Assert.True(await Phone.WaitFor(() => Phone.Find<Grid>("PnlFinish").IsVisible));
            Assert.Equal("CORRECT!", Phone.Find<Label>("LblIsCorrect").Text);
            await Phone.Tap("ImgFinish");
            // With two players, AssignDrinks shows two rows.
            Assert.True(await Phone.WaitFor(() => Phone.Page is AssignDrinks && Phone.Find<StackLayout>("LstPlayers").Children.Count == 2));
            Assert.Equal((1, 0), (p.Wins, p.Losses));
            // Returns the AssignDrinks page, the winner and the other player.
            return (Phone.Page, p, Globals.Players.First(x => x != p));
        }

        /// <summary>
        /// First throws if no row shows the target's name, which fails the test.
        /// </summary>
        static Task TapRow(Player target) => Phone.Tap(Phone.Find<StackLayout>("LstPlayers").Children.Cast<AssignDrinksItem>().First(i => i.LblPlayer.Text == target.Name).ImageAssign);

        [Fact]
        public async Task AssignDrinksAfterAWinGivesTheDrinksToTheTappedPlayer()
        {
            var (page, p, other) = await AssignAfterFlagsWin();
            // The third space-separated word of LblGiveAway is parsed as the drink count.
            int drinks = int.Parse(Phone.Find<Label>("LblGiveAway").Text.Split(' ')[2]);
            await TapRow(other);
            await Closed(page);
            // The receiver gets exactly that count and the winner none, and the turn moves to the
            // receiver's Index.
            Assert.Equal((drinks, 0), (other.TotalDrinks, p.TotalDrinks));
            Assert.Equal(other.Index, Globals.WhosTurn);
            Assert.True(Phone.Printed("page: WaitingPage | " + other.Name + " was given " + drinks + " drinks!"));
        }

        [Fact]
        public async Task AssignDrinksShieldBlocksTheDrinksOnce()
        {
            var (page, p, other) = await AssignAfterFlagsWin();
            // The shield is set while AssignDrinks is open, just before the receiver is tapped.
            other.HasShield = true;
            await TapRow(other);
            Assert.True(await Phone.WaitFor(() => Phone.Find<Grid>("PnlBlocked").IsVisible));
            await Closed(page);
            // The shield blocked every drink and was spent.
            Assert.Equal((0, false), (other.TotalDrinks, other.HasShield));
        }

        [Fact]
        public async Task ChestLockedOpensFromItsTileAndItsOutcomeIsReported()
        {
            var (page, p) = await Open(Map.ETileType.Chest);
            Assert.IsType<Chest>(page);
            Locked(Map.ETileType.Chest);
            await Phone.Tap("ImgChest");
            Assert.True(await Phone.WaitFor(() => Phone.Find<ImageEx>("ImgChest2").IsVisible));
            // A DarkRed reward text marks a loss. The colour is read on the main thread before the
            // second chest is tapped.
            bool lost = await Phone.Run(() => Phone.Find<Label>("LblReward").TextColor == Color.DarkRed);
            await Task.Delay(1100);
            await Phone.Tap("ImgChest2");
            await Closed(page);
            Assert.Equal(lost ? (0, 1) : (1, 0), (p.Wins, p.Losses));
            Assert.Equal(lost, p.TotalDrinks > 0);
            // A loss gives drinks and leaves neither a shield nor damage, while a win leaves one
            // of the two.
            Assert.Equal(lost, !p.HasShield && p.Damage == 0);
        }

        [Fact]
        public async Task DrawCardLockedOpensFromItsTileAndTheCardIsReported()
        {
            // Opens with a single player.
            var (page, p) = await Open(Map.ETileType.DrawCard, 1);
            Assert.IsType<DrawCard>(page);
            Locked(Map.ETileType.DrawCard);
            await Phone.Tap("ImgBook5");
            Assert.True(await Phone.WaitFor(() => Phone.Find<ImageEx>("ImgFinish").IsEnabled));
            // These four card texts count as a loss, and any other card as a win.
            bool lost = new[] { "DRINK", "TORBEDOR TIME", "LOVE THY NEIGHBOUR", "EVERYBODY DRINK" }.Contains(Phone.Find<Label>("LblCard").Text);
            await Phone.Tap("ImgFinish");
            await Closed(page);
            Assert.Equal(lost ? (0, 1) : (1, 0), (p.Wins, p.Losses));
            Assert.Equal(lost, p.TotalDrinks > 0);
        }
    }
}
