/*
 * Plays more minigames from their tiles, plus Hovercraft from the minigame menu. Field reads
 * private page fields by reflection to follow each run (m_IsRunning, m_Target, m_Finished, m_Won,
 * m_Map). Open asserts the page type and returns the current player. AssertResult then waits up to
 * 60 s for the page to leave and checks wins, losses and drinks on that player. Some games are
 * driven with taps and holds on controller views taken from their map data. The Knowledge test
 * draws questions again by invoking its private SetQuestionAndOptions.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android;
using SolnoNix.Classes;
using SolnoNix.Controls;
using SolnoNix.MiniGames;
using SolnoNix.Pages;
using Xamarin.Forms;
using Xunit;

namespace SolnoNix.Tests
{
    public class MinigamesBTests
    {
        /// <summary>
        /// Throws when the page has no private instance field of that name, which fails the test.
        /// </summary>
        static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>Opens the game from its board tile; returns it and the player whose turn it is.</summary>
        static async Task<(T, Player)> Open<T>(Map.ETileType type, int players = 2) where T : Page
        {
            var page = Assert.IsType<T>(await BoardHelper.OpenFromTile(type, players));
            return (page, await Phone.Run(() => MinigameHandler.CurrentPlayer));
        }

        /// <summary>Waits for the page to close, then checks the result on the player: a win counts a
        /// win and no drinks, a loss a loss and the drinks set up (1 or 2 plus the extra).</summary>
        static async Task AssertResult(Page page, Player p, bool won)
        {
            // Only waits for another page to be on top, not for the game page to leave its stack.
            Assert.True(await Phone.WaitFor(() => Phone.Page != page, 60));
            Assert.Equal(won ? 1 : 0, p.Wins);
            Assert.Equal(won ? 0 : 1, p.Losses);
            // On a loss the drinks must be 1 or 2 above ExtraDrinks. For example, with ExtraDrinks
            // 2, TotalDrinks must be 3 or 4.
            if (won) Assert.Equal(0, p.TotalDrinks);
            else Assert.InRange(p.TotalDrinks, Globals.ExtraDrinks + 1, Globals.ExtraDrinks + 2);
        }

        [Fact]
        public async Task FortuneSpinsThreeTimesAndAGreenSpinWins()
        {
            var (page, p) = await Open<Fortune>(Map.ETileType.Fortune);
            var parts = new[] { "LblPart1", "LblPart2", "LblPart3" }.Select(n => Phone.Find<Label>(n)).ToArray();
            foreach (var part in parts)
            {
                await Phone.Tap("ImgSpin");
                // A spin counts as done once its label has text and m_IsRunning is false again.
                Assert.True(await Phone.WaitFor(() => part.Text != null && !(bool)Field(page, "m_IsRunning"), 10));
            }
            // Any green part is a win. Each part ending in "+1 Wins" adds a win, so one green part
            // plus one "+1 Wins" part gives Wins of 2.
            bool won = await Phone.Run(() => parts.Any(l => l.TextColor == Color.Green));
            int plusWins = await Phone.Run(() => parts.Count(l => l.Text.EndsWith("+1 Wins")));
            await Phone.Tap("ImgFinish");
            Assert.True(await Phone.WaitFor(() => Phone.Page != page));
            Assert.Equal(won ? 0 : 1, p.Losses);
            Assert.Equal((won ? 1 : 0) + plusWins, p.Wins);
            // The total equals the last drinks given.
            Assert.Equal(p.LastDrinks, p.TotalDrinks);
        }

        [Fact]
        public async Task GathererTappingTheAskedItemsWins()
        {
            var (page, p) = await Open<Gatherer>(Map.ETileType.Gatherer);
            await Phone.Tap("ImgStart");
            Assert.True(await Phone.WaitFor(() => (bool)Field(page, "m_IsRunning")));
            var books = new[] { "None", "ImgBook3", "ImgBook2", "ImgBook1", "ImgBook4" }; // ColorButton: None, Red, Green, Blue, Yellow
            // Polls every half second while the game runs. m_Target indexes books and 0 means
            // nothing is asked; for example, target 1 taps ImgBook3.
            while (Phone.Page == page && await Phone.Run(() => (bool)Field(page, "m_IsRunning")))
            {
                var target = await Phone.Run(() => (int)Field(page, "m_Target"));
                if (target != 0)
                    await Phone.Tap(books[target]);
                await Task.Delay(500);
            }
            await AssertResult(page, p, true);
        }

        [Fact]
        public async Task HovercraftFliesUntilTheTimeRunsOutOrAHit()
        {
            // The Airplane tile opens Hovercraft.
            var (page, p) = await Open<Hovercraft>(Map.ETileType.Airplane);
            await Phone.Tap("ImgStart");
            await Task.Delay(4000);
            await Phone.Hold("ImgBoard", 1000);
            Assert.True(await Phone.WaitFor(() => (bool)Field(page, "m_Finished"), 50));
            // The expected result is whatever m_Won holds once m_Finished is true, waited for up
            // to 50 s.
            await AssertResult(page, p, await Phone.Run(() => (bool)Field(page, "m_Won")));
        }

        [Fact]
        public async Task HovercraftInTheMenuSavesTheSecondsSurvivedAsHighscore()
        {
            Phone.Start<Droid.MainApplication, Droid.MainActivity>();
            Assert.True(await Phone.WaitFor(() => Phone.Page is MainPage));
            await Phone.Tap("BtnMinigames");
            Assert.True(await Phone.WaitFor(() => Phone.Page is PlayGamePageEx));
            var menu = Phone.Page;
            // The menu item is found by its Airplane tile type, on the main thread.
            var item = await Phone.Run(() => Phone.Find<StackLayout>("PnlItems").Children.OfType<MinigameItem>().First(i => i.TileType == Map.ETileType.Airplane));
            await Phone.Tap(item.BtnStart);
            Assert.True(await Phone.WaitFor(() => Phone.Page is Hovercraft));
            var page = Phone.Page;
            await Phone.Tap("ImgStartX3");
            // Started from the menu, the game returns to that same menu page. The 120 s covers a
            // run with no input.
            Assert.True(await Phone.WaitFor(() => Phone.Page == menu, 120));
            var seconds = await Phone.Run(() => ((MinigameMapHandler.MapData)Field(page, "m_Map")).ElapsedTime);
            Assert.True(seconds > 0);
            // The ElapsedTime in m_Map is saved under Highscore|Airplane and shown on the item's
            // highscore label.
            Assert.True(await Phone.WaitFor(() => Application.Current.Properties["Highscore|Airplane"].Equals(seconds)));
            Assert.True(await Phone.WaitFor(() => item.LblHighscore.Text == "Highscore: " + seconds));
        }

        [Fact]
        public async Task JumpAcrossWithoutTheCoinLoses()
        {
            var (page, p) = await Open<JumpAcross>(Map.ETileType.JumpAcross);
            await Phone.Tap("ImgStart");
            await Task.Delay(4500);
            // m_Map is read after the 4.5 s start so its controller views can be held and tapped.
            var map = (MinigameMapHandler.MapData)Field(page, "m_Map");
            await Phone.Hold(map.ControllerRight, 500);
            await Phone.Hold(map.ControllerLeft, 500);
            await Phone.Tap(map.ControllerJump);
            // These moves end the game as a loss with drinks.
            await AssertResult(page, p, false);
        }

        [Fact]
        public async Task KnowledgeAnswerEndsItAndTheNextGameAsksAnotherQuestion()
        {
            var (page, p) = await Open<Knowledge>(Map.ETileType.Knowledge, 1);
            var question = Phone.Find<Label>("LblQuestion").Text;
            await Phone.Tap("ImgChoise1");
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlFinish").IsVisible));
            // Option 1 may be right or wrong, so the expected result is taken from LblIsCorrect.
            bool won = await Phone.Run(() => Phone.Find<Label>("LblIsCorrect").Text == "That was correct!");
            await Phone.Tap("ImgFinish");
            await AssertResult(page, p, won);
            Assert.True(await Phone.WaitFor(() => Phone.Page is GameScreen));
            // A second roll onto a Knowledge tile in the same game must show a different question.
            await BoardHelper.RollOnto(Map.ETileType.Knowledge);
            Assert.True(await Phone.WaitFor(() => Phone.Page is Knowledge, 30));
            Assert.NotEqual(question, Phone.Find<Label>("LblQuestion").Text);
        }

        [Fact]
        public async Task KnowledgePassingTheSecondInARaceLeavesYouSecond()
        {
            var (page, p) = await Open<Knowledge>(Map.ETileType.Knowledge, 1);
            var draw = typeof(Knowledge).GetMethod("SetQuestionAndOptions", BindingFlags.NonPublic | BindingFlags.Instance);
            await Phone.Run(() =>
            {
                // CachedUsedQuestions is cleared before each draw so any question can come again,
                // and drawing repeats on the main thread until the "3rd place" question shows.
                do { Knowledge.CachedUsedQuestions.Clear(); draw.Invoke(page, null); }
                while (!Phone.Find<Label>("LblQuestion").Text.StartsWith("You are at 3rd place"));
            });
            // Finds the option whose text is "2nd"; tapping it must be judged correct.
            int second = await Phone.Run(() => Enumerable.Range(1, 4).First(n => Phone.Find<Label>("LblOption" + n).Text == "2nd"));
            await Phone.Tap("ImgChoise" + second);
            Assert.True(await Phone.WaitFor(() => Phone.Find<Label>("LblIsCorrect").Text == "That was correct!"));
        }
    }
}
