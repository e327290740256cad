/*
 * Checks the app's start and a few base services: the unlocked-games count printed for MainPage on
 * a fresh start and on a start that reads stored properties, sound playback by asset path, and the
 * tap event of an ImageEx button. Each test starts the app itself, passing Phone.Home only when
 * the previous start's saved properties must be read.
 */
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
    public class StartTests
    {
        [Fact]
        public async Task FirstStartShowsMainPageWithTheFreeGamesUnlocked()
        {
            Phone.Start<MainApplication, MainActivity>();
            Assert.True(await Phone.WaitFor(() => Phone.Printed("page: MainPage | Unlocked: 8/19 minigames.")));
        }

        [Fact]
        public async Task NextStartCountsFromTheStoredProperties()
        {
            Phone.Start<MainApplication, MainActivity>();
            // Flags stored as not purchased drops the next start's count from 8 to 7.
            await Phone.Run(() => { Application.Current.Properties["Purchased|Flags"] = false; return Application.Current.SavePropertiesAsync(); });
            Phone.Start<MainApplication, MainActivity>(Phone.Home);
            Assert.True(await Phone.WaitFor(() => Phone.Printed("page: MainPage | Unlocked: 7/19 minigames.")));
        }

        [Fact]
        public async Task SoundPlaysFromItsAssetAndAMissingAssetIsSwallowed()
        {
            Phone.Start<MainApplication, MainActivity>();
            // Plays a bundled WAV and an MP3 name with no asset; the missing one must throw
            // nothing and print nothing.
            await Phone.Run(() => { Sound.PlaySound(Sound.SoundsWAV.coin2); Sound.Manager.PlaySoundMP3("missing"); });
            Assert.IsType<DeviceSpecificClass>(Sound.Manager);
            Assert.True(await Phone.WaitFor(() => Phone.Printed("sound: Sounds/coin2.wav")));
            Assert.False(Phone.Printed("missing"));
        }

        [Fact]
        public async Task TapOnBtnPlayersReleasesTheImageExAndOpensPlayersPage()
        {
            Phone.Start<MainApplication, MainActivity>();
            var released = false;
            // A tap must raise Released as well as open the page.
            await Phone.Run(() => Phone.Find<ImageEx>("BtnPlayers").Released += (s, e) => released = true);
            await Phone.Tap("BtnPlayers");
            Assert.True(await Phone.WaitFor(() => Phone.Page is PlayersPage));
            Assert.True(released);
        }
    }
}
