using System;
using System.Linq;
using System.Threading.Tasks;
using Android;
using SolnoNix.Classes;
using SolnoNix.Controls;
using SolnoNix.Droid;
using SolnoNix.MiniGames;
using Xamarin.Forms;
using Xunit;

namespace SolnoNix.Tests
{
    public class MinigamesDTests
    {
        // TEMP until BoardHelper lands: board through the taps, then the page as the tile shows it.
        static async Task<Player> Open(Func<Page> game)
        {
            Phone.Start<MainApplication, MainActivity>();
            await Phone.Tap("BtnPlayers");
            Assert.True(await Phone.WaitFor(() => Phone.Page is Pages.PlayersPage));
            await Task.Delay(3100);
            await Phone.Tap("ImgStart");
            var ok = await Phone.WaitFor(() => Phone.Page is GameScreen);
            System.IO.File.WriteAllLines("/tmp/g4.log", Phone.Output);
            Assert.True(ok);
            var player = await Phone.Run(() => MinigameHandler.CurrentPlayer);
            await Phone.Run(() => PageHandler.ShowPage(game()));
            return player;
        }

        static async Task Closed(Type game)
        {
            var ok = await Phone.WaitFor(() => !(Phone.Page.GetType() == game), 15);
            System.IO.File.WriteAllLines("/tmp/g4.log", Phone.Output);
            Assert.True(ok);
        }

        [Fact]
        public async Task TrueOrFalseAnswerThenFinish()
        {
            var p = await Open(() => new TrueOrFalse());
            Assert.True(await Phone.WaitFor(() => Phone.Page is TrueOrFalse && Phone.Find<Label>("LblStart").Text != ""));
            await Phone.Tap("ImgTrue");
            Assert.True(await Phone.WaitFor(() => Phone.Find<Label>("LblIsCorrect").Text != null));
            var right = await Phone.Run(() => Phone.Find<Label>("LblIsCorrect").Text == "CORRECT!");
            await Phone.Tap("ImgFinish");
            await Closed(typeof(TrueOrFalse));
            Assert.Equal(right ? 1 : 0, p.Wins);
            Assert.Equal(right ? 0 : 1, p.Losses);
            Assert.Equal(right, p.TotalDrinks == 0);
            System.IO.File.WriteAllLines("/tmp/g4.log", Phone.Output);
        }

        // The picture an image shows (the art is missing): the resource name its source loads.
        static string Look(ImageSource src)
        {
            object o = (src as StreamImageSource)?.Stream;
            while (o is Delegate d && d.Target != null)
            {
                var v = d.Target.GetType().GetFields().Select(f => f.GetValue(d.Target)).ToList();
                if (v.OfType<string>().FirstOrDefault() is string name) return name;
                o = v.OfType<Delegate>().FirstOrDefault();
            }
            return null;
        }

        [Fact]
        public async Task RememberSixPicturesWin()
        {
            var p = await Open(() => new Remember());
            Assert.True(await Phone.WaitFor(() => Phone.Page is Remember));
            await Phone.Tap("ImgStartX3");
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlGame").IsVisible));
            var seen = (await Phone.Run(() => Enumerable.Range(1, 12).Select(i => Phone.Find<Image>("ImgBook" + i).Source).ToList()))
                .Select(Look).Where(x => x != null).ToList();
            Assert.Equal(6, seen.Count);
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("PnlGameLast").IsVisible, 10));
            var tiles = await Phone.Run(() => Enumerable.Range(1, 12).Select(i => Phone.Find<ImageEx>("ImgBook" + i + "Last")).ToList());
            foreach (var t in tiles.Where(t => seen.Contains(Look(t.Source))))
            {
                await Phone.Tap(t);
                await Task.Delay(350);
            }
            await Closed(typeof(Remember));
            Assert.Equal((1, 0, 0), (p.Wins, p.Losses, p.TotalDrinks));
        }

        [Fact]
        public async Task TimingThreeStopsNearTheTargetsWin()
        {
            var p = await Open(() => new Timing());
            Assert.True(await Phone.WaitFor(() => Phone.Page is Timing));
            await Task.Delay(3100);
            await Phone.Tap("ImgStart");
            for (int i = 0; i < 3; i++)
            {
                Assert.True(await Phone.WaitFor(() => Phone.Find<Label>("LblTimer").Text?.Contains("on:") == true));
                var target = double.Parse(await Phone.Run(() => Phone.Find<Label>("LblTimer").Text.Split('\n').Last()));
                await Task.Delay(600);
                await Phone.Tap("ImgBegin");
                Assert.True(await Phone.WaitFor(() => double.TryParse(Phone.Find<Label>("LblTimer").Text, out var t) && t >= target - 0.05));
                await Phone.Tap("ImgStop");
            }
            Assert.True(await Phone.WaitFor(() => Phone.Find<View>("ImgFinish").IsVisible));
            await Phone.Tap("ImgFinish");
            await Closed(typeof(Timing));
            Assert.Equal((1, 0, 0), (p.Wins, p.Losses, p.TotalDrinks));
        }

        // True when marker 0 (across) or 1 (up) stands where the shot meets the target's middle.
        static bool Aim(Grid board, int marker)
        {
            double ts = board.WidthRequest / 50, tsy = board.HeightRequest / 25;
            var images = board.Children.OfType<Image>();
            var target = images.First(v => Look(v.Source)?.Contains("shield_target") == true).Margin;
            var m = images.Where(v => v.BackgroundColor == Color.Black).ElementAt(marker).Margin;
            return marker == 0 ? Math.Round(((target.Left + 3 * ts - 6 * ts) / 1.5 + 10 * ts - 10) / ts) == Math.Round(m.Left / ts)
                : Math.Round(13 - (19 * tsy - target.Top - 3 * ts) / (1.5 * tsy)) == Math.Round(m.Top / tsy);
        }

        [Fact]
        public async Task SlingShotAimedShotsWin()
        {
            var p = await Open(() => new SlingShot());
            Assert.True(await Phone.WaitFor(() => Phone.Page is SlingShot));
            await Phone.Tap("ImgStart");
            await Task.Delay(4500);
            var board = await Phone.Run(() => Phone.Find<Grid>("PnlGameBoard"));
            for (int i = 0; i < 5; i++)
            {
                Assert.True(await Phone.WaitFor(() => Aim(board, 0)));
                await Phone.Tap("ImgBoard");
                await Task.Delay(550);
                Assert.True(await Phone.WaitFor(() => Aim(board, 1)));
                await Phone.Tap("ImgBoard");
                await Task.Delay(2600);
            }
            await Closed(typeof(SlingShot));
            Assert.Equal((1, 0, 0), (p.Wins, p.Losses, p.TotalDrinks));
        }
    }
}
