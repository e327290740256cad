/*
 * Drives the app through Phone, covering the players page, match start, dice rolls onto chosen
 * tiles, minigame results, drink assignment, shields, stats, help, map view, the exit page and the
 * end of a match. Most tests begin with BoardHelper, which gives a fresh app showing a GameScreen,
 * and then rig the next roll with RollOnto. The other two tests start the app themselves. Until
 * and On wrap Phone.WaitFor in asserts. Right answers are read from private page fields by
 * reflection. Players and turns are read from the app's statics (Globals, MinigameHandler), and
 * the assembly attribute makes the tests run one at a time.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android;
using SolnoNix.Classes;
using SolnoNix.Controls;
using SolnoNix.Droid;
using SolnoNix.MiniGames;
using SolnoNix.Pages;
using Xamarin.Forms;
using Xunit;

namespace SolnoNix.Tests
{
    public class BoardTests
    {
        /// <summary>
        /// Player numbers are 1-based here, so P(1) is Globals.Players[0]. That is "Player 1", who
        /// has the first turn after BoardHelper's start.
        /// </summary>
        static Player P(int i) => Globals.Players[i - 1];

        /// <summary>
        /// Fails the test if the condition does not hold within the time limit (10 s by default).
        /// This stops later steps from running against the wrong page or state.
        /// </summary>
        static async Task Until(System.Func<bool> condition, double seconds = 10) => Assert.True(await Phone.WaitFor(condition, seconds));

        /// <summary>
        /// Uses `is T`, so a page derived from T also ends the wait.
        /// </summary>
        static Task On<T>(double seconds = 10) => Until(() => Phone.Page is T, seconds);

        static string Header => Phone.Find<Label>("LblDiceHeaderName").Text;

        static async Task AssignTo(string name)
        {
            // AssignDrinks must be on top before its LstPlayers rows are searched.
            await On<AssignDrinks>();
            // First throws when no row's LblPlayer shows the name, which fails the test. Otherwise
            // the matching row's ImageAssign gets the tap.
            await Phone.Tap(Phone.Find<StackLayout>("LstPlayers").Children.Cast<AssignDrinksItem>().First(i => i.LblPlayer.Text == name).ImageAssign);
        }

        /// <summary>Taps TrueOrFalse's right (or wrong) answer, then its ImgFinish.</summary>
        static async Task AnswerTrueOrFalse(bool right)
        {
            var page = Phone.Page;
            // m_CurrentQuestion is private, so reflection reads the question object the page is
            // showing.
            var q = page.GetType().GetField("m_CurrentQuestion", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            // Answear is a public bool field on that question and holds the statement's truth.
            bool answer = (bool)q.GetType().GetField("Answear").GetValue(q);
            // Asking for a right answer taps the button that matches Answear, and asking for a
            // wrong one taps the other. For example, with Answear false and right true, answer ==
            // right is false, so ImgFalse is tapped.
            await Phone.Tap(answer == right ? "ImgTrue" : "ImgFalse");
            // ImgFinish is only tapped once PnlFinish has become visible after the answer.
            await Until(() => Phone.Find<View>("PnlFinish").IsVisible);
            await Phone.Tap("ImgFinish");
        }

        /// <summary>Only TrueOrFalse stays enabled, so a random pick can only open it.</summary>
        static Task OnlyTrueOrFalse() => Phone.Run(() => MinigameHandler.GameStatuses.ForEach(s => s.Enabled &= s.TileType == Map.ETileType.TrueOrFalse));

        [Fact]
        public async Task PlayersPageCountsRowsNamesAvatarsAndCloses()
        {
            Phone.Start<MainApplication, MainActivity>();
            await Phone.Tap("BtnPlayers");
            await On<PlayersPage>();
            var rows = Phone.Find<StackLayout>("PnlPlayers").Children;
            // rows is the live Children collection of PnlPlayers, so its Count follows every later
            // tap without another Find.
            for (int i = 0; i < 15; i++)
                await Phone.Tap("ImgAddPlayer");
            await Until(() => rows.Count == 15);
            // Gives LblPlayerCount a moment to catch up with the rows before its text is compared.
            await Task.Delay(300);
            Assert.Equal("15", Phone.Find<Label>("LblPlayerCount").Text);
            // Fifteen minus taps on 15 rows would reach 0, but the count ends at 1, so the last
            // player is never removed.
            for (int i = 0; i < 15; i++)
                await Phone.Tap("ImgDecPlayer");
            await Task.Delay(300);
            Assert.Equal("1", Phone.Find<Label>("LblPlayerCount").Text);
            await Phone.Tap("ImgAddPlayer");
            await Until(() => rows.Count == 2);
            // The second row is the one just added and is labelled "Player 2:".
            var row = (PlayerItemEx)rows[1];
            Assert.Equal("Player 2:", row.LblName.Text);
            // The name is typed through Phone.Run, so the Entry changes on the main thread.
            await Phone.Run(() => row.TxtName.Text = "Ann");
            await Phone.Tap(row.BtnRight);
            // One right tap takes this row's avatar to 3.
            await Until(() => row.CurrentPlayer.Avatar == 3);
            await Phone.Tap(row.BtnLeft);
            await Phone.Tap(row.BtnLeft);
            // Two left taps from 3 land on avatar 25.
            await Until(() => row.CurrentPlayer.Avatar == 25);
            // As with ImgStart in BoardHelper, waits past the 3 s after PlayersPage is built
            // before tapping one of its buttons.
            await Task.Delay(3100);
            await Phone.Tap("ImgBack");
            await On<MainPage>();
        }

        [Fact]
        public async Task StartBuildsPlayersAndShowsGameScreenWithANewMap()
        {
            Phone.Start<MainApplication, MainActivity>();
            await Phone.Tap("BtnPlayers");
            await On<PlayersPage>();
            await Phone.Tap("ImgAddPlayer");
            await Until(() => Phone.Find<StackLayout>("PnlPlayers").Children.Count == 2);
            var row = (PlayerItemEx)Phone.Find<StackLayout>("PnlPlayers").Children[1];
            await Phone.Run(() => row.TxtName.Text = "Ann");
            await Phone.Tap(row.BtnRight);
            await Task.Delay(3100);
            // PreviousMap is cleared so the wait below can only pass once this start has made a
            // new map.
            Globals.PreviousMap = null;
            await Phone.Tap("ImgStart");
            await Until(() => Phone.Page is GameScreen && Globals.PreviousMap != null);
            // The untouched first row keeps its default name, and the renamed row gives Ann. Her
            // one right tap leaves AvatarIndex 3, and player 1 starts at the Y of route tile 0.
            Assert.Equal(new[] { "Player 1", "Ann" }, Globals.Players.Select(p => p.Name));
            Assert.Equal(3, P(2).AvatarIndex);
            Assert.Equal(Map.TravelRoute[0].Y, P(1).Y);
            Assert.Equal("Player 1", Header);

            // back on the players page, its rows are there and the minus button takes the last one
            await Phone.Run(() => Phone.Page.Navigation.PopAsync());
            await On<PlayersPage>();
            var rows = Phone.Find<StackLayout>("PnlPlayers").Children;
            // The last row is read on the main thread. Assert.Same shows it is the very row edited
            // before the start, not a rebuilt one.
            Assert.Same(row, await Phone.Run(() => rows.Last()));
            await Phone.Tap("ImgDecPlayer");
            // The minus tap removes that last row (Ann), leaving one row and a count of 1.
            await Until(() => rows.Count == 1 && Phone.Find<Label>("LblPlayerCount").Text == "1");
        }

        [Fact]
        public async Task DiceWalksOntoTheTileAndOpensItsGameAndStartPassesTheTurn()
        {
            var page = await BoardHelper.OpenFromTile(Map.ETileType.Flags);
            Assert.IsType<Flags>(page);
            // With DiceSides = 1 the roll is 1, so player 1 ends on route tile 1, the tile
            // RollOnto set to Flags.
            Assert.Equal((Map.TravelRoute[1].X, Map.TravelRoute[1].Y, 1), (P(1).X, P(1).Y, P(1).StepsToWalk));

            // A second BoardHelper start in the same test gives a fresh game for the Start tile
            // case.
            await BoardHelper.StartGame();
            await BoardHelper.RollOnto(Map.ETileType.Start);
            await Until(() => Phone.Find<Label>("LblDiceRolling").Text == "You rolled: 1");
            // Start opens no page, so the turn passes to player 2 while GameScreen stays on top.
            // The 20 s covers the roll and walk.
            await Until(() => Globals.WhosTurn == 2 && Header == "Player 2", 20);
            Assert.IsType<GameScreen>(Phone.Page);
        }

        [Fact]
        public async Task RandomTilePicksOnlyAnEnabledGame()
        {
            await BoardHelper.StartGame();
            // Only TrueOrFalse is left enabled, so the Random tile cannot pick anything else.
            await OnlyTrueOrFalse();
            await BoardHelper.RollOnto(Map.ETileType.Random);
            await On<TrueOrFalse>(30);
        }

        [Fact]
        public async Task RandomTileRepeatsAGameWhenAllWerePlayedAndPassesTheTurnWithNoneEnabled()
        {
            await BoardHelper.StartGame();
            var open = new[] { Map.ETileType.TrueOrFalse, Map.ETileType.Flags, Map.ETileType.AssignDrinks };
            await Phone.Run(() =>
            {
                // `&=` keeps a game enabled only if it already was and is one of the three types,
                // so no game that was off gets turned on.
                MinigameHandler.GameStatuses.ForEach(s => s.Enabled &= open.Contains(s.TileType));
                // Player 1 has already played TrueOrFalse and Flags. Only these two are accepted
                // below, so the Random tile repeats a played game rather than opening
                // AssignDrinks, which has no tile action.
                P(1).PreviousMinigames.AddRange(open.Take(2));
            });
            await BoardHelper.RollOnto(Map.ETileType.Random);
            await Until(() => Phone.Page is TrueOrFalse || Phone.Page is Flags, 30);

            await BoardHelper.StartGame();
            // With every game disabled, the Random tile opens nothing and only passes the turn to
            // player 2.
            await Phone.Run(() => MinigameHandler.GameStatuses.ForEach(s => s.Enabled = false));
            await BoardHelper.RollOnto(Map.ETileType.Random);
            await Until(() => Globals.WhosTurn == 2 && Header == "Player 2", 20);
            Assert.IsType<GameScreen>(Phone.Page);
        }

        [Fact]
        public async Task LossAddsDrinksMovesBackAndPassesTheTurn()
        {
            await BoardHelper.OpenFromTile(Map.ETileType.TrueOrFalse);
            // A wrong answer is a loss.
            await AnswerTrueOrFalse(false);
            await Until(() => Phone.Page is GameScreen && Header == "Player 2");
            // After the loss, player 1 has one loss and is back on route step 0, at tile 0's
            // coordinates.
            Assert.Equal((1, 0, Map.TravelRoute[0].X, Map.TravelRoute[0].Y), (P(1).Losses, P(1).RouteSteps, P(1).X, P(1).Y));
            Assert.True(P(1).TotalDrinks > 0);
        }

        [Fact]
        public async Task WinAssignsDrinksThenNextPlayerAndWaitingPageOnce()
        {
            await BoardHelper.OpenFromTile(Map.ETileType.TrueOrFalse);
            await AnswerTrueOrFalse(true);
            // The win opens AssignDrinks, and the drinks go to Player 2.
            await AssignTo("Player 2");
            await On<WaitingPage>();
            // given is read once WaitingPage is up, and LblWaiting must name Player 2 with that
            // same count.
            int given = P(2).TotalDrinks;
            Assert.True(given > 0);
            Assert.Equal(1, P(1).Wins);
            Assert.Equal("Player 2 was given " + given + " drinks!", Phone.Find<Label>("LblWaiting").Text);
            await Phone.Tap("ImgContinue");
            await Until(() => Phone.Page is GameScreen && Header == "Player 2");
            // Player 2 skips the turn through SkipTurnPage. The turn returns to player 1, and half
            // a second later GameScreen is still on top, so WaitingPage does not show a second
            // time.
            await Phone.Tap("ImgNext");
            await On<SkipTurnPage>();
            await Phone.Tap("ImgYes");
            await Until(() => Phone.Page is GameScreen && Globals.WhosTurn == 1);
            await Task.Delay(500);
            Assert.IsType<GameScreen>(Phone.Page);
        }

        [Fact]
        public async Task ShieldBlocksTheAssignedDrinks()
        {
            await BoardHelper.OpenFromTile(Map.ETileType.TrueOrFalse);
            // The shield is set before the answer, so it is already in place when Player 2 is
            // picked.
            P(2).HasShield = true;
            await AnswerTrueOrFalse(true);
            await AssignTo("Player 2");
            await Until(() => Phone.Page is GameScreen && Globals.WhosTurn == 2, 15);
            // The shield took all the drinks and was used up by them.
            Assert.Equal((0, false), (P(2).TotalDrinks, P(2).HasShield));
        }

        [Fact]
        public async Task HelpAndViewMap()
        {
            await BoardHelper.StartGame();
            await Phone.Tap("ImgHelp");
            await On<HelpPage>();
            await Phone.Tap("ImgClose");
            await On<GameScreen>();
            var dice = Phone.Find<ImageEx>("ImgDice");
            var map = Phone.Find<ImageEx>("ImgViewMap");
            // Holding ImgViewMap hides the dice, and releasing it shows the dice again. The same
            // ImageEx is polled both times.
            await Phone.Press(map);
            await Until(() => !dice.IsVisible);
            await Phone.Release(map);
            await Until(() => dice.IsVisible);
        }

        [Fact]
        public async Task StatsListsPlayersByProgress()
        {
            await BoardHelper.StartGame();
            // Player 2 is put further along the route with distinct counts, so the first StatsItem
            // must be player 2, and each column can be told apart.
            await Phone.Run(() => { P(2).RouteSteps = 3; P(2).TotalDrinks = 4; P(2).Wins = 2; P(2).Losses = 1; });
            await Phone.Tap("ImgStats");
            await On<StatsPage>();
            var first = (StatsItem)Phone.Find<StackLayout>("LstPlayers").Children[0];
            Assert.Equal(("Player 2", "4", "2", "1"), (first.LblPlayer.Text, first.LblDrinks.Text, first.LblWins.Text, first.LblLosses.Text));
            await Phone.Tap("ImgBack");
            await On<GameScreen>();
        }

        [Fact]
        public async Task ExitPageResumesAndExitsKeepingPlayersAndMap()
        {
            await BoardHelper.StartGame();
            var map = Globals.PreviousMap;
            await Phone.Tap("ImgCloseGame");
            await On<ExitPage>();
            await Phone.Tap("ImgSound");
            // ImgSound on ExitPage saves SFX as false in Application.Current.Properties.
            await Until(() => Application.Current.Properties["SFX"] is false);
            await Task.Delay(3100);
            await Phone.Tap("ImgResume");
            await On<GameScreen>();
            // Android back on GameScreen opens ExitPage as well.
            await Phone.Back();
            await On<ExitPage>();
            await Task.Delay(3100);
            await Phone.Tap("ImgExit");
            await On<MainPage>();
            // Leaving through ImgExit keeps both players and the same Map object in Globals, which
            // restoring the game needs.
            Assert.Equal(2, Globals.Players.Count);
            Assert.Same(map, Globals.PreviousMap);
        }

        [Fact]
        public async Task WinOnFinishEndsTheMatch()
        {
            await BoardHelper.StartGame();
            await OnlyTrueOrFalse();
            // Only TrueOrFalse is enabled, so the Finish tile opens it, and a right answer there
            // ends the match.
            await BoardHelper.RollOnto(Map.ETileType.Finish);
            await On<TrueOrFalse>(30);
            await AnswerTrueOrFalse(true);
            // The end of a match is shown by GameFinished on top, a level-achieved app event and a
            // records.json written under GameFinished in the local store folder.
            await Until(() => Phone.Page is GameFinished && Phone.Printed("app event: fb_mobile_level_achieved")
                && File.Exists(Phone.Home + "/Documents/firebase/game-database.example/GameFinished/records.json"));
            // GameFinished lists both players.
            Assert.Equal(2, Phone.Find<StackLayout>("LstPlayers").Children.Count);
            await Phone.Tap("ImgBack");
            // Back from GameFinished returns to MainPage, and the Rate App dialog is printed.
            await Until(() => Phone.Page is MainPage && Phone.Printed("alert: Rate App"));
        }
    }
}
