/*
 * Runs the board game's turn flow. HandleTileAction reads the tile under the current player and
 * opens the matching mini-game page, or draws a random enabled one. The mini-game pages later
 * report back through RaiseMiniGameWon or RaiseMiniGameLost, which update the current player's
 * wins, losses and drinks. They then show the finish or assign-drinks page, or raise an event for
 * listeners. All state is static and shared: m_Map is set by HandleTileAction and read by
 * WhatTile, m_IsLastTile carries a Finish tile into the next result, and GameStatuses, rebuilt by
 * LoadGames from saved application properties, decides which games can open; with an empty status
 * list no random game is open and the turn just passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SolnoNix.MiniGames;
using SolnoNix.Pages;
using Xamarin.Forms.Xaml;

namespace SolnoNix.Classes
{
    internal class MinigameHandler
    {
        /// <summary>
        /// Board last passed to HandleTileAction; WhatTile reads it, and until it is set WhatTile
        /// returns null.
        /// </summary>
        private static Map               m_Map;
        /// <summary>
        /// Set when the current player lands on the Finish tile, so the next win ends the whole
        /// game rather than one round; a loss or an empty game pool clears it.
        /// </summary>
        private static Boolean           m_IsLastTile = false;
        /// <summary>
        /// When true, a win may open the assign-drinks page instead of raising MiniGameWon.
        /// </summary>
        public static  Boolean           WonWithAssign = true;
        /// <summary>
        /// One entry per game added by LoadGames, in the order of its AddGame calls; lookups match
        /// on TileType and take the first hit.
        /// </summary>
        public static  List<GameStatus>  GameStatuses = new List<GameStatus>();

        /// <summary>
        /// Picks the drink ranges used by SetupWinnerDrinks and SetupLooserDrinks.
        /// </summary>
        public enum      Difficulty             { Easy, Normal, Hard }
        /// <summary>
        /// One-shot flag read by RaiseMiniGameLost: when set, the loss adds no drinks, and the flag
        /// is cleared either way.
        /// </summary>
        public static   Boolean                 DrinksAlreadyAdded = false;
        public static   int                     PreviousAssignedDrinks = 0;
        public static   Player                  PreviousAssignedPlayer;
        /// <summary>
        /// Saved state for one game type; a new instance starts enabled and purchased, and AddGame
        /// overwrites both from stored properties.
        /// </summary>
        public          class GameStatus        { public Map.ETileType TileType;
                                                  public Boolean       Enabled = true;
                                                  public int           Highscore;
                                                  public Boolean       Purchased = true; }
        /// <summary>
        /// Raised with a null sender by FinishUnhooking, which a win on the Finish tile calls
        /// before showing the finished page.
        /// </summary>
        public static event EventHandler        FinishedUnhookEvent;
        /// <summary>
        /// Raised with a null sender only when a win neither ends the game nor opens the
        /// assign-drinks page.
        /// </summary>
        public static event EventHandler        MiniGameWon;
        public static event EventHandler        MiniGameLost;
        /// <summary>
        /// Raised by NextTurn after the turn index has moved on.
        /// </summary>
        public static event EventHandler        ResetDiceEvent;

        /// <summary>
        /// Test runs return before any player is touched.
        /// </summary>
        public static void RaiseMiniGameWon()
        {
            if (Globals.IsTesting)
                return;

            // CurrentPlayer is looked up anew on every use and is null when no player's Index
            // equals WhosTurn.
            CurrentPlayer.Wins++;
            // A win on the Finish tile ends the game here, so the tile is not recorded, no drinks
            // are assigned and MiniGameWon is not raised.
            if (m_IsLastTile)
            {
                m_IsLastTile = false;
                // Listeners are told to unhook before the finished page replaces the current one.
                FinishUnhooking();

                //Log the analytcis
                try { DatabaseHandler.SendFinished(Globals.Players.Count().ToString()); } catch { }

                //Add a finishing event to app analytics
                try { Sound.LogCustomEvent(Sound.CustomAppEvent.FinishedGame); } catch { }
                
                PageHandler.ShowPage(new GameFinished());
                return;
            }

            m_IsLastTile = false;
            try
            {
                // Records the name of the tile the player stands on; a failed lookup is ignored so
                // the win still reaches the drinks step.
                Map.MapTile tile = WhatTile();
                if (tile != null)
                    CurrentPlayer.GamesFinished.Add(tile.TileType.ToString());
            }
            catch { }

            //Show the assign drinks tile
            try
            {
                // Matches the AssignDrinks status by name, and the nested if below is this if's
                // body: the page opens only when that game is enabled, WonWithAssign is set and
                // there are at least two players.
                if (GameStatuses.Where(x => x.TileType.ToString() == Map.ETileType.AssignDrinks.ToString()).FirstOrDefault().Enabled)
                if (WonWithAssign && Globals.Players.Count > 1)
                {
                    PageHandler.ShowPage(new AssignDrinks());
                    return;
                }
            }
            catch (Exception ex)
            {
                // If the lookup throws, for example when there is no AssignDrinks status and
                // FirstOrDefault yields null, the branch below opens the page on WonWithAssign
                // alone, without the enabled or player-count checks.
                Globals.Log("RaiseMiniGameWon() Ex: " + ex);
                if (WonWithAssign)
                {
                    PageHandler.ShowPage(new AssignDrinks());
                    return;
                }
            }

            // Reached only when no page was shown above.
            if (MiniGameWon != null)
                MiniGameWon(null, new EventArgs());
        }

        /// <summary>
        /// NextTurn keeps WhosTurn between 1 and the player count, so a player is found only if
        /// some Index lies in that range and equals it.
        /// </summary>
        public static Player CurrentPlayer
        {
            get{ return Globals.Players.Where(x => x.Index == Globals.WhosTurn).FirstOrDefault(); }
        }

        /// <summary>
        /// Same test-run guard as RaiseMiniGameWon.
        /// </summary>
        public static void RaiseMiniGameLost()
        {
            if (Globals.IsTesting)
                return;

            //Add to lose count
            CurrentPlayer.Losses++;
            
            // A loss on the Finish tile drops the flag, so the player has to land on Finish again
            // and win there to end the game.
            m_IsLastTile = false;

            // The loser is charged Globals.GetDrinks() unless DrinksAlreadyAdded was set;
            // resetting it afterwards makes the flag cover this one loss only.
            if (!DrinksAlreadyAdded)
                CurrentPlayer.TotalDrinks += Globals.GetDrinks();
            DrinksAlreadyAdded = false;

            //Raise an even of a mini game being lost
            if (MiniGameLost != null)
                    MiniGameLost(null, new EventArgs());
        }

        /// <summary>
        /// Stores a winner's drink count through Globals.SetDrinks: Normal is always exactly 2,
        /// while Easy and Hard draw from Globals.RandomNumber with the bounds 0 and 1 or 3 and 4.
        /// </summary>
        public static void SetupWinnerDrinks(Difficulty diff)
        {
            switch (diff)
            {
                case Difficulty.Easy: 
                    Globals.SetDrinks(Globals.RandomNumber(0, 1)); break;
                case Difficulty.Normal: 
                    Globals.SetDrinks(2); break;
                case Difficulty.Hard: 
                    Globals.SetDrinks(Globals.RandomNumber(3, 4)); break;
                // Reached only by a Difficulty cast from an int outside the three named members;
                // it falls back to the Easy bounds.
                default: 
                    Globals.SetDrinks(Globals.RandomNumber(0, 1)); break;
            }
        }

        /// <summary>
        /// Same shape as SetupWinnerDrinks with the loser's bounds, and here Normal is also random,
        /// between the bounds 1 and 2.
        /// </summary>
        public static void SetupLooserDrinks(Difficulty diff)
        {
            switch (diff)
            {
                case Difficulty.Easy: 
                    Globals.SetDrinks(Globals.RandomNumber(0, 1)); break;
                case Difficulty.Normal: 
                    Globals.SetDrinks(Globals.RandomNumber(1, 2)); break;
                case Difficulty.Hard: 
                    Globals.SetDrinks(Globals.RandomNumber(1, 3)); break;
                default: 
                    Globals.SetDrinks(Globals.RandomNumber(0, 1)); break;
            }
        }

        /// <summary>
        /// Only raises the event; it sets no state of its own.
        /// </summary>
        public static void FinishUnhooking()
        {
            if (FinishedUnhookEvent != null)
                FinishedUnhookEvent(null, new EventArgs());
        }

        /// <summary>
        /// Entry point after a move: stores the map for WhatTile, then opens the page for the tile
        /// under the current player.
        /// </summary>
        public static void HandleTileAction(Map map)
        {
            m_Map = map;
            
            Map.MapTile tile = WhatTile();

            // A player on no tile, or a failed lookup, is treated like a Random tile.
            if (tile == null)
            { MiniGamesInRandomTile(); return; }

            switch (tile.TileType)
            {
                // Start and Random run at once on the calling thread; the other cases queue their
                // work with Device.BeginInvokeOnMainThread, so their page appears after this
                // method returns.
                case Map.ETileType.Start: NextTurn(); break;
                case Map.ETileType.Random: MiniGamesInRandomTile(); break;
                case Map.ETileType.DrawCard:        Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new DrawCard()); }); break;
                case Map.ETileType.Arrows:          Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Arrows());    }); break;
                case Map.ETileType.Obstacles:       Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Obstacles()); }); break;
                case Map.ETileType.Moles:           Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Moles());     }); break;
                case Map.ETileType.JumpAcross:      Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new JumpAcross());}); break;
                case Map.ETileType.TrueOrFalse:     Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new TrueOrFalse());}); break;
                case Map.ETileType.Flags:           Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Flags());     }); break;
                case Map.ETileType.Runner:          Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Runner());    }); break;
                // The Airplane tile type opens the Hovercraft page, here and in the random draw.
                case Map.ETileType.Airplane:        Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Hovercraft());   }); break;
                case Map.ETileType.Pong:            Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Pong());      }); break;
                case Map.ETileType.Chest:           Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Chest());     }); break;
                // The flag is set inside the queued action before the random game is drawn, so it
                // is already true when that game reports its result.
                case Map.ETileType.Finish:          Device.BeginInvokeOnMainThread(() => { m_IsLastTile = true; MiniGamesInRandomTile(); }); break;
                case Map.ETileType.Math:            Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Mathematics());}); break;
                case Map.ETileType.Remember:        Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Remember());})  ; break;
                case Map.ETileType.Fortune:         Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Fortune());})  ; break;
                case Map.ETileType.SlingShot:       Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new SlingShot());});  break;
				case Map.ETileType.Knowledge:       Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Knowledge());});  break;
                case Map.ETileType.Gatherer:        Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new SolnoNix.MiniGames.Gatherer());});  break;
                case Map.ETileType.Timing:          Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Timing());});  break;
                
                // Tile types without a case, such as AssignDrinks, open nothing and do not advance
                // the turn.
                default: break;
            }
        }

        /// <summary>
        /// Draws a random enabled game, shows its page and adds it to the current player's recent
        /// history.
        /// </summary>
        private static void MiniGamesInRandomTile()
        {
            Map.ETileType type;

            // The enabled games a roll can open. With none of them the turn passes, as on the
            // Start tile, and a Finish tile has to be reached again.
            var open = GameStatuses.Where(x => x.Enabled && x.TileType > Map.ETileType.Random && (int)x.TileType <= Map.MINI_GAMES).Select(x => x.TileType).ToList();
            if (open.Count == 0) { m_IsLastTile = false; NextTurn(); return; }
            // True while at least one open game is missing from the player's recent history; the
            // repeat rule below only applies then, so it cannot reject every open game.
            bool unplayedLeft = open.Any(x => !CurrentPlayer.PreviousMinigames.Contains(x));

            // Each pass draws a number and either draws again through continue or leaves through
            // the break after the switch.
            while (true)
            {
                // The roll is cast straight to Map.ETileType and matched against the ETileType
                // cases below.
                int randomGame = Globals.RandomNumber(2, Map.MINI_GAMES);

                // Skip it if not enabled (exception will get thrown which means its not purchsed or enabled skip it)
                try { if (!GameStatuses.Where(x => x.TileType.ToString() == ((Map.ETileType)randomGame).ToString()).FirstOrDefault().Enabled) continue; }
                catch (Exception ex) { Globals.Log("MiniGamesInRandomTile() Ex: " + ex); }

                // When no status matches the roll, the exception above is logged and, with no
                // continue in the catch, the roll still reaches this point and is used.
                type = (Map.ETileType)randomGame;
                
                // If we have more than 2 mini games then we dont allow previous games, while an open
                // game is left that is not one of them
                if (GameStatuses.Where(x => x.Enabled).Count() > 2 && unplayedLeft)
                    if (CurrentPlayer.PreviousMinigames.Contains(type))
                        continue;

                // A continue inside a case restarts the while loop rather than leaving the switch.
                // Games with an extra check are rejected part of the time and a new game is drawn:
                // DrawCard, for example, is dropped when RandomNumber(1, 4) returns 1, while
                // TrueOrFalse or Math are always shown once drawn.
                switch (randomGame)
                {
                    case (int)Map.ETileType.DrawCard:       if (Globals.RandomNumber(1, 4) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new DrawCard());});    break; } continue;
                    case (int)Map.ETileType.JumpAcross:     if (Globals.RandomNumber(1, 4) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new JumpAcross());});break; } continue;
                    case (int)Map.ETileType.TrueOrFalse:                                          Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new TrueOrFalse());});break;
                    case (int)Map.ETileType.Flags:                                                Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Flags());});    break;
                    case (int)Map.ETileType.Runner:         if (Globals.RandomNumber(1, 7) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Runner());});   break; } continue;
                    case (int)Map.ETileType.Chest:          if (Globals.RandomNumber(1, 5) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Chest());});    break; } continue;
                    case (int)Map.ETileType.Airplane:       if (Globals.RandomNumber(1, 5) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Hovercraft());});  break; } continue;
                    case (int)Map.ETileType.Pong:           if (Globals.RandomNumber(1, 5) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Pong());});     break; } continue;
                    case (int)Map.ETileType.Arrows:         if (Globals.RandomNumber(1, 4) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Arrows());});   break; } continue;
                    case (int)Map.ETileType.Obstacles:      if (Globals.RandomNumber(1, 5) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Obstacles());});break; } continue;
                    case (int)Map.ETileType.Moles:          if (Globals.RandomNumber(1, 5) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Moles());});    break; } continue;
                    case (int)Map.ETileType.Math:                                                 Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Mathematics());});break;
                    case (int)Map.ETileType.Remember:       if (Globals.RandomNumber(1, 5) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Remember());});break; } continue;
                    case (int)Map.ETileType.Fortune:        if (Globals.RandomNumber(1, 5) != 1){ Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Fortune());});break; } continue;
                    case (int)Map.ETileType.Knowledge:                                            Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Knowledge());});  break;
                    case (int)Map.ETileType.Gatherer:                                             Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new SolnoNix.MiniGames.Gatherer());});  break;
                    case (int)Map.ETileType.SlingShot:                                            Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new SlingShot());});  break;
                    case (int)Map.ETileType.Timing:                                               Device.BeginInvokeOnMainThread(() => { PageHandler.ShowPage(new Timing());});  break;

                    // A roll matching no case shows no page, but still ends the loop and is
                    // recorded below as played.
                    default:                  break;
                }

                // Leaves the loop after any accepted pick.
                break;
            }

            // If we have already 2 mini games then we clear the list so it doesnt consume to much memory
            if (CurrentPlayer.PreviousMinigames.Count > 2)
                CurrentPlayer.PreviousMinigames.Clear();

            // With the clear above, the history grows to three entries and is emptied before a
            // fourth is added: after games A, B and C it holds three, and drawing D leaves only D,
            // so A, B and C may repeat on the next draw.
            CurrentPlayer.PreviousMinigames.Add(type);
        }

        /// <summary>
        /// Returns the tile whose X and Y equal the current player's, or null when none matches,
        /// m_Map is still null or CurrentPlayer is null; only failures with a map loaded are
        /// logged.
        /// </summary>
        public static Map.MapTile WhatTile()
        {
            try
            {
                return m_Map.MapFile.Where(x => x.X == CurrentPlayer.X && x.Y == CurrentPlayer.Y).FirstOrDefault();
            }
            catch (Exception ex)
            {
                if (m_Map != null) Globals.Log("WhatTile() ex: " + ex);
            }
            return null;
        }

        /// <summary>
        /// With three players WhosTurn goes 1, 2, 3 and back to 1. Exceptions are logged and
        /// swallowed, so the dice reset is skipped if anything before it throws.
        /// </summary>
        public static void NextTurn()
        {
            try
            {
                Globals.WhosTurn++;
                if (Globals.WhosTurn > Globals.Players.Count)
                    Globals.WhosTurn = 1;

                if (ResetDiceEvent != null)
                    ResetDiceEvent(null, new EventArgs());
            }
            catch (Exception ex)
            { Globals.Log("NextTurn() ex: " + ex); }
        }

        /// <summary>
        /// Will load the minigames in
        /// </summary>
        public static void LoadGames()
        {
            try
            {
                // A fresh list replaces the old one, so calling LoadGames again re-reads the saved
                // states without duplicating entries.
                GameStatuses = new List<GameStatus>();

                // Entries are added in this order, which is the order in which lookups on
                // GameStatuses scan them.
                AddGame(Map.ETileType.Arrows);
                AddGame(Map.ETileType.Chest);
                AddGame(Map.ETileType.DrawCard);
                AddGame(Map.ETileType.Flags);
                AddGame(Map.ETileType.Airplane);
                AddGame(Map.ETileType.JumpAcross);
                AddGame(Map.ETileType.AssignDrinks);
                AddGame(Map.ETileType.Pong);
                AddGame(Map.ETileType.Runner);
                AddGame(Map.ETileType.TrueOrFalse);
                AddGame(Map.ETileType.Obstacles);
                AddGame(Map.ETileType.Moles);
                AddGame(Map.ETileType.Math);
                AddGame(Map.ETileType.Remember);
                AddGame(Map.ETileType.Fortune);
                AddGame(Map.ETileType.Knowledge);
                AddGame(Map.ETileType.Gatherer);
                AddGame(Map.ETileType.SlingShot);
                AddGame(Map.ETileType.Timing);
            }
            catch (Exception ex)
            {
                Globals.Log("LoadGames() Ex: " + ex);
            }
        }


        /// <summary>
        /// Will add in if the game is enabled, disabled or purchsed
        /// </summary>
        /// <param name="type"></param>
        private static async void AddGame(Map.ETileType type)
        {
            // Builds one GameStatus from saved properties. Keys are "Enabled|", "Purchased|" and
            // "Highscore|" followed by the type name, plus a shared "Purchased|ALL" key whose mere
            // presence counts, whatever its value.
            Boolean enabled = true;
            Boolean purchased = true;

            //Get the saved enabled and purchased states
            Object objGameEnabled, objPurchased, objAll;
            // TryGetValue leaves the out value null when a key is missing, which each case below
            // treats as "use the default".
            Application.Current.Properties.TryGetValue("Enabled|" + type.ToString(), out objGameEnabled);
            Application.Current.Properties.TryGetValue("Purchased|" + type.ToString(), out objPurchased);

            //Get the ALL purchase
            Application.Current.Properties.TryGetValue("Purchased|ALL", out objAll);

            //Set previous saved states
            switch (type)
            {
                // Every case reads a saved enabled flag if present. The purchase default for a
                // missing key differs by game: false for Arrows, Chest, DrawCard, JumpAcross,
                // Math, Fortune, SlingShot, Timing, Moles, Pong and Runner, and true for Flags,
                // Airplane, Remember, Knowledge, Gatherer, Obstacles and TrueOrFalse.
                case Map.ETileType.Arrows:      if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } break;
                // AssignDrinks keeps purchased as true and only reads its enabled flag.
                case Map.ETileType.AssignDrinks:if (objGameEnabled != null) enabled = (Boolean)objGameEnabled;                                                                                                       break;
                case Map.ETileType.Chest:       if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.DrawCard:    if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Flags:       if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = true;  } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Airplane:    if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = true;  } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.JumpAcross:  if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Math:        if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Remember:    if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = true;  } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Fortune:     if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } break;
                // With the ALL key present and no saved purchase for this game, the branch writes
                // purchased and enabled as true into the properties and saves them, so later loads
                // take the saved-value path. Because of the await, the rest of this method,
                // including the Add below, can run only after the save completes, and LoadGames
                // may return before this entry is in the list.
                case Map.ETileType.SlingShot:   if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } if(objAll != null && objPurchased == null) { enabled = true; Application.Current.Properties["Purchased|" + Map.ETileType.SlingShot.ToString()] = true; Application.Current.Properties["Enabled|" + Map.ETileType.SlingShot.ToString()] = true; await Application.Current.SavePropertiesAsync(); } break;
                case Map.ETileType.Timing:      if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } if(objAll != null && objPurchased == null)     { enabled = true; Application.Current.Properties["Purchased|" + Map.ETileType.Timing.ToString()] = true;     Application.Current.Properties["Enabled|" + Map.ETileType.Timing.ToString()]     = true; await Application.Current.SavePropertiesAsync(); } break;
                case Map.ETileType.Knowledge:   if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = true;  } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Gatherer:    if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = true;  } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Moles:       if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Obstacles:   if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = true;  } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Pong:        if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.Runner:      if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = false; } else { purchased = (Boolean)objPurchased; } break;
                case Map.ETileType.TrueOrFalse: if (objGameEnabled != null) enabled = (Boolean)objGameEnabled; if (objPurchased == null) { purchased = true;  } else { purchased = (Boolean)objPurchased; } break;
                // Types with no case, such as Start or Finish, stay enabled and purchased.
                default: enabled = true; break;
            }

            //Hide any purchased ones
            if (!purchased) enabled = false;

            //If ALL was purchased then enable all
            if (objAll != null)
                purchased = true;

            //If windows then purchase and enable every thing
            if (Globals.IsWindows())
            {
                // On Windows the saved states are overridden: every game counts as purchased and
                // enabled, except JumpAcross, which is always disabled there.
                purchased = true;
                enabled = true;

                //If the its jump across and windows the disable
                if (type == Map.ETileType.JumpAcross)
                    enabled = false;
            }

            //Set the leaderboard score
            Object objLetterboardSave;
            // A missing score reads as 0; a stored score is unboxed straight to int.
            Application.Current.Properties.TryGetValue("Highscore|" + type.ToString(), out objLetterboardSave);
            int highscore = 0;

            if (objLetterboardSave != null)
            {
                highscore = (int)objLetterboardSave;
            }
            else
            {
                highscore = 0;
            }

            // Each call adds exactly one entry, so the list holds one status per AddGame call in
            // LoadGames.
            GameStatuses.Add(new GameStatus(){ TileType = type, Enabled = enabled,  Purchased = purchased, Highscore = highscore});
        }
    }
}
