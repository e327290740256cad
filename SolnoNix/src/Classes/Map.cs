/*
 * Builds a random board for the game: a single path of grid tiles that never touches itself, with
 * each tile given a type and a tile image. The constructor runs the generator, which starts at
 * column 0 on a random row and walks one cell at a time, restarting whenever it gets stuck before
 * the path is long enough. Each new cell's type comes from GetRandomTile, which favours Random
 * tiles and skips mini games switched off in MinigameHandler.GameStatuses. CanMove later asks
 * whether a player's neighbouring cell is part of the path. The static StartY and TravelRoute are
 * overwritten each time a Map is built, so they always describe the most recently built board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SolnoNix.Classes
{
    public class Map
    {
        /// <summary>
        /// Declaration order fixes the integer values that GetRandomTile rolls: Start is 0, Random
        /// is 1, DrawCard through Timing are 2 to 19, then AssignDrinks 20, Finish 21 and None 22.
        /// </summary>
        public enum ETileType
        {
            Start,
            Random,
            DrawCard,
            JumpAcross,
            TrueOrFalse,
            Flags,
            Runner,
            Chest,
            Airplane,
            Pong,
            Arrows,
            Obstacles,
            Moles,
            Math,
            Remember,
            Fortune,
            Knowledge,
            Gatherer,
            SlingShot,
            Timing,
            AssignDrinks,
            Finish,
            None
        }

        /// <summary>
        /// North and South move along Y (North is Y - 1), East and West move along X (East is X +
        /// 1), in both CanMove and the generator.
        /// </summary>
        public enum Direction
        {
            North,
            East,
            South,
            West,
            None
        }

        public enum MapType
        {
            Normal,
            Chess,
            ChessFinish
        }
        /// <summary>
        /// One path cell: its grid column X, row Y, what happens on it, and the image resource name
        /// without folder or extension.
        /// </summary>
        public class MapTile
        {
            public int X;
            public int Y;
            public ETileType TileType;
            public string BackgroundImage = "tile";
        }

        /// <summary>
        /// Row of the Start tile, re-rolled by every map generation and shared across all Map
        /// instances.
        /// </summary>
        public static int StartY = 0;
        public static int X_BORDER_MAX = 12;
        public static int Y_BORDER_MAX = 6;
        /// <summary>
        /// Exact number of tiles in a finished path, Start and Finish included.
        /// </summary>
        public static int MAP_SIZE = 40;
        public static MapType MAP_TYPE = MapType.Normal; 
        /// <summary>
        /// Upper bound passed to the tile roll; with the enum order above it reaches Timing (19).
        /// </summary>
        public static int TILE_COUNT = 19;
		/// <summary>
		/// GetRandomTile rejects any roll of MINI_GAMES + 2 (21) or more.
		/// </summary>
		public static int MINI_GAMES = 19;

        /// <summary>
        /// Left unassigned, so both lower borders are 0 and all tiles have X and Y of at least 0.
        /// </summary>
        public int X_BORDER_MIN;
        public int Y_BORDER_MIN;
        /// <summary>
        /// Tiles in the order they were laid, Start first and Finish last; the generator reads the
        /// last entry to extend the path.
        /// </summary>
        public List<MapTile> MapFile = new List<MapTile>();
        /// <summary>
        /// Set to the very list object held in MapFile, so changes through either field show in
        /// both.
        /// </summary>
        public List<MapTile> MapPlayGround;
        /// <summary>
        /// Holds the same tile objects as MapFile in the same order, but as a static it is shared
        /// with code that has no Map instance.
        /// </summary>
        public static List<MapTile> TravelRoute;
        
        /// <summary>
        /// Every map type currently produces the same kind of path, and generation finishes inside
        /// the constructor.
        /// </summary>
        public Map()
        {
            switch (MAP_TYPE)
            {
                case MapType.Normal:
                    MapPlayGround = GenerateNormalMap();
                    break;
                case MapType.Chess:
                    MapPlayGround = GenerateNormalMap();
                    break;
                case MapType.ChessFinish:
                    MapPlayGround = GenerateNormalMap();
                    break;
            }
        }
		
		/// <summary>
		/// True when the cell one step in the given direction from the player holds a path tile.
		/// Because the path never touches itself, from any tile at most two neighbours pass, the
		/// previous and the next tile (only one at Start and Finish). None always gives false.
		/// </summary>
		public bool CanMove(Direction dir, Player plyr)
        {
            switch (dir)
            {
                case Direction.North:
                        if (MapFile.Where(t => t.X == plyr.X && t.Y == (plyr.Y - 1)).FirstOrDefault() != null)
                            return true;
                    break;
                case Direction.East:
                        if (MapFile.Where(t => t.X == (plyr.X + 1) && t.Y == plyr.Y).FirstOrDefault() != null)
                            return true;
                    break;
                case Direction.South:
                        if (MapFile.Where(t => t.X == plyr.X && t.Y == (plyr.Y + 1)).FirstOrDefault() != null)
                            return true;
                    break;
                case Direction.West:
                        if (MapFile.Where(t => t.X == (plyr.X - 1) && t.Y == plyr.Y).FirstOrDefault() != null)
                            return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Retries whole random walks until one reaches MAP_SIZE tiles, then lays the tiles out on
        /// a Xamarin.Forms Grid and returns MapFile.
        /// </summary>
        private List<MapTile> GenerateNormalMap()
        {
            bool mapFinished = false;
            while (!mapFinished)
            {
                // Each attempt starts from scratch, so a failed walk leaves nothing behind in
                // either list.
                TravelRoute = new List<MapTile>();
                MapFile.Clear();
                Map.StartY = Globals.RandomNumber(Y_BORDER_MIN, Y_BORDER_MAX);
                MapTile Start = new MapTile() { X = 0, Y = StartY, TileType = ETileType.Start, BackgroundImage = "tile_start"};
                MapFile.Add(Start);
                TravelRoute.Add(Start);

                // Counts loop passes; on pass k the path already holds k tiles, so the walk ends
                // on pass MAP_SIZE with exactly MAP_SIZE tiles.
                int pathCount = 0;
                while (true)
                {
                    List<Direction> AvailableDirections = new List<Direction>();
                    MapTile LastMapTile = MapFile.Last();

                    pathCount++;
                    // A step is allowed only if the target cell lies inside the borders and is
                    // empty, and so are the target's three other neighbours. Going West from (5,3)
                    // needs (4,3), (4,4), (4,2) and (3,3) all free, so the new tile touches only
                    // the tile it came from and the path never runs alongside itself. The three
                    // checks after this apply the same rule to East, North and South.
                    if (LastMapTile.X - 1 >= X_BORDER_MIN && MapFile.Where(t => t.X == (LastMapTile.X - 1) && t.Y == (LastMapTile.Y + 0)).FirstOrDefault() == null && MapFile.Where(t => t.X == (LastMapTile.X - 1) && t.Y == (LastMapTile.Y + 1)).FirstOrDefault() == null && MapFile.Where(t => t.X == (LastMapTile.X - 1) && t.Y == (LastMapTile.Y - 1)).FirstOrDefault() == null && MapFile.Where(t => t.X == (LastMapTile.X - 2) && t.Y == (LastMapTile.Y)).FirstOrDefault() == null)
                    {
                        AvailableDirections.Add(Direction.West);
                    }
                    if (LastMapTile.X + 1 <= X_BORDER_MAX && MapFile.Where(t => t.X == (LastMapTile.X + 1) && t.Y == (LastMapTile.Y + 0)).FirstOrDefault() == null && MapFile.Where(t => t.X == (LastMapTile.X + 1) && t.Y == (LastMapTile.Y + 1)).FirstOrDefault() == null && MapFile.Where(t => t.X == (LastMapTile.X + 1) && t.Y == (LastMapTile.Y - 1)).FirstOrDefault() == null && MapFile.Where(t => t.X == (LastMapTile.X + 2) && t.Y == (LastMapTile.Y)).FirstOrDefault() == null)
                    {
                        AvailableDirections.Add(Direction.East);
                    }
                    if (LastMapTile.Y - 1 >= Y_BORDER_MIN && MapFile.Where(t => t.Y == (LastMapTile.Y - 1) && t.X == (LastMapTile.X + 0)).FirstOrDefault() == null && MapFile.Where(t => t.Y == (LastMapTile.Y - 1) && t.X == (LastMapTile.X + 1)).FirstOrDefault() == null && MapFile.Where(t => t.Y == (LastMapTile.Y - 1) && t.X == (LastMapTile.X - 1)).FirstOrDefault() == null && MapFile.Where(t => t.Y == (LastMapTile.Y - 2) && t.X == (LastMapTile.X + 0)).FirstOrDefault() == null)
                    {
                        AvailableDirections.Add(Direction.North);
                    }
                    if (LastMapTile.Y + 1 <= Y_BORDER_MAX && MapFile.Where(t => t.Y == (LastMapTile.Y + 1) && t.X == (LastMapTile.X + 0)).FirstOrDefault() == null && MapFile.Where(t => t.Y == (LastMapTile.Y + 1) && t.X == (LastMapTile.X + 1)).FirstOrDefault() == null && MapFile.Where(t => t.Y == (LastMapTile.Y + 1) && t.X == (LastMapTile.X - 1)).FirstOrDefault() == null && MapFile.Where(t => t.Y == (LastMapTile.Y + 2) && t.X == (LastMapTile.X + 0)).FirstOrDefault() == null)
                    {
                        AvailableDirections.Add(Direction.South);
                    }

                    // With no free direction before the path is long enough, only the inner loop
                    // is left; mapFinished is still false, so the outer loop throws the walk away
                    // and begins again. Once pathCount reaches MAP_SIZE the last tile laid becomes
                    // the Finish.
                    if (AvailableDirections.Count == 0 && pathCount < MAP_SIZE)
                    {
                        break;
                    }
                    else if (AvailableDirections.Count == 0 || pathCount >= MAP_SIZE)
                    {
                        // This replaces the random type and image given to that tile when it was
                        // added.
                        MapFile.Last().BackgroundImage = "tile_finish";
                        MapFile.Last().TileType = SolnoNix.Classes.Map.ETileType.Finish;
                        mapFinished = true;
                        break;
                    }

                    // Direction is picked at random from the allowed ones, in the order West,
                    // East, North, South in which they were collected.
                    var MapDir = AvailableDirections[Globals.RandomNumber(0, AvailableDirections.Count - 1)];
                    // Rolled on every step before the move, so each tile except Start and Finish
                    // keeps the type drawn for it.
                    var RandomTile = GetRandomTile();

                    switch (MapDir)
                    {
                        case Direction.North:
                            MapTile newMapTileN = (new MapTile() { X = LastMapTile.X, Y = LastMapTile.Y - 1, TileType = RandomTile.TileType, BackgroundImage = RandomTile.BackgroundImage });
                            MapFile.Add(newMapTileN);
                            TravelRoute.Add(newMapTileN);
                            break;
                        case Direction.East:
                            MapTile newMapTileE = (new MapTile() { X = LastMapTile.X + 1, Y = LastMapTile.Y, TileType = RandomTile.TileType, BackgroundImage = RandomTile.BackgroundImage });
                            MapFile.Add(newMapTileE);
                            TravelRoute.Add(newMapTileE);
                            break;
                        case Direction.South:
                            MapTile newMapTileS = (new MapTile() { X = LastMapTile.X, Y = LastMapTile.Y + 1, TileType = RandomTile.TileType, BackgroundImage = RandomTile.BackgroundImage });
                            MapFile.Add(newMapTileS);
                            TravelRoute.Add(newMapTileS);
                            break;
                        case Direction.West:
                            MapTile newMapTileW = (new MapTile() { X = LastMapTile.X - 1, Y = LastMapTile.Y, TileType = RandomTile.TileType, BackgroundImage = RandomTile.BackgroundImage });
                            MapFile.Add(newMapTileW);
                            TravelRoute.Add(newMapTileW);
                            break;
                    }
                }
            }

            // Start is at X 0 and the lower borders are 0, so columns and rows 0 to max cover
            // every tile.
            int maxX = MapFile.Max(m => m.X);
            int maxY = MapFile.Max(m => m.Y);

            // One equal star-sized column and row per grid cell; each tile image is placed in the
            // cell at its own X and Y.
            Grid grid = new Grid();

			for (int cols = 0; cols <= maxX; cols++)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			}
			for (int rows = 0; rows <= maxY; rows++)
			{
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }

            // Android keeps whatever MapTileOpacity already holds; other platforms set it to 0.8
            // before the images read it.
            if (Device.RuntimePlatform != Device.Android)
                Globals.MapTileOpacity = 0.8;

			foreach (var mapTile in MapFile)
			{
				// Loads an embedded resource from the App assembly, for example BackgroundImage
				// "tile_math" gives SolnoNix.Resources.Tiles.tile_math.png.
				Image img = new Image()
				{
					Source = ImageSource.FromResource("SolnoNix.Resources.Tiles." + mapTile.BackgroundImage + ".png", typeof(App)),
					Aspect = Aspect.Fill,
					Opacity = Globals.MapTileOpacity,
                    
				};
				if (img.Source == null)
					Globals.Log("Source was empty after setting it.");
				grid.Children.Add(img, mapTile.X, mapTile.Y);
			}

            // Returns the MapFile field itself, so the constructor's MapPlayGround ends up as that
            // same list.
            return MapFile;
        }
        
        /// <summary>
        /// Draws tile types until one passes every filter. Each continue restarts the whole draw,
        /// including the Random reweighting, so filters compound. The returned tile carries only
        /// TileType and BackgroundImage; the caller supplies X and Y.
        /// </summary>
        private MapTile GetRandomTile()
        {
            MapTile mapTile = new MapTile();
            int RandomVal = 0;

            while (true)
            {
                RandomVal = Globals.RandomNumber(1, TILE_COUNT);
                // A mini game roll is turned into Random when the second roll is 1, 2 or 3, so
                // Random tiles come up far more often than any single mini game.
                if (RandomVal != (int)ETileType.Random)
                {
                    int RandLessOften = Globals.RandomNumber(1, 5);
                    if (RandLessOften == 1 || RandLessOften == 2 || RandLessOften == 3)
                        RandomVal = (int)ETileType.Random;
                }

                // Only values 1 to 20 get through; 0 (Start) and 21 or more are logged and
                // redrawn.
                if (RandomVal <= (int)ETileType.Start || RandomVal >= MINI_GAMES + 2)
                {
                    Globals.Log("GetRandomTile() Found tile outside range: " + RandomVal);
                    continue;
                }

                try
                {
                    // Only mini game values are checked against GameStatuses, by comparing enum
                    // names as strings; a game marked not Enabled forces a redraw. If the lookup
                    // throws, the error is logged and the drawn value is still used.
                    if (RandomVal > (int)ETileType.Random)
                    {
                        if (!MinigameHandler.GameStatuses.Where(x => x.TileType.ToString() == ((ETileType)RandomVal).ToString()).FirstOrDefault().Enabled)
                        {
                            continue;
                        }
                    }
                }
                catch (Exception e)
                {
                    Globals.Log("GetRandomTile() Ex: " + e.ToString());
                }

                // Several cases redraw on a further roll, such as a 1 from RandomNumber(1, 4) for
                // DrawCard. A higher upper bound makes that tile rejected less often, thinning
                // some types more than others. Cases without a roll are always accepted.
                switch (RandomVal)
                {
                    case (int)ETileType.Random: // Random
                        mapTile.BackgroundImage = "random";
                        mapTile.TileType = ETileType.Random;
                        break;
                    case (int)ETileType.DrawCard: // Draw a Card Tile
                        if (Globals.RandomNumber(1, 4) == 1)
                        {
                            continue;
                        }
                        mapTile.BackgroundImage = "tile_chance";
                        mapTile.TileType = ETileType.DrawCard;
                        break;
                    case (int)ETileType.JumpAcross: // Jump Across Tile
                        if (Globals.RandomNumber(1, 2) == 1)
                        {
                            continue;
                        }
                        mapTile.BackgroundImage = "tile_jumpacross";
                        mapTile.TileType = ETileType.JumpAcross;
                        break;
                    case (int)ETileType.TrueOrFalse: // True/False Tile
                        mapTile.BackgroundImage = "tile_trueorfalse";
                        mapTile.TileType = ETileType.TrueOrFalse;
                        break;
                    case (int)ETileType.Flags: // Flags Tile
                        mapTile.BackgroundImage = "tile_flags";
                        mapTile.TileType = ETileType.Flags;
                        break;
                    case (int)ETileType.Runner: // Runner Tile
                        if (Globals.RandomNumber(1, 5) == 1)
                        {
                            continue;
                        }
                        mapTile.BackgroundImage = "tile_runner";
                        mapTile.TileType = ETileType.Runner;
                        break;
                    case (int)ETileType.Chest: // Chest Tile
                        if (Globals.RandomNumber(1, 3) == 1)
                        {
                            continue;
                        }
                        mapTile.BackgroundImage = "tile_chest";
                        mapTile.TileType = ETileType.Chest;
                        break;
                    case (int)ETileType.Airplane: // Airplane Tile
                        if (Globals.RandomNumber(1, 4) == 1)
                        {
                            continue;
                        }
                        // The Airplane tile uses the image named tile_choper.
                        mapTile.BackgroundImage = "tile_choper";
                        mapTile.TileType = ETileType.Airplane;
                        break;
                    case (int)ETileType.Pong: // Pong Tile
                        if (Globals.RandomNumber(1, 3) == 1)
                        {
                            continue;
                        }
                        mapTile.BackgroundImage = "tile_pong";
                        mapTile.TileType = ETileType.Pong;
                        break;
                    case (int)ETileType.Arrows: // Arrow Tile
                        if (Globals.RandomNumber(1, 2) == 1)
                        {
                            continue;
                        }
                        // Arrows tiles use the image named tile_space.
                        mapTile.BackgroundImage = "tile_space";
                        mapTile.TileType = ETileType.Arrows;
                        break;
                    case (int)ETileType.Obstacles: // Endless Runner Tile
                        if (Globals.RandomNumber(1, 3) == 1)
                        {
                            continue;
                        }
                        mapTile.BackgroundImage = "tile_obstacles";
                        mapTile.TileType = ETileType.Obstacles;
                        break;
                    case (int)ETileType.Moles: // Moles Tile
                        // This test is inverted compared with the other cases: Moles is kept only
                        // when the roll is 1 and redrawn otherwise, so it is the rarest tile.
                        if (Globals.RandomNumber(1, 6) != 1)
                        {
                            continue;
                        }
                        mapTile.BackgroundImage = "tile_mole";
                        mapTile.TileType = ETileType.Moles;
                        break;
                    case (int)ETileType.Math: // Math Tile
						mapTile.BackgroundImage = "tile_math";
						mapTile.TileType = ETileType.Math;
						break;
                    case (int)ETileType.Remember: // Remember Tile
                        if (Globals.RandomNumber(1, 5) == 1)
                        {
                            continue;
                        }
                        mapTile.BackgroundImage = "tile_remember";
                        mapTile.TileType = ETileType.Remember;
                        break;
                    case (int)ETileType.Fortune: // Fortune Tile
                        if (Globals.RandomNumber(1, 4) == 1)
                        {
                            continue;
                        }
                        mapTile.BackgroundImage = "tile_fortune";
                        mapTile.TileType = ETileType.Fortune;
                        break;
                    case (int)ETileType.Knowledge: // Knowledge Tile
						mapTile.BackgroundImage = "tile_knowledge";
						mapTile.TileType = ETileType.Knowledge;
						break;
                    case (int)ETileType.Gatherer: // Gatherer Tile
						mapTile.BackgroundImage = "tile_gatherer";
						mapTile.TileType = ETileType.Gatherer;
						break;
					case (int)ETileType.SlingShot: // SlingShot Tile
						mapTile.BackgroundImage = "tile_slingshot";
                        mapTile.TileType = ETileType.SlingShot;
                        break;
					case (int)ETileType.Timing: // Timing Tile
						mapTile.BackgroundImage = "tile_timing";
						mapTile.TileType = ETileType.Timing;
						break;
                    default:
                        break;
                }

                return mapTile;
            }
        }
    }
}
