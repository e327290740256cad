// Opens a minigame from its board tile, as a board game reaches it. Use:
//   Page page = await BoardHelper.OpenFromTile(Map.ETileType.Flags);      // 2 players
//   Page page = await BoardHelper.OpenFromTile(Map.ETileType.Random, 3);   // 3 players
// It starts the app (fresh data), taps BtnPlayers, ImgAddPlayer (players - 1 times) and ImgStart
// (players "Player 1", "Player 2", ...; "Player 1" has the turn), then on the main thread sets
// Globals.DiceSides = 1 and the type of the tile one step ahead of the current player on
// Map.TravelRoute, taps ImgDice and waits (the roll, walk and countdown take about 8 s) until a
// page other than GameScreen is on top, and returns it. A locked game's tile opens it as the board
// does. Start passes the turn and AssignDrinks has no tile action, so neither opens a page.
// Globals.DiceSides stays 1 afterwards (the app's statics outlive a start). Before the start it
// unhooks the GameScreens of earlier tests from MinigameHandler's static events (as leaving a game
// through ExitPage does), or each of them would take the result and pass the turn once more, lets go
// the AssignDrinks pages an earlier test left open (each would hand out its own drinks on the next
// tap, on the static AssignDrinksItem.AssignEvent), and clears what an earlier test may have left
// pending (drinks for WaitingPage, an open ExitPage). The earlier app is quit first, so none of it
// runs meanwhile.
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
    static class BoardHelper
    {
        /// <summary>Starts the app and a board game with the given players; returns the GameScreen.</summary>
        public static async Task<GameScreen> StartGame(int players = 2)
        {
            Phone.Quit();
            MinigameHandler.FinishUnhooking();
            AssignDrinksItem.AssignEvent = null;
            MinigameHandler.PreviousAssignedDrinks = 0;
            Globals.IsExiting = false;
            Phone.Start<MainApplication, MainActivity>();
            Map oldMap = Globals.PreviousMap;
            Assert.True(await Phone.WaitFor(() => Phone.Page is MainPage));
            await Phone.Tap("BtnPlayers");
            Assert.True(await Phone.WaitFor(() => Phone.Page is PlayersPage));
            for (int i = 1; i < players; i++)
                await Phone.Tap("ImgAddPlayer");
            await Task.Delay(3100); // ImgStart answers 3 s after PlayersPage is built
            await Phone.Tap("ImgStart");
            Assert.True(await Phone.WaitFor(() => Phone.Page is GameScreen && Globals.PreviousMap != oldMap && Globals.PreviousMap != null));
            return (GameScreen)Phone.Page;
        }

        /// <summary>Makes the current player's next roll a 1 that lands on a tile of this type, and taps ImgDice.</summary>
        public static async Task RollOnto(Map.ETileType type)
        {
            await Phone.Run(() =>
            {
                Globals.DiceSides = 1;
                Map.TravelRoute[MinigameHandler.CurrentPlayer.RouteSteps + 1].TileType = type;
            });
            await Phone.Tap("ImgDice");
        }

        public static async Task<Page> OpenFromTile(Map.ETileType type, int players = 2)
        {
            await StartGame(players);
            await RollOnto(type);
            Assert.True(await Phone.WaitFor(() => !(Phone.Page is GameScreen), 30));
            return Phone.Page;
        }
    }
}
