/*
 * Runs the board-game screen: it builds a grid of tile images from a Map, scales the grid to the
 * screen, and overlays each player's avatar, two walk frames and a name label. A tap on the dice
 * animates a roll and walks the current player along Map.TravelRoute one tile at a time. It then
 * counts down and hands off to MinigameHandler.HandleTileAction. Minigame results come back
 * through static events that OnAppearing hooks and FinishedUnhook removes. StartGame or
 * RestoreGame must build m_Map and m_TiledMap before resizing or rolling can draw anything, and
 * every visual is placed at its grid coordinate multiplied by m_TiledMap.TileSize.
 */
using SolnoNix.Classes;
using SolnoNix.Controls;
using SolnoNix.MiniGames;
using SolnoNix.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static SolnoNix.Classes.ImageHandler;
using static SolnoNix.Classes.Sound;

namespace SolnoNix
{
    public partial class GameScreen : ContentPage
    {
        /// <summary>
        /// Step direction for the walk animation, chosen in Dice_Released by comparing the next
        /// route tile with the player's position; None means no animation, only the final snap.
        /// </summary>
        private enum Dir { None, South, West, East, North }

        /// <summary>
        /// Board source. It is null until StartGame creates it or RestoreGame takes it from
        /// Globals.PreviousMap, which is why OnSizeAllocated checks it before rendering.
        /// </summary>
        private Map m_Map;

        /// <summary>
        /// Set when a roll begins so further taps are ignored. StartGame, RestoreGame and ResetDice
        /// clear it again.
        /// </summary>
        private bool m_DiceInProgress = false;

        /// <summary>
        /// Keeps OnAppearing from subscribing on every appearance; FinishedUnhook clears it so the
        /// next appearance subscribes again.
        /// </summary>
        private bool m_IsHooked = false;

        /// <summary>
        /// Sizes truncated to int; OnSizeAllocated re-renders only when the integer size differs
        /// from the last one it handled.
        /// </summary>
        private int m_CurrentWidth;
        private int m_CurrentHeight;
        private int m_PreviousWidth;
        private int m_PreviousHeight;

        /// <summary>
        /// Diagnostic text rebuilt on every ResetDice, describing the tile, player count and
        /// previous page at that moment.
        /// </summary>
        private string m_LastResetText = "";

        /// <summary>
        /// Visual model of the board and players; created by ConstructMap and extended by StartGame
        /// or RestoreGame.
        /// </summary>
        private MapData m_TiledMap;
        /// <summary>
        /// Grid-scaled view model: MapTiles holds the board tiles first, then one tile per player
        /// appended after them, and TileSize converts grid cells to pixels.
        /// </summary>
        private class MapData
        {
            /// <summary>
            /// One visual on the grid. A board tile uses only TileImage; a player tile stacks
            /// TileImage (standing), TileImage1 and TileImage2 (walk frames) at the same margin and
            /// switches between them by opacity, plus a front and a back name label.
            /// </summary>
            public class Tile
            {
                public Image TileImage;
                public Image TileImage1;
                public Image TileImage2;
                public Label LblPlayerName;
                public Label LblPlayerNameBack;
                public bool PrevIntersected;

                /// <summary>
                /// For player tiles this equals player.Index. Board tiles keep the default 1, so
                /// lookups must also test IsPlayer to avoid matching a board tile.
                /// </summary>
                public int Index = 1;

                /// <summary>
                /// Grid coordinates in cells, not pixels; RenderGameObjects and the walk code
                /// multiply them by TileSize to get margins.
                /// </summary>
                public int m_X = 10;
                public int m_Y = 10;
                public int m_Width = 1;
                public int m_Height = 1;

                public bool IsPlayer = false;
                public int EnemySpeed;
                public int EnemyMoveCounter;
                public int Direction;
            }

            /// <summary>
            /// Integer pixels per cell, set in RenderGameObjects; integer division makes it round
            /// down.
            /// </summary>
            public int TileSize;

            /// <summary>
            /// Max_X is copied from Map.X_BORDER_MAX once when MapData is created, while Max_Y
            /// reads Map.Y_BORDER_MAX on each access.
            /// </summary>
            public int Max_X = Map.X_BORDER_MAX;
            public int Max_Y => Map.Y_BORDER_MAX;
            public int PlayerHeight = 1;
            public int PlayerWidth = 1;
            /// <summary>
            /// Pixel size recorded by RenderGameObjects: BoardWidth takes widthToUse, the full
            /// screen width, while tile sizing uses the possibly smaller newWidth.
            /// </summary>
            public int BoardWidth;
            public int BoardHeight;
            public List<Tile> MapTiles;

        }

        /// <summary>
        /// Loads the GUI images, wires button events, hides the navigation bar and sets font sizes.
        /// The background image is set only when high graphics is off, and the blank dice backdrop
        /// only on Android.
        /// </summary>
        public GameScreen()
        {
            InitializeComponent();

            ImgCounter.Source = ImageHandler.GetImage(Images.gui_page, ImageHandler.ImageType.GUI);

            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(Images.Background, ImageHandler.ImageType.GUI);
            }

            ImgDiceBkg.Source = ImageHandler.GetImage(Images.gui_page, ImageHandler.ImageType.GUI);
            ImgDiceHeader.Source = ImageHandler.GetImage(Images.header_blank, ImageHandler.ImageType.GUI);

            if (Globals.IsAndroid())
            {
                ImgDiceBlankBkg.IsVisible = true;
                ImgDiceBlankBkg.Source = ImageHandler.GetImage(Images.dice0big, ImageHandler.ImageType.Dices);
            }

            ImgViewMap.Source = ImageHandler.GetImage(Images.btn_viewmap, ImageHandler.ImageType.Buttons);
            ImgStats.Source = ImageHandler.GetImage(Images.btn_stats, ImageHandler.ImageType.Buttons);
            ImgCloseGame.Source = ImageHandler.GetImage(Images.btn_closegame, ImageHandler.ImageType.Buttons);
            ImgNext.Source = ImageHandler.GetImage(Images.btn_next, ImageHandler.ImageType.Buttons);
            ImgHelp.Source = ImageHandler.GetImage(Images.btn_help, ImageHandler.ImageType.Buttons);

            // Navigation buttons act on release; View Map uses both press and release so the dice
            // overlay is hidden only while the button is held.
            ImgNext.Released += Next_Released;
            ImgHelp.Released += Help_Released;

            ImgViewMap.Pressed += ViewMap_Pressed;
            ImgViewMap.Released += ViewMap_Released;
            ImgStats.Released += Stats_Released;
            ImgCloseGame.Released += CloseGame_Released;

            ImgDice.Pressed += Dice_Pressed;
            ImgDice.Released += Dice_Released;

            NavigationPage.SetHasNavigationBar(this, false);

            LblDiceHeaderName.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
            LblDiceRolling.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
            LblCounterInfo.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
            LblCounter.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
        }

        /// <summary>
        /// Records the page size and redraws the board when it changes. Errors are logged, not
        /// rethrown.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            try
            {
                m_CurrentWidth = (int)width;
                m_CurrentHeight = (int)height;
                if (m_CurrentWidth != m_PreviousWidth || m_CurrentHeight != m_PreviousHeight)
                {
                    m_PreviousWidth = m_CurrentWidth;
                    m_PreviousHeight = m_CurrentHeight;

                    // RenderGameObjects reads these floored globals, not the method parameters, so
                    // they must be set before it runs.
                    Globals.GAME_WIDTH = Math.Floor(width);
                    Globals.GAME_HEIGHT = Math.Floor(height);

                    // Before StartGame or RestoreGame the map objects are null and nothing is
                    // drawn; those methods call RenderGameObjects themselves after building.
                    if (m_Map != null && m_Map.MapPlayGround != null && m_TiledMap != null && m_TiledMap.MapTiles != null)
                        RenderGameObjects();
                }
            }
            catch (Exception e)
            {
                Globals.Log("GameScreen.OnSizeAllocated() " + e);
            }
        }

        /// <summary>
        /// Sizes the board for the current screen and repositions every tile and label. The work is
        /// posted to the main thread because it changes view properties.
        /// </summary>
        void RenderGameObjects()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The board aims for a 2:1 shape: full width, with the height set to half
                        // of it.
                        int widthToUse = (int)Globals.GAME_WIDTH - 0;
                        int heightToUse = (int)Globals.GAME_WIDTH / 2;
                        var newWidth = widthToUse;

                        // When half the width is taller than the screen, the width is scaled to
                        // fit the height and reduced by a 50 px border. For example, at 1000×400
                        // heightToUse is 500, which is over 400, so newWidth = floor(400/500×1000)
                        // − 50 = 750 and heightToUse becomes 400.
                        if (heightToUse > Globals.GAME_HEIGHT)
                        {
                            int border = 50;
                            newWidth = (int)Math.Floor((Globals.GAME_HEIGHT / (double)heightToUse) * widthToUse) - border;
                            heightToUse = (int)Globals.GAME_HEIGHT;

                            // Fallback clamp in case the scaled width still exceeds the screen:
                            // use the width less 50 px on each side.
                            if (newWidth > Globals.GAME_WIDTH)
                            {
                                //Difference is too big, just make sure it fits:
                                newWidth = (int)Globals.GAME_WIDTH - (border * 2);
                            }
                        }

                        m_TiledMap.BoardHeight = heightToUse;
                        m_TiledMap.BoardWidth = widthToUse;

                        // There are Max_X + 1 columns because X runs from 0 to Max_X. With the 750
                        // px example and Max_X 29, TileSize = 750/30 = 25.
                        m_TiledMap.TileSize = (newWidth / (m_TiledMap.Max_X + 1));

                        // The play area is an exact multiple of TileSize; the height allows Max_Y
                        // + 2 rows, one more than the Y range 0..Max_Y needs.
                        PlayGround.WidthRequest = (m_TiledMap.TileSize * (m_TiledMap.Max_X + 1));
                        PlayGround.HeightRequest = (m_TiledMap.TileSize * (m_TiledMap.Max_Y + 2));

                        // Each visual is placed by its top-left margin, and the walk frames share
                        // the tile's spot. For example, m_X 4 and m_Y 6 at TileSize 25 give a
                        // margin of (100, 150).
                        foreach (var mt in m_TiledMap.MapTiles)
                        {
                            mt.TileImage.Margin = new Thickness(mt.m_X * m_TiledMap.TileSize, mt.m_Y * m_TiledMap.TileSize, 0, 0);
                            mt.TileImage.WidthRequest = mt.m_Width * m_TiledMap.TileSize;
                            mt.TileImage.HeightRequest = mt.m_Height * m_TiledMap.TileSize;

                            if (mt.TileImage1 != null)
                            {
                                mt.TileImage1.Margin = new Thickness(mt.m_X * m_TiledMap.TileSize, mt.m_Y * m_TiledMap.TileSize, 0, 0);
                                mt.TileImage1.WidthRequest = mt.m_Width * m_TiledMap.TileSize;
                                mt.TileImage1.HeightRequest = mt.m_Height * m_TiledMap.TileSize;
                            }

                            if (mt.TileImage2 != null)
                            {
                                mt.TileImage2.Margin = new Thickness(mt.m_X * m_TiledMap.TileSize, mt.m_Y * m_TiledMap.TileSize, 0, 0);
                                mt.TileImage2.WidthRequest = mt.m_Width * m_TiledMap.TileSize;
                                mt.TileImage2.HeightRequest = mt.m_Height * m_TiledMap.TileSize;
                            }

                            // The name sits labelOffset (0.3) of a cell above the avatar, and the
                            // black back label is shifted 2 px up and left behind the white one.
                            // With m_X 4, m_Y 6 and TileSize 25, the front label is at (100,
                            // 142.5) and the back label at (98, 140.5).
                            if (mt.LblPlayerName != null)
                            {
                                mt.LblPlayerName.Margin = new Thickness(mt.m_X * m_TiledMap.TileSize, (mt.m_Y - labelOffset) * m_TiledMap.TileSize, 0, 0);
                            }

                            if (mt.LblPlayerNameBack != null)
                            {
                                mt.LblPlayerNameBack.Margin = new Thickness((mt.m_X * m_TiledMap.TileSize) - labelOffsetBack, ((mt.m_Y - labelOffset) * m_TiledMap.TileSize) - labelOffsetBack, 0, 0);
                            }
                        }

                        // Snaps the current player's tile to that player's stored coordinates
                        // after the generic layout pass.
                        UpdatePlayerPosition(Dir.None);
                    }
                    catch (Exception e1)
                    {
                        Globals.Log("GameScreen.RenderGameObjects() inner ex: " + e1);
                    }
                });

            }
            catch (Exception e)
            {
                Globals.Log("GameScreen.RenderGameObjects() ex: " + e);
            }
        }

        /// <summary>
        /// Builds a fresh MapData with one 1×1 tile per Map.MapTile, using its background image,
        /// and adds each image to PlayGround in list order. Player visuals are added later, after
        /// these.
        /// </summary>
        void ConstructMap()
        {
            m_TiledMap = new MapData();
            m_TiledMap.MapTiles = new List<MapData.Tile>();
            foreach (Map.MapTile mt in m_Map.MapPlayGround)
            {
                m_TiledMap.MapTiles.Add(new MapData.Tile()
                {
                    TileImage = new Image() { Source = ImageHandler.GetImage(mt.BackgroundImage, ImageHandler.ImageType.Tiles), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit },
                    m_X = mt.X,
                    m_Y = mt.Y,
                    m_Width = 1,
                    m_Height = 1
                });
            }

            foreach (var mt in m_TiledMap.MapTiles)
            {
                PlayGround.Children.Add(mt.TileImage);
            }
        }

        /// <summary>
        /// Opens the skip-turn page. m_LastButton is shared by Next, Help, Close and Stats, so a
        /// tap on any of them blocks all four for 2 seconds.
        /// </summary>
        private void Next_Released(object sender, EventArgs e)
        {
            if (m_LastButton.AddSeconds(2) > DateTime.Now)
                return;

            m_LastButton = DateTime.Now;
            PageHandler.ShowPage(new SkipTurnPage());
        }

        /// <summary>
        /// Opens the help page under the shared 2-second button debounce.
        /// </summary>
        private void Help_Released(object sender, EventArgs e)
        {
            if (m_LastButton.AddSeconds(2) > DateTime.Now)
                return;

            m_LastButton = DateTime.Now;
            PageHandler.ShowPage(new HelpPage());
        }

        /// <summary>
        /// Opens the exit page under the shared 2-second button debounce.
        /// </summary>
        private void CloseGame_Released(object sender, EventArgs e)
        {
            if (m_LastButton.AddSeconds(2) > DateTime.Now)
                return;

            m_LastButton = DateTime.Now;
            PageHandler.ShowPage(new ExitPage());
        }

        /// <summary>
        /// Opens the stats page under the shared 2-second button debounce.
        /// </summary>
        private void Stats_Released(object sender, EventArgs e)
        {
            if (m_LastButton.AddSeconds(2) > DateTime.Now)
                return;

            m_LastButton = DateTime.Now;
            PageHandler.ShowPage(new StatsPage());
        }

        /// <summary>
        /// Releasing View Map brings the dice overlay back.
        /// </summary>
        private void ViewMap_Released(object sender, EventArgs e)
        {
            HandleDiceVisibility(true);
        }

        /// <summary>
        /// Holding View Map hides the dice overlay so the board underneath can be seen.
        /// </summary>
        private void ViewMap_Pressed(object sender, EventArgs e)
        {
            HandleDiceVisibility(false);
        }

        /// <summary>
        /// Shows or hides the whole dice overlay. Dice_Released checks ImgDice.IsVisible, so hiding
        /// the overlay also blocks rolling.
        /// </summary>
        private void HandleDiceVisibility(bool visible)
        {
            ImgDiceBkg.IsVisible = visible;
            ImgDiceHeader.IsVisible = visible;
            LblDiceHeaderName.IsVisible = visible;
            LblDiceRolling.IsVisible = visible;
            ImgDiceBlankBkg.IsVisible = visible;
            ImgDice.IsVisible = visible;
        }

        /// <summary>
        /// Debounce timestamps: m_LastButton gives navigation buttons 2 seconds, m_LastDice gives
        /// rolls 3 seconds, and m_LastLost and m_LastResetDice track repeated minigame events.
        /// </summary>
        DateTime m_LastButton;
        DateTime m_LastDice;
        DateTime m_LastWon;
        DateTime m_LastLost;
        DateTime m_LastResetDice;

        /// <summary>
        /// Handles a full turn. It animates the roll and stores the result as StepsToWalk. With
        /// AutoMovement on, it walks the player tile by tile, counts down 3-2-1 and then triggers
        /// the landed tile's action on a background task.
        /// </summary>
        private async void Dice_Released(object sender, EventArgs e)
        {
            // The debounce runs before the visibility check, so a tap while the overlay is hidden
            // still restarts the 3-second window.
            if (m_LastDice.AddSeconds(3) > DateTime.Now)
                return;

            m_LastDice = DateTime.Now;

            // Clears the jitter offset left over from the previous roll's animation.
            ImgDice.Margin = new Thickness(0, 0);

            //Check if dice is visible, otherwise we are still waiting for a reset.
            if (ImgDice.IsVisible && m_DiceInProgress == false)
            {
                PnlButtons.IsVisible = false;
                m_DiceInProgress = true; //Disable the View Dice before running movement ingame:

                try
                {
                    //Run dice animation:
                    int diceIndex = 1;

                    // Eight frames (i = 0..7), each showing a random face, then waiting 200 + 20i
                    // ms (200, 220 … 340, about 2.2 s in total) and jittering the dice by a random
                    // offset. The face from the last frame is the result.
                    for (int i = 0; i <= 7; i++)
                    {
                        diceIndex = Globals.RandomNumber(1, Globals.DiceSides);

                        // Keeps the index within 1..6 so the image name built below is one of
                        // dice1big … dice6big.
                        if (diceIndex < 1 || diceIndex > 6)
                        {
                            diceIndex = 4;

                            Globals.Log("GameScreen() Dice_Released. Index: " + diceIndex);
                        }
                        ImgDice.Source = ImageHandler.GetImage("dice" + diceIndex + "big", ImageHandler.ImageType.Dices);
                        await Task.Delay((i * 20) + 200);

                        var x = Globals.RandomNumber(-15, 15);
                        var y = Globals.RandomNumber(-15, 15);

                        ImgDiceBlankBkg.Margin = new Thickness(x, y);
                        ImgDice.Margin = new Thickness(x, y);
                    }

                    LblDiceRolling.TextColor = Color.FromHex("#41260e");
                    LblDiceRolling.Text = "You rolled: " + diceIndex;

                    PlaySound(SoundsMP3.dice_finished);

                    // The result stays on screen for 1.5 s before the overlay is hidden.
                    await Task.Delay(1500);

                    HandleDiceVisibility(false);
                    PnlButtons.IsVisible = false; //submit nextscreen there.

                    // Stored before any movement; LostMiniGame reads it to send the player back
                    // the same number of route steps.
                    MinigameHandler.CurrentPlayer.StepsToWalk = diceIndex;

                    await Task.Delay(1000);

                    // With AutoMovement off, the method ends here after hiding the overlay, and
                    // m_DiceInProgress stays true until ResetDice runs.
                    if (Globals.AutoMovement) //Allow or Disallow automtaic walking for this player
                    {
                        // For each pip: advance RouteSteps, pick a direction from the next route
                        // tile, update the player's coordinates, animate five sub-steps and then
                        // snap to the cell.
                        for (int i = 1; i <= diceIndex; i++)
                        {
                            Dir selectedDirection = Dir.None;

                            try
                            {
                                PlaySound(SoundsMP3.walking);

                                //Calculate the steps needed.
                                var player = MinigameHandler.CurrentPlayer;

                                // A player already at or past the route's end leaves the whole
                                // method, skipping the countdown and the tile action.
                                if (player.RouteSteps >= Map.TravelRoute.Count)
                                    return; //Position set properly

                                player.RouteSteps++;

                                // Reaching the end mid-walk stops walking but still runs the
                                // countdown and tile action. With Count 20, RouteSteps 18 and a
                                // roll of 4, the first pip moves to index 19 and the second
                                // reaches 20 and breaks.
                                if (player.RouteSteps >= Map.TravelRoute.Count())
                                {
                                    break;
                                }

                                var mapTile = Map.TravelRoute[player.RouteSteps];

                                // X is compared first, so a move that changes both X and Y
                                // animates only horizontally; the final snap below corrects the
                                // position. Equal coordinates give None and no animation.
                                if (mapTile.X > player.X)
                                {
                                    selectedDirection = Dir.East;
                                }
                                else if (mapTile.X < player.X)
                                {
                                    selectedDirection = Dir.West;
                                }
                                else if (mapTile.Y > player.Y)
                                {
                                    selectedDirection = Dir.South;
                                }
                                else if (mapTile.Y < player.Y)
                                {
                                    selectedDirection = Dir.North;
                                }

                                // The player's model moves now, while tile.m_X and tile.m_Y still
                                // hold the old cell, which the animation starts from.
                                player.X = mapTile.X;
                                player.Y = mapTile.Y;
                            }
                            catch (Exception e1)
                            {
                                Globals.Log("GameScreen.Dice_Released() " + e1);
                            }

                            //Smooth Walking:
                            //Calculate movement:
                            int tileSteps = 5;
                            // Pixels per sub-step, using integer division. TileSize 25 gives 5 px
                            // × 5 = 25, while TileSize 23 gives 4 px × 5 = 20, and the remaining 3
                            // px are covered by the snap after the animation.
                            int steps = m_TiledMap.TileSize / tileSteps;
                            var player1 = MinigameHandler.CurrentPlayer;
                            // The current player's avatar tile, found by Index plus IsPlayer.
                            var tile = m_TiledMap.MapTiles.Where(x => x.Index == player1.Index && x.IsPlayer).FirstOrDefault();
                            // Chooses the frame sequence. j = 1, 3 and 5 show the standing image;
                            // j = 2 shows walk1 and sets the switch, and j = 4 shows walk2. At 150
                            // ms per sub-step a tile takes 750 ms.
                            int oddSwitcher = 0;

                            switch (selectedDirection)
                            {
                                case Dir.South:

                                    for (int j = 1; j <= tileSteps; j++)
                                    {
                                        if (!Globals.IsOdd(j))
                                        {
                                            if (oddSwitcher == 0)
                                            {
                                                ShowPlayerAnim(PlayerAnim.Image2, tile);
                                            }
                                            else
                                            {
                                                ShowPlayerAnim(PlayerAnim.Image3, tile);
                                            }

                                            oddSwitcher = 1;
                                        }
                                        else
                                        {
                                            ShowPlayerAnim(PlayerAnim.Image1, tile);
                                        }

                                        // Moving south shifts all three images and both labels
                                        // down by steps × j so they travel together.
                                        tile.TileImage.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, ((tile.m_Y * m_TiledMap.TileSize) + (steps * j)), 0, 0);
                                        tile.TileImage1.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, ((tile.m_Y * m_TiledMap.TileSize) + (steps * j)), 0, 0);
                                        tile.TileImage2.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, ((tile.m_Y * m_TiledMap.TileSize) + (steps * j)), 0, 0);

                                        tile.LblPlayerName.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, ((tile.m_Y - labelOffset) * m_TiledMap.TileSize) + (steps * j), 0, 0);
                                        tile.LblPlayerNameBack.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) - labelOffsetBack, (((tile.m_Y - labelOffset) * m_TiledMap.TileSize) + (steps * j)) - labelOffsetBack, 0, 0);
                                        await Task.Delay(150);
                                    }

                                    break;
                                case Dir.West:

                                    // Facing west mirrors the avatar frames around the vertical
                                    // axis; the East case sets them back to 0, while North and
                                    // South keep the last facing.
                                    tile.TileImage.RotationY = 180;
                                    tile.TileImage1.RotationY = 180;
                                    tile.TileImage2.RotationY = 180;

                                    for (int j = 1; j <= tileSteps; j++)
                                    {
                                        if (!Globals.IsOdd(j))
                                        {
                                            if (oddSwitcher == 0)
                                            {
                                                ShowPlayerAnim(PlayerAnim.Image2, tile);
                                            }
                                            else
                                            {
                                                ShowPlayerAnim(PlayerAnim.Image3, tile);
                                            }

                                            oddSwitcher = 1;
                                        }
                                        else
                                        {
                                            ShowPlayerAnim(PlayerAnim.Image1, tile);
                                        }

                                        tile.TileImage.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) - (steps * j), (tile.m_Y * m_TiledMap.TileSize), 0, 0);
                                        tile.TileImage1.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) - (steps * j), (tile.m_Y * m_TiledMap.TileSize), 0, 0);
                                        tile.TileImage2.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) - (steps * j), (tile.m_Y * m_TiledMap.TileSize), 0, 0);

                                        tile.LblPlayerName.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) - (steps * j), (tile.m_Y - labelOffset) * m_TiledMap.TileSize, 0, 0);
                                        tile.LblPlayerNameBack.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) - (steps * j) - labelOffsetBack, ((tile.m_Y - labelOffset) * m_TiledMap.TileSize) - labelOffsetBack, 0, 0);
                                        await Task.Delay(150);
                                    }

                                    break;
                                case Dir.North:

                                    // Moving north shifts all five visuals up by steps × j.
                                    for (int j = 1; j <= tileSteps; j++)
                                    {
                                        if (!Globals.IsOdd(j))
                                        {
                                            if (oddSwitcher == 0)
                                            {
                                                ShowPlayerAnim(PlayerAnim.Image2, tile);
                                            }
                                            else
                                            {
                                                ShowPlayerAnim(PlayerAnim.Image3, tile);
                                            }

                                            oddSwitcher = 1;
                                        }
                                        else
                                        {
                                            ShowPlayerAnim(PlayerAnim.Image1, tile);
                                        }

                                        tile.TileImage.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, (tile.m_Y * m_TiledMap.TileSize) - (steps * j), 0, 0);
                                        tile.TileImage1.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, (tile.m_Y * m_TiledMap.TileSize) - (steps * j), 0, 0);
                                        tile.TileImage2.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, (tile.m_Y * m_TiledMap.TileSize) - (steps * j), 0, 0);

                                        tile.LblPlayerName.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, ((tile.m_Y - labelOffset) * m_TiledMap.TileSize) - (steps * j), 0, 0);
                                        tile.LblPlayerNameBack.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) - labelOffsetBack, (((tile.m_Y - labelOffset) * m_TiledMap.TileSize) - (steps * j)) - labelOffsetBack, 0, 0);
                                        await Task.Delay(150);
                                    }

                                    break;
                                case Dir.East:

                                    tile.TileImage.RotationY = 0;
                                    tile.TileImage1.RotationY = 0;
                                    tile.TileImage2.RotationY = 0;

                                    // Moving east shifts all five visuals right by steps × j.
                                    for (int j = 1; j <= tileSteps; j++)
                                    {
                                        if (!Globals.IsOdd(j))
                                        {
                                            if (oddSwitcher == 0)
                                            {
                                                ShowPlayerAnim(PlayerAnim.Image2, tile);
                                            }
                                            else
                                            {
                                                ShowPlayerAnim(PlayerAnim.Image3, tile);
                                            }

                                            oddSwitcher = 1;
                                        }
                                        else
                                        {
                                            ShowPlayerAnim(PlayerAnim.Image1, tile);
                                        }

                                        tile.TileImage.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) + (steps * j), (tile.m_Y * m_TiledMap.TileSize), 0, 0);
                                        tile.TileImage1.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) + (steps * j), (tile.m_Y * m_TiledMap.TileSize), 0, 0);
                                        tile.TileImage2.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) + (steps * j), (tile.m_Y * m_TiledMap.TileSize), 0, 0);

                                        tile.LblPlayerName.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) + (steps * j), (tile.m_Y - labelOffset) * m_TiledMap.TileSize, 0, 0);
                                        tile.LblPlayerNameBack.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) + (steps * j) - labelOffsetBack, ((tile.m_Y - labelOffset) * m_TiledMap.TileSize) - labelOffsetBack, 0, 0);
                                        await Task.Delay(150);
                                    }

                                    break;
                                case Dir.None:
                                default:
                                    break;
                            }

                            //SET
                            tile.m_X = player1.X;
                            // After the animation, the tile takes the player's new cell and all
                            // five visuals snap to it exactly, removing the rounding left by
                            // integer sub-steps.
                            tile.m_Y = player1.Y;

                            tile.TileImage.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, tile.m_Y * m_TiledMap.TileSize, 0, 0);
                            tile.TileImage1.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, tile.m_Y * m_TiledMap.TileSize, 0, 0);
                            tile.TileImage2.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, tile.m_Y * m_TiledMap.TileSize, 0, 0);

                            tile.LblPlayerName.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, (tile.m_Y - labelOffset) * m_TiledMap.TileSize, 0, 0);
                            tile.LblPlayerNameBack.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) - labelOffsetBack, ((tile.m_Y - labelOffset) * m_TiledMap.TileSize) - labelOffsetBack, 0, 0);
                        }

                        // A short pause, then a 3-2-1-0 countdown at 500 ms per number with the
                        // game sound; the counter overlay is hidden once it reaches 0.
                        await Task.Delay(300);


                        ImgCounter.IsVisible = true;
                        LblCounter.IsVisible = true;
                        LblCounterInfo.IsVisible = true;

                        LblCounter.Text = "3";
                        PlaySound(Sound.SoundsMP3.game);
                        await Task.Delay(500);
                        LblCounter.Text = "2";
                        await Task.Delay(500);
                        LblCounter.Text = "1";
                        await Task.Delay(500);
                        LblCounter.Text = "0";
                        LblCounter.IsVisible = false;
                        LblCounterInfo.IsVisible = false;
                        ImgCounter.IsVisible = false;

                        // Runs on a thread-pool thread. While Globals.IsExiting is true it polls
                        // once a second and gives up after about 61 seconds. If Globals.Exited is
                        // set, it clears the flag and skips the tile; otherwise it calls
                        // HandleTileAction to start what the landed tile does.
                        await Task.Factory.StartNew(async () =>
                        {
                            //Ready to continue:
                            int maximumWaitTime = 0;

                            while (Globals.IsExiting)
                            {
                                maximumWaitTime++;
                                await Task.Delay(1000);

                                if (maximumWaitTime > 60)
                                    break;
                            }

                            // Exited is consumed here, reset to false, so the next turn is not
                            // skipped as well.
                            if (Globals.Exited)
                            {
                                Globals.Exited = false;
                                return;
                            }

                            MinigameHandler.HandleTileAction(m_Map);
                        });
                    }

                }
                catch (Exception e1)
                {
                    Globals.Log("GameScreen.Dice_Released() outer ex " + e1);
                }
            }
        }

        /// <summary>
        /// Selects a walk frame: Image1 is TileImage (standing), Image2 is TileImage1 (_walk1) and
        /// Image3 is TileImage2 (_walk2).
        /// </summary>
        private enum PlayerAnim { Image1, Image2, Image3 }

        /// <summary>
        /// Hides all three frames, then shows one. It uses opacity rather than IsVisible, so the
        /// layout never changes between frames.
        /// </summary>
        private void ShowPlayerAnim(PlayerAnim anim, MapData.Tile tile)
        {
            tile.TileImage.Opacity = 0;
            tile.TileImage1.Opacity = 0;
            tile.TileImage2.Opacity = 0;

            switch (anim)
            {
                case PlayerAnim.Image1:
                    tile.TileImage.Opacity = 1;
                    break;
                case PlayerAnim.Image2:
                    tile.TileImage1.Opacity = 1;
                    break;
                case PlayerAnim.Image3:
                    tile.TileImage2.Opacity = 1;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rolling happens only on release; pressing the dice does nothing.
        /// </summary>
        private void Dice_Pressed(object sender, EventArgs e)
        {
        }

        //MINIGAME RELATED:
        private void WonMiniGame(object sender, EventArgs e)
        {
            // A win keeps the player on the new tile and just passes the turn. This is subscribed
            // to both MinigameHandler.MiniGameWon and AssignDrinks.MiniGameWon.
            m_LastWon = DateTime.Now;
            MinigameHandler.NextTurn();
        }

        /// <summary>
        /// Moves the current player back by StepsToWalk route steps, clamped at the start, then
        /// passes the turn.
        /// </summary>
        private void LostMiniGame(object sender, EventArgs e)
        {
            // A second loss within 3 seconds is only logged; it is still processed.
            if (m_LastLost.AddSeconds(3) > DateTime.Now)
            {
                Globals.Log("Lost raised twice!");
            }

            m_LastLost = DateTime.Now;

            var player = MinigameHandler.CurrentPlayer;

            try
            {
                //Calculate the steps needed.
                int newStep = player.RouteSteps - player.StepsToWalk;

                // With RouteSteps 5 and StepsToWalk 3 the player goes back to index 2; with
                // RouteSteps 2 and StepsToWalk 6 the result is clamped to index 0.
                if (newStep < 0)
                {
                    newStep = 0;
                    player.RouteSteps = 0;
                }
                else
                {
                    player.RouteSteps -= player.StepsToWalk;
                }

                //Handle move back:
                MinigameHandler.CurrentPlayer.X = Map.TravelRoute[newStep].X;
                MinigameHandler.CurrentPlayer.Y = Map.TravelRoute[newStep].Y;
            }
            catch (Exception e1)
            {
                // On any failure the player is sent to the start of the route.
                player.X = Map.TravelRoute[0].X;
                player.Y = Map.TravelRoute[0].Y;
                player.RouteSteps = 0;

                Globals.Log("GameScreen.LostMiniGame() " + e1);
            }

            // View updates go through the main thread. UpdatePlayerPosition runs before NextTurn
            // because it moves whichever player MinigameHandler.CurrentPlayer returns, which must
            // still be the loser.
            Device.BeginInvokeOnMainThread(() =>
            {
                UpdatePlayerPosition(Dir.None);
                MinigameHandler.NextTurn();
            });
        }

        /// <summary>
        /// Starts a new game on the main thread. It creates a Map and caches it in
        /// Globals.PreviousMap for RestoreGame, builds and lays out the board, adds each player's
        /// avatar and labels at Map.StartY, and shows the blank dice for player 1.
        /// </summary>
        public void StartGame()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                m_DiceInProgress = false;
                m_Map = new Map();

                Globals.PreviousMap = m_Map;

                ConstructMap();

                //Position player start here:
                RenderGameObjects();

                int playerIndex = 1;
                foreach (var player in Globals.Players)
                {
                    ++playerIndex;

                    // Only Y is reset to the start row; X keeps the player's current value.
                    player.Y = Map.StartY;

                    Image bkg = new Image { Source = ImageHandler.GetImage(player.AvatarIndex.ToString(), ImageHandler.ImageType.Avatars), Aspect = Aspect.AspectFit, BackgroundColor = Color.White, Opacity = 0.7, ClassId = "BKG" + player.Index.ToString(), StyleId = "BKG" + player.Name };
                    m_TiledMap.MapTiles.Add(new MapData.Tile()
                    {
                        TileImage = new Image { Source = ImageHandler.GetImage(player.AvatarIndex.ToString(), ImageHandler.ImageType.Avatars), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, ClassId = player.Index.ToString(), StyleId = player.Name },
                        TileImage1 = new Image { Source = ImageHandler.GetImage(player.AvatarIndex.ToString() + "_walk1", ImageHandler.ImageType.Avatars), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, ClassId = player.Index.ToString(), StyleId = player.Name, Opacity = 0 },
                        TileImage2 = new Image { Source = ImageHandler.GetImage(player.AvatarIndex.ToString() + "_walk2", ImageHandler.ImageType.Avatars), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, ClassId = player.Index.ToString(), StyleId = player.Name, Opacity = 0 },
                        m_X = player.X,
                        m_Y = player.Y,
                        m_Width = 1,
                        m_Height = 1,
                        IsPlayer = true,
                        Index = player.Index,
                        LblPlayerName = new Label() { Text = player.Name, FontSize = CFont.GetFontSize(CFont.F_Size.Items), FontAttributes = FontAttributes.Bold, TextColor = Color.White },
                        LblPlayerNameBack = new Label() { Text = player.Name, FontSize = CFont.GetFontSize(CFont.F_Size.Items), FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                    });

                    //Save the path to show in-game map if required.
                    Dictionary<int, int> previousPath = new Dictionary<int, int>();
                    // Records the start cell as a single X→Y entry in the player's path history.
                    previousPath.Add(player.X, player.Y);
                    player.PreviousSteps.Add(previousPath);
                }

                // All avatar frames are added first and all labels afterwards, so name labels are
                // added after every avatar; each black back label goes in before its white label.
                foreach (var mt in m_TiledMap.MapTiles.Where(x => x.IsPlayer))
                {
                    if (mt.TileImage != null)
                        PlayGround.Children.Add(mt.TileImage);

                    if (mt.TileImage1 != null)
                        PlayGround.Children.Add(mt.TileImage1);

                    if (mt.TileImage2 != null)
                        PlayGround.Children.Add(mt.TileImage2);
                }

                foreach (var mt in m_TiledMap.MapTiles.Where(x => x.IsPlayer))
                {
                    PlayGround.Children.Add(mt.LblPlayerNameBack);
                    PlayGround.Children.Add(mt.LblPlayerName);
                }

                ImgDice.Source = ImageHandler.GetImage(Images.dice0big, ImageHandler.ImageType.Dices);
                Globals.WhosTurn = 1;
            });
        }

        /// <summary>
        /// Rebuilds the board from Globals.PreviousMap, with players at their stored coordinates,
        /// and empties the used-question lists of both quiz minigames. Unlike StartGame it does not
        /// move players to the start row or record path history. If the rebuild fails, it clears
        /// the players, sets Exited and hides all pages.
        /// </summary>
        public void RestoreGame()
        {
            try
            {
                Globals.Exited = false;
                TrueOrFalse.CachedUsedQuestions = new List<int>();
                Knowledge.CachedUsedQuestions = new List<int>();

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        m_DiceInProgress = false;

                        //GRAP FROM CACHED VARIABLES
                        m_Map = Globals.PreviousMap;

                        ConstructMap();
                        //Position player start here:
                        RenderGameObjects();

                        int playerIndex = 1;
                        foreach (var player in Globals.Players)
                        {
                            ++playerIndex;

                            Image bkg = new Image { Source = ImageHandler.GetImage(player.AvatarIndex.ToString(), ImageHandler.ImageType.Avatars), Aspect = Aspect.AspectFit, BackgroundColor = Color.White, Opacity = 0.7, ClassId = "BKG" + player.Index.ToString(), StyleId = "BKG" + player.Name };
                            m_TiledMap.MapTiles.Add(new MapData.Tile()
                            {
                                TileImage = new Image { Source = ImageHandler.GetImage(player.AvatarIndex.ToString(), ImageHandler.ImageType.Avatars), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, ClassId = player.Index.ToString(), StyleId = player.Name },
                                TileImage1 = new Image { Source = ImageHandler.GetImage(player.AvatarIndex.ToString() + "_walk1", ImageHandler.ImageType.Avatars), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, ClassId = player.Index.ToString(), StyleId = player.Name, Opacity = 0 },
                                TileImage2 = new Image { Source = ImageHandler.GetImage(player.AvatarIndex.ToString() + "_walk2", ImageHandler.ImageType.Avatars), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, ClassId = player.Index.ToString(), StyleId = player.Name, Opacity = 0 },
                                m_X = player.X,
                                m_Y = player.Y,
                                m_Width = 1,
                                m_Height = 1,
                                IsPlayer = true,
                                Index = player.Index,
                                LblPlayerName = new Label() { Text = player.Name, FontSize = CFont.GetFontSize(CFont.F_Size.Items), FontAttributes = FontAttributes.Bold, TextColor = Color.White },
                                LblPlayerNameBack = new Label() { Text = player.Name, FontSize = CFont.GetFontSize(CFont.F_Size.Items), FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                            });
                        }

                        foreach (var mt in m_TiledMap.MapTiles.Where(x => x.IsPlayer))
                        {
                            if (mt.TileImage != null)
                                PlayGround.Children.Add(mt.TileImage);

                            if (mt.TileImage1 != null)
                                PlayGround.Children.Add(mt.TileImage1);

                            if (mt.TileImage2 != null)
                                PlayGround.Children.Add(mt.TileImage2);
                        }

                        foreach (var mt in m_TiledMap.MapTiles.Where(x => x.IsPlayer))
                        {
                            PlayGround.Children.Add(mt.LblPlayerNameBack);
                            PlayGround.Children.Add(mt.LblPlayerName);
                        }

                        ImgDice.Source = ImageHandler.GetImage(Images.dice0big, ImageHandler.ImageType.Dices);
                        Globals.WhosTurn = 1;

                    }
                    catch (Exception e1)
                    {
                        Globals.Log("GameScreen.RestoreGame() " + e1);

                        try
                        {
                            //Go Home
                            Globals.Players = new List<Player>();
                            Globals.Exited = true;
                            PageHandler.HideAll();
                        }
                        catch (Exception e2)
                        {
                            Globals.Log("GameScreen.RestoreGame() outer " + e2);
                        }
                    }

                });
            }
            catch (Exception e)
            {
                Globals.Log("GameScreen.RestoreGame() all outer " + e);
            }
        }

        /// <summary>
        /// The hardware back button opens the exit flow instead of leaving the page; returning true
        /// marks the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Globals.StartExitPage();
            return true;
        }

        /// <summary>
        /// Subscribes to the minigame events once per hook cycle, and on every appearance refreshes
        /// the header name and plays the background music.
        /// </summary>
        protected override void OnAppearing()
        {

            //Only hook events when on the game page
            if (!m_IsHooked)
            {
                m_IsHooked = true;
                // Removing each handler before adding it leaves exactly one subscription even if a
                // handler was already attached.
                MinigameHandler.ResetDiceEvent -= ResetDice;
                MinigameHandler.MiniGameWon -= WonMiniGame;
                AssignDrinks.MiniGameWon -= WonMiniGame;
                MinigameHandler.MiniGameLost -= LostMiniGame;
                MinigameHandler.FinishedUnhookEvent -= FinishedUnhook;

                MinigameHandler.ResetDiceEvent += ResetDice;
                MinigameHandler.MiniGameWon += WonMiniGame;
                AssignDrinks.MiniGameWon += WonMiniGame;
                MinigameHandler.MiniGameLost += LostMiniGame;
                MinigameHandler.FinishedUnhookEvent += FinishedUnhook;
            }

            LblDiceHeaderName.Text = MinigameHandler.CurrentPlayer.Name;

            Sound.PlaySound(SoundsMP3.bkg_main);
        }

        /// <summary>
        /// Removes all five subscriptions, including this handler itself, and clears m_IsHooked so
        /// the next OnAppearing subscribes again.
        /// </summary>
        private void FinishedUnhook(object sender, EventArgs e)
        {
            m_IsHooked = false;

            MinigameHandler.ResetDiceEvent -= ResetDice;
            MinigameHandler.MiniGameWon -= WonMiniGame;
            AssignDrinks.MiniGameWon -= WonMiniGame;
            MinigameHandler.MiniGameLost -= LostMiniGame;
            MinigameHandler.FinishedUnhookEvent -= FinishedUnhook;
        }

        //Reset the dice
        private void ResetDice(object sender, EventArgs e)
        {
            // A reset within 3 seconds of the previous one still runs in full; this block only
            // reads SkipTurnPage.SkippedTurn.
            if (m_LastResetDice.AddSeconds(3) > DateTime.Now)
            {
                try
                {
                    if (SkipTurnPage.SkippedTurn) { }
                }
                catch (Exception e1)
                {
                    Globals.Log("ResetDice() Ex: " + e1.ToString());
                }
            }

            try
            {
                // Builds the diagnostic text; any failure, for instance from WhatTile, is
                // swallowed so the reset continues.
                m_LastResetText = "Previous Reset was at " + DateTime.Now.ToString() + " Tile: " + MinigameHandler.WhatTile().TileType.ToString() + " Player Count: " + Globals.Players.Count + " PreviousPage: " + PageHandler.PreviousPage + " IsTesting: " + Globals.IsTesting;
            }
            catch
            { }

            SkipTurnPage.SkippedTurn = false;

            m_LastResetDice = DateTime.Now;

            // Restores the blank dice, prompt text, overlay, buttons and current player's name on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ImgDice.Source = ImageHandler.GetImage(Images.dice0big, ImageHandler.ImageType.Dices);
                LblDiceRolling.TextColor = Color.FromHex("#41260e");
                LblDiceRolling.Text = "Tap the Dice to Roll!";
                HandleDiceVisibility(true);

                PnlButtons.IsVisible = true;

                LblDiceHeaderName.Text = MinigameHandler.CurrentPlayer.Name;
            });


            // This is set outside the main-thread block and may run before the overlay reappears;
            // a roll still cannot start until ImgDice.IsVisible becomes true inside that block.
            m_DiceInProgress = false;

            // A non-zero PreviousAssignedDrinks opens the waiting page on top of the restored
            // dice.
            if (MinigameHandler.PreviousAssignedDrinks != 0)
                PageHandler.ShowPage(new WaitingPage());

            ShareHandler.AskToUnlockAll(this);
        }

        /// <summary>
        /// Snaps the current player's avatar frames and labels to the player's grid cell without
        /// animation. state records the last step reached, so the log shows where it failed. For
        /// example, State: 2 means no player tile matched the Index, so tile was null.
        /// </summary>
        private void UpdatePlayerPosition(Dir direction)
        {
            int state = 0;
            try
            {
                var player = MinigameHandler.CurrentPlayer;
                state = 1;
                var tile = m_TiledMap.MapTiles.Where(x => x.Index == player.Index && x.IsPlayer).FirstOrDefault();
                state = 2;
                tile.m_X = player.X;
                tile.m_Y = player.Y;
                state = 3;
                tile.TileImage.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, tile.m_Y * m_TiledMap.TileSize, 0, 0);
                state = 4;
                tile.TileImage1.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, tile.m_Y * m_TiledMap.TileSize, 0, 0);
                state = 5;
                tile.TileImage2.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, tile.m_Y * m_TiledMap.TileSize, 0, 0);

                state = 6;
                tile.LblPlayerName.Margin = new Thickness(tile.m_X * m_TiledMap.TileSize, (tile.m_Y - labelOffset) * m_TiledMap.TileSize, 0, 0);
                state = 7;
                tile.LblPlayerNameBack.Margin = new Thickness((tile.m_X * m_TiledMap.TileSize) - labelOffsetBack, ((tile.m_Y - labelOffset) * m_TiledMap.TileSize) - labelOffsetBack, 0, 0);
            }
            catch (Exception e1)
            {
                Globals.Log("GameScreen.UpdatePlayerPosition() State: " + state + " Ex: " + e1);
            }
        }

        /// <summary>
        /// labelOffset is a fraction of a cell, the distance the name sits above the avatar;
        /// labelOffsetBack is in pixels, the up-left shift of the black back label.
        /// </summary>
        double labelOffset = 0.3;
        double labelOffsetBack = 2;
    }
}
