/*
 * Plays six more board minigames end to end, each opened for one player whose Wins, Losses and
 * TotalDrinks are checked once GameScreen is back on top. Open<T> checks both the page type and
 * the game's purchase state, so locked games are shown to be playable from a tile, and returns
 * MinigameHandler.CurrentPlayer for the later checks. Several tests must know which picture an
 * image shows: Look walks the delegate behind a StreamImageSource to the resource name it loads,
 * and Aim and the Runner loop use it to time their taps. Reflection is used once, to force a known
 * TrueOrFalse question.
 */
using System;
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
    public class MinigamesDTests
    {
        // The game opened by its board tile for one player, a locked one behind the purchase check; returns that player.
        static async Task<Player> Open<T>(Map.ETileType type, bool locked = false)
        {
            Assert.IsType<T>(await BoardHelper.OpenFromTile(type, 1));
            // locked true expects the game still unpurchased; false expects it already bought.
            Assert.Equal(locked, await Phone.Run(() => !MinigameHandler.GameStatuses.First(g => g.TileType == type).Purchased));
            // The test reads this Player's counters after the game ends, so it relies on the same
            // object being updated.
            return await Phone.Run(() => MinigameHandler.CurrentPlayer);
        }

        /// <summary>
        /// Waits up to 15 s for GameScreen to be on top again, the sign here that the minigame has
        /// ended.
        /// </summary>
        static Task<bool> Closed() => Phone.WaitFor(() => Phone.Page is GameScreen, 15);

        [Fact]
        public async Task TrueOrFalseAnswerThenFinish()
        {
            var p = await Open<TrueOrFalse>(Map.ETileType.TrueOrFalse);
            await Phone.Tap("ImgTrue");
            // LblIsCorrect holds no text until the answer is judged.
            Assert.True(await Phone.WaitFor(() => Phone.Find<Label>("LblIsCorrect").Text != null));
            // The question is random, so the test records whether True was right and checks either
            // outcome: a win with no drinks or a loss with some.
            var right = await Phone.Run(() => Phone.Find<Label>("LblIsCorrect").Text == "CORRECT!");
            await Phone.Tap("ImgFinish");
            Assert.True(await Closed());
            Assert.Equal(right ? (1, 0) : (0, 1), (p.Wins, p.Losses));
            Assert.Equal(right, p.TotalDrinks == 0);
        }

        [Fact]
        public async Task TrueOrFalseCougarsAreNoHerbivores()
        {
            await Open<TrueOrFalse>(Map.ETileType.TrueOrFalse);
            var page = Phone.Page;
            // GetEnglishQuestions is private; each call draws a question into m_CurrentQuestion,
            // whose Text field is read back through reflection.
            var draw = typeof(TrueOrFalse).GetMethod("GetEnglishQuestions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var question = typeof(TrueOrFalse).GetField("m_CurrentQuestion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var text = question.FieldType.GetField("Text");
            await Phone.Run(() =>
            {
                // Clearing CachedUsedQuestions before each draw keeps every question available, so
                // drawing goes on until one beginning with "Cougar" comes up.
                do { TrueOrFalse.CachedUsedQuestions.Clear(); draw.Invoke(page, null); }
                while (!((string)text.GetValue(question.GetValue(page))).StartsWith("Cougar"));
            });
            // False is the right answer to that question, so CORRECT! must show.
            await Phone.Tap("ImgFalse");
            Assert.True(await Phone.WaitFor(() => Phone.Find<Label>("LblIsCorrect").Text == "CORRECT!"));
        }

        // The picture an image shows (the art is missing): the resource name its source loads.
        static string Look(ImageSource src)
        {
            // Any source that is not a StreamImageSource gives null, so Look returns null.
            object o = (src as StreamImageSource)?.Stream;
            // The delegate's Target holds its captured values; the walk goes through nested
            // delegates until one holds a string or a target is missing.
            while (o is Delegate d && d.Target != null)
            {
                var v = d.Target.GetType().GetFields().Select(f => f.GetValue(d.Target)).ToList();
                // The first string field is taken as the resource name.
                if (v.OfType<string>().FirstOrDefault() is string name) return name;
                // No string here: follow the first delegate field one level deeper; if there is
                // none, o becomes null and the loop ends.
                o = v.OfType<Delegate>().FirstOrDefault();
            }
            return null;
        }

        // Remember on hard: picks the pictures seen (right) or not seen, until the round ends.
        static async Task<Player> PlayRemember(bool right)
        {
            var p = await Open<Remember>(Map.ETileType.Remember);
            // X3 is the hard start, which shows six pictures among the twelve slots.
            await Phone.Tap("ImgStartX3");
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlGame").IsVisible));
            // Sources are read inside Phone.Run and Look runs on the copied list afterwards; slots
            // with no name drop out.
            var seen = (await Phone.Run(() => Enumerable.Range(1, 12).Select(i => Phone.Find<Image>("ImgBook" + i).Source).ToList()))
                .Select(Look).Where(x => x != null).ToList();
            Assert.Equal(6, seen.Count);
            // Allows 10 s for the memorising phase to end and the answer grid to appear.
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlGameLast").IsVisible, 10));
            var tiles = await Phone.Run(() => Enumerable.Range(1, 12).Select(i => Phone.Find<ImageEx>("ImgBook" + i + "Last")).ToList());
            // right picks the six tiles seen before; wrong picks the first three tiles whose
            // picture was not among them, which ends the round in a loss.
            foreach (var t in tiles.Where(t => seen.Contains(Look(t.Source)) == right).Take(right ? 6 : 3))
            {
                await Phone.Tap(t);
                // 350 ms between taps so each pick is handled before the next.
                await Task.Delay(350);
            }
            Assert.True(await Closed());
            return p;
        }

        [Fact]
        public async Task RememberSixPicturesWin()
        {
            var p = await PlayRemember(true);
            Assert.Equal((1, 0, 0), (p.Wins, p.Losses, p.TotalDrinks));
        }

        [Fact]
        public async Task RememberThreeWrongLoseAndDrink()
        {
            var p = await PlayRemember(false);
            Assert.Equal((0, 1), (p.Wins, p.Losses));
            // A loss here costs between 2 and 5 drinks.
            Assert.InRange(p.TotalDrinks, 2, 5);
        }

        [Fact]
        public async Task TimingThreeStopsNearTheTargetsWin()
        {
            var p = await Open<Timing>(Map.ETileType.Timing, true);
            await Task.Delay(3100); // its start buttons answer 3 s after the page is built
            await Phone.Tap("ImgStart");
            for (int i = 0; i < 3; i++)
            {
                // Each round shows a target in LblTimer, marked by text containing "on:" with the
                // number on its last line, e.g. 2.5.
                Assert.True(await Phone.WaitFor(() => Phone.Find<Label>("LblTimer").Text?.Contains("on:") == true));
                var target = double.Parse(await Phone.Run(() => Phone.Find<Label>("LblTimer").Text.Split('\n').Last()));
                await Task.Delay(600);
                await Phone.Tap("ImgBegin");
                // Stops once the running timer reads at least the target minus 0.05, e.g. 2.45 or
                // more for a 2.5 target.
                Assert.True(await Phone.WaitFor(() => double.TryParse(Phone.Find<Label>("LblTimer").Text, out var t) && t >= target - 0.05));
                await Phone.Tap("ImgStop");
            }
            // After three rounds the Finish button shows; tapping it returns to the board.
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("ImgFinish").IsVisible));
            await Phone.Tap("ImgFinish");
            Assert.True(await Closed());
            Assert.Equal((1, 0, 0), (p.Wins, p.Losses, p.TotalDrinks));
        }

        // True when marker 0 (across) or 1 (up) stands where the shot meets the target's middle.
        static bool Aim(Grid board, int marker)
        {
            // Cell size: the board's width split into 50 columns and its height into 25 rows.
            double ts = board.WidthRequest / 50, tsy = board.HeightRequest / 25;
            var images = board.Children.OfType<Image>();
            // The target is found by its picture's resource name; only its margin is used.
            var target = images.First(v => Look(v.Source)?.Contains("shield_target") == true).Margin;
            // Markers are the images with a black background in child order: 0 the horizontal one,
            // 1 the vertical one.
            var m = images.Where(v => v.BackgroundColor == Color.Black).ElementAt(marker).Margin;
            // Turns the target's margin into the cell the marker must reach and compares both
            // rounded. E.g. ts = 10, target.Left = 300: (300 + 30 - 60) / 1.5 + 100 - 10 = 270, so
            // column 27, which m.Left near 270 matches.
            return marker == 0 ? Math.Round(((target.Left + 3 * ts - 6 * ts) / 1.5 + 10 * ts - 10) / ts) == Math.Round(m.Left / ts)
                : Math.Round(13 - (19 * tsy - target.Top - 3 * ts) / (1.5 * tsy)) == Math.Round(m.Top / tsy);
        }

        [Fact]
        public async Task SlingShotAimedShotsWin()
        {
            var p = await Open<SlingShot>(Map.ETileType.SlingShot, true);
            await Phone.Tap("ImgStart");
            await Task.Delay(4500);
            var board = await Phone.Run(() => Phone.Find<Grid>("PnlGameBoard"));
            for (int i = 0; i < 5; i++)
            {
                // The first tap fixes the horizontal marker once it lines up with the target.
                Assert.True(await Phone.WaitFor(() => Aim(board, 0)));
                await Phone.Tap("ImgBoard");
                await Task.Delay(550);
                // The second tap fixes the vertical marker; 2.6 s then lets the shot land before
                // the next one.
                Assert.True(await Phone.WaitFor(() => Aim(board, 1)));
                await Phone.Tap("ImgBoard");
                await Task.Delay(2600);
            }
            Assert.True(await Closed());
            Assert.Equal((1, 0, 0), (p.Wins, p.Losses, p.TotalDrinks));
        }

        [Fact]
        public async Task RunnerEasyReadyThenJumpsToItsEnd()
        {
            var p = await Open<Runner>(Map.ETileType.Runner, true);
            await Phone.Tap("ImgStart");
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlReadyButton").IsVisible, 10));
            await Phone.Tap("ImgReady");
            // In the loop below, an enemy at opacity 1 triggers a 700 ms hold on ImgBoard when its
            // left edge is past column 12 and before 21 and its bottom edge is below row 18.5,
            // e.g. on a 500-wide board a margin of 150 is column 15; otherwise the scan repeats
            // every 20 ms.
            var board = await Phone.Run(() => Phone.Find<Grid>("PnlGameBoard"));
            // ImgWinLose becomes visible when the run ends, and its picture then tells a win from
            // a loss.
            var win = Phone.Find<Image>("ImgWinLose");
            // Jump when a low enemy comes near.
            while (!await Phone.Run(() => win.IsVisible))
                if (await Phone.Run(() => board.Children.OfType<Image>().Any(v => v.Opacity == 1 && Look(v.Source)?.Contains("enemy_") == true
                    && v.Margin.Left * 50 / board.WidthRequest is var x && x > 12 && x < 21 && (v.Margin.Top + v.HeightRequest) * 25 / board.HeightRequest > 18.5)))
                    await Phone.Hold(Phone.Find<View>("ImgBoard"), 700);
                else
                    await Task.Delay(20);
            // The result is read from the resource name behind ImgWinLose.
            var won = await Phone.Run(() => Look(win.Source).Contains("text_win"));
            Assert.True(await Closed());
            Assert.Equal(won ? (1, 0) : (0, 1), (p.Wins, p.Losses));
            Assert.Equal(won, p.TotalDrinks == 0);
        }
    }
}
