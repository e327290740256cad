/*
 * Runs a press-and-hold dodge minigame in which the player keeps a craft in the air while enemies
 * scroll in from the right. OnAppearing builds a fresh GamePlayer and MapData, so it must run
 * before any start button is pressed. A start button records the difficulty and calls BeginGame,
 * which builds the sprites, sizes them with RenderGameObjects and then starts GameLoop. The loop
 * runs on a pool thread and posts each tick to the main thread, where gravity, sprite placement,
 * enemy movement, collision and the timer are handled. Positions are kept in grid units and turned
 * into pixels through TileSize and TileSizeY, and the shared m_Finished flag stops everything once
 * StartPlayerWon or StartPlayerLost runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolnoNix.Classes;
using Xamarin.Forms;
using static SolnoNix.Classes.Map;

namespace SolnoNix.MiniGames
{
	using System.Diagnostics;
	using static SolnoNix.Classes.MinigameMapHandler;

	public partial class Hovercraft : ContentPage
	{
		#region Constructors

		/// <summary>
		/// Wires the three difficulty buttons and loads every static image, so the page shows its
		/// start panel before OnAppearing creates any game objects.
		/// </summary>
		public Hovercraft()
		{
			InitializeComponent();

			this.ImgStart.Released += this.Start_Released;
			this.ImgStartX2.Released += this.StartX2_Released;
			this.ImgStartX3.Released += this.StartX3_Released;

			// ImgBackground only gets an image here when Globals.IsHighGFX() is false; otherwise
			// it keeps whatever source it already has.
			if (!Globals.IsHighGFX())
			{
				this.ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
			}

			this.ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
			this.ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_airplane, ImageHandler.ImageType.GUI);

			this.ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_easy, ImageHandler.ImageType.Buttons);
			this.ImgStartX2.Source = ImageHandler.GetImage(ImageHandler.Images.btn_normal, ImageHandler.ImageType.Buttons);
			this.ImgStartX3.Source = ImageHandler.GetImage(ImageHandler.Images.btn_hard, ImageHandler.ImageType.Buttons);

			this.ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_darktrees, ImageHandler.ImageType.Backgrounds);

			this.ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);

			this.ImgScreen.Source = ImageHandler.GetImage(ImageHandler.Images.screen_hover, ImageHandler.ImageType.Graphics);
			this.ImgScreen2.Source = ImageHandler.GetImage(ImageHandler.Images.screen_hover2, ImageHandler.ImageType.Graphics);

			// The win/lose image is preloaded with the lose text, and StartPlayerWon swaps it for
			// the win text.
			this.ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_lose, ImageHandler.ImageType.Graphics);

			NavigationPage.SetHasNavigationBar(this, false);

			this.LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);

			// ImgBackground also serves as a jump surface once SetupGame wires its Pressed and
			// Released events.
			this.ImgBackground.UseSound = false;
		}

		/// <summary>
		/// Returning true stops the platform's own back handling, so leaving the page always goes
		/// through Globals.StartExitPage.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			Globals.StartExitPage();
			return true;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Set by StartPlayerWon or StartPlayerLost and read by GameFinished to decide which result
		/// event to raise.
		/// </summary>
		private bool m_Won;

		/// <summary>
		/// Stop flag shared by the pool-thread loop and the main-thread tick. Whichever of
		/// StartPlayerWon or StartPlayerLost sets it first wins, and the other returns early.
		/// </summary>
		private bool m_Finished;

		/// <summary>
		/// 0 is easy, 1 is normal and 2 is hard. It is set by the start buttons and cast to
		/// MinigameHandler.Difficulty when drinks are assigned.
		/// </summary>
		private int m_Difficult;

		private GamePlayer m_Player;

		private MapData m_Map;

		/// <summary>
		/// Makes the body of OnAppearing run only once for each page instance, so reappearing does
		/// not replace the player and map mid-game.
		/// </summary>
		private bool m_OnPage;

		/// <summary>
		/// The current and previous sizes let OnSizeAllocated skip a full re-render when the
		/// reported size has not changed.
		/// </summary>
		private int m_CurrentWidth;

		private int m_CurrentHeight;

		private int m_PreviousWidth;

		private int m_PreviousHeight;

		private int m_PrevElapsedTime;

		/// <summary>
		/// Tick counter for the rotor and smoke frames; HandlePlayerUpdate cycles it through 0..13.
		/// </summary>
		private int m_SmokeCounter;

		/// <summary>
		/// Stays false until BeginGame has built the sprites, so layout passes before that point do
		/// not try to size objects that do not exist yet.
		/// </summary>
		private bool m_IsSetUp;

		/// <summary>
		/// Debounce time shared by all three start buttons. Its default value is far in the past,
		/// so the first press always passes.
		/// </summary>
		private DateTime m_LastStart;

		#endregion

		#region Methods

		protected override void OnAppearing()
		{
			if (this.m_OnPage)
			{
				return;
			}

			this.m_OnPage = true;

			try
			{
				// Starts the background track each time the game is prepared.
				Sound.PlaySound(Sound.SoundsMP3.bkg_flyrun);

				this.ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_darktrees, ImageHandler.ImageType.Backgrounds);

				this.m_Finished = false;

				this.LblName.Text = MinigameHandler.CurrentPlayer.Name;

				// Settings up objects
				this.m_Player = new GamePlayer();
				this.m_Player.CachedSmoke1 = ImageHandler.GetImage(ImageHandler.Images.choper_smoke1, ImageHandler.ImageType.Graphics);
				this.m_Player.CachedSmoke2 = ImageHandler.GetImage(ImageHandler.Images.choper_smoke2, ImageHandler.ImageType.Graphics);
				this.m_Player.CachedSmoke3 = ImageHandler.GetImage(ImageHandler.Images.choper_smoke3, ImageHandler.ImageType.Graphics);

				this.m_Player.CachedChoper1 = ImageHandler.GetImage(ImageHandler.Images.choper, ImageHandler.ImageType.Graphics);
				this.m_Player.CachedChoper2 = ImageHandler.GetImage(ImageHandler.Images.choper2, ImageHandler.ImageType.Graphics);

				this.m_Map = new MapData();
				this.m_Map.ImageScore0.IsVisible = false;
				// The board is 80 columns wide. The player occupies 6 columns by 5 rows, and these
				// values feed the sizing in RenderGameObjects and the hitbox in HandleEnemies.
				m_Map.Max_X = 80;
				m_Map.StartPosDivider = 6;
				m_Map.PlayerHeight = 5;
				m_Map.PlayerWidth = 6;
				// Outside testing the score label starts blank, and the loop later fills it with
				// the seconds remaining. In testing it counts the seconds survived instead.
				if (!Globals.IsTesting)
				{
					m_Map.LblScore.Text = "";
				}

				this.m_Map.MapTiles = new List<MapData.Tile>();

				// Check if game is avaliable
				if (MinigameHandler.CurrentPlayer.GamesFinished.Where(x => x == (ETileType.Airplane.ToString())).Count() > Globals.HardModeCount)
				{
					// The easy button is hidden once the player's GamesFinished list holds more
					// "Airplane" entries than Globals.HardModeCount. For example, with a count of
					// 3, four entries hide it and three do not.
					this.ImgStart.IsVisible = false;
				}
			}
			catch (Exception ex)
			{
				Globals.Log("HoverCraft.OnAppearing() " + ex);
			}
		}

		/// <summary>
		/// Keeps the global game size in whole pixels and re-renders only after setup, and only
		/// when the size really changed.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			try
			{
				if (!this.m_IsSetUp)
				{
					return;
				}

				// Check if old value is same as now(eg.. loop)
				this.m_CurrentWidth = (int)width;
				// For example, two passes of 800x480 in a row re-render once; the second pass
				// returns here.
				this.m_CurrentHeight = (int)height;
				if (this.m_CurrentWidth == this.m_PreviousWidth && this.m_CurrentHeight == this.m_PreviousHeight)
				{
					// No changes in screen size, do not recalculate and rerender all the stuff
					return;
				}

				this.m_PreviousWidth = this.m_CurrentWidth;
				this.m_PreviousHeight = this.m_CurrentHeight;

				// Flooring keeps Globals.GAME_WIDTH and GAME_HEIGHT as whole pixels, matching the
				// int values compared above.
				Globals.GAME_WIDTH = Math.Floor(width);
				Globals.GAME_HEIGHT = Math.Floor(height);

				// RenderGameObjects dereferences PlayerStand and ImgTimer, so it is only called
				// once both exist.
				if (this.m_Player != null && this.m_Player.PlayerStand != null && this.m_Map != null && this.m_Map.ImgTimer != null)
				{
					this.RenderGameObjects();
				}
			}
			catch (Exception ex)
			{
				Globals.Log("HoverCraft.OnSizeAllocated() " + ex);
			}
		}

		/// <summary>
		/// Set up the game
		/// </summary>
		private void SetupGame()
		{
			// Add Player
			this.m_Player.PlayerStand = GetPlayerAnim(PlayerGFX.Standing);
			// Five pose images are stacked on the board. RenderPlayer and HandlePlayerUpdate keep
			// their margins in step, and which pose shows is left to GamePlayer.PlayerAnim.
			this.PnlGameBoard.Children.Add(this.m_Player.PlayerStand);
			this.m_Player.PlayerHit = GetPlayerAnim(PlayerGFX.Hit);
			this.PnlGameBoard.Children.Add(this.m_Player.PlayerHit);
			this.m_Player.PlayerDead = GetPlayerAnim(PlayerGFX.Dead);
			this.PnlGameBoard.Children.Add(this.m_Player.PlayerDead);
			this.m_Player.PlayerWalk = GetPlayerAnim(PlayerGFX.Walking);
			this.PnlGameBoard.Children.Add(this.m_Player.PlayerWalk);
			this.m_Player.PlayerWalk2 = GetPlayerAnim(PlayerGFX.Walking2);
			this.PnlGameBoard.Children.Add(this.m_Player.PlayerWalk2);

			// The rotor image and its alternate frame sit two tile rows below the player's top
			// edge. HandlePlayerUpdate swaps them by opacity, so the alternate starts hidden.
			this.m_Player.Choper = new Image { Source = ImageHandler.GetImage(ImageHandler.Images.choper, ImageHandler.ImageType.Graphics) };
			this.m_Player.Choper.HorizontalOptions = LayoutOptions.Start;
			this.m_Player.Choper.VerticalOptions = LayoutOptions.Start;
			this.m_Player.Choper.BackgroundColor = Color.Transparent;
			this.m_Player.Choper.Aspect = Aspect.AspectFit; // Fill / AspectFit / AspectFill
			this.PnlGameBoard.Children.Add(this.m_Player.Choper);

			this.m_Player.ChoperAnim = new Image { Source = ImageHandler.GetImage(ImageHandler.Images.choper2, ImageHandler.ImageType.Graphics) };
			this.m_Player.ChoperAnim.HorizontalOptions = LayoutOptions.Start;
			this.m_Player.ChoperAnim.VerticalOptions = LayoutOptions.Start;
			this.m_Player.ChoperAnim.BackgroundColor = Color.Transparent;
			this.m_Player.ChoperAnim.Aspect = Aspect.AspectFit; // Fill / AspectFit / AspectFill
			this.m_Player.ChoperAnim.Opacity = 0;
			this.PnlGameBoard.Children.Add(this.m_Player.ChoperAnim);

			// The smoke trail is drawn four columns behind the player, and its source is swapped
			// between the three cached frames.
			this.m_Player.ChoperSmoke = new Image { Source = ImageHandler.GetImage(ImageHandler.Images.choper_smoke1, ImageHandler.ImageType.Graphics) };
			this.m_Player.ChoperSmoke.HorizontalOptions = LayoutOptions.Start;
			this.m_Player.ChoperSmoke.VerticalOptions = LayoutOptions.Start;
			this.m_Player.ChoperSmoke.BackgroundColor = Color.Transparent;
			this.m_Player.ChoperSmoke.Aspect = Aspect.AspectFit; // Fill / AspectFit / AspectFill
			this.PnlGameBoard.Children.Add(this.m_Player.ChoperSmoke);

			// Add Enemies
			for (int i = 1; i <= 7; i++)
			{
				// Each of the seven enemy slots gets one of four sprites; any value other than 1
				// to 3 falls through to the last one.
				int rand = Globals.RandomNumber(1, 4);
				ImageSource imageToChoose;
				if (rand == 1)
				{
					imageToChoose = ImageHandler.GetImage(ImageHandler.Images.enemy_fly2, ImageHandler.ImageType.Graphics);
				}
				else if (rand == 2)
				{
					imageToChoose = ImageHandler.GetImage(ImageHandler.Images.asteroid_1, ImageHandler.ImageType.Graphics);
				}
				else if (rand == 3)
				{
					imageToChoose = ImageHandler.GetImage(ImageHandler.Images.ghost, ImageHandler.ImageType.Graphics);
				}
				else
				{
					imageToChoose = ImageHandler.GetImage(ImageHandler.Images.enemy_cockroach3, ImageHandler.ImageType.Graphics);
				}

				// Every enemy starts hidden at grid 0,0 with a nominal 4x4 size. HandleEnemies
				// later repositions it at the right edge and rescales it when it is launched.
				this.m_Map.MapTiles.Add(new MapData.Tile
				{
					TileImage = new Image { Source = imageToChoose, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, InputTransparent = true, Opacity = 0 },
					X = 0,
					Y = 0,
					Width = 4,
					Height = 4,
					IsBlocked = false,
					IsFinish = false,
					IsEnemy = true,
					EnemySpeed = Globals.RandomNumber(0, 2)
				});
			}

			// The tiles, the timer and the starting grid are added after the player parts, so they
			// are later children of the board.
			foreach (var item in this.m_Map.MapTiles)
			{
				this.PnlGameBoard.Children.Add(item.TileImage);
			}

			this.PnlGameBoard.Children.Add(this.m_Map.TimeComponent);

			this.PnlGameBoard.Children.Add(this.m_Map.StartingGrid);

			// The board and the background both act as press-and-hold surfaces: pressing climbs
			// and releasing falls.
			this.ImgBoard.UseClickEffect = false;
			this.ImgBoard.Pressed += this.Jump_Pressed;
			this.ImgBoard.Released += this.Jump_Released;

			this.ImgBackground.UseClickEffect = false;
			this.ImgBackground.Pressed += this.Jump_Pressed;
			this.ImgBackground.Released += this.Jump_Released;

			// Round length in seconds drawn from Globals.RandomNumber. Hard uses 30..60, normal
			// 25..50 and easy 20..40 as bounds.
			if (this.m_Difficult == 2)
			{
				// Hard
				this.m_Map.Time = Globals.RandomNumber(30, 60);
			}
			else if (this.m_Difficult == 1)
			{
				// Normal
				this.m_Map.Time = Globals.RandomNumber(25, 50);
			}
			else
			{
				// Easy
				this.m_Map.Time = Globals.RandomNumber(20, 40);
			}
		}

		private async void GameLoop()
		{
			// The lambda runs off the UI thread, so every change to views is posted through
			// Device.BeginInvokeOnMainThread. GameLoop is async void and nothing awaits it, so it
			// runs detached from BeginGame.
			await Task.Factory.StartNew(async () =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// During the countdown HandleGravity is not called, so the player stays where
					// RenderGameObjects placed it even though gravity is already Falling.
					this.RenderPlayer();
					this.m_Map.StartingTimer("3", true);
				});
				await Task.Delay(1000);
				Device.BeginInvokeOnMainThread(() =>
				{
					this.RenderPlayer();
					this.m_Map.StartingTimer("2", true);
				});
				await Task.Delay(1000);
				Device.BeginInvokeOnMainThread(() =>
				{
					this.m_Map.StartingTimer("1", true);
				});
				await Task.Delay(1000);
				Device.BeginInvokeOnMainThread(() =>
				{
					this.m_Map.StartingTimer("FLY!", true);
				});
				await Task.Delay(1000);
				Device.BeginInvokeOnMainThread(() =>
				{
					this.m_Map.StartingTimer(string.Empty, false);
					this.m_Player.PlayerAnim(PlayerGFX.Standing);
				});

				// Milliseconds between ticks. Each tick moves the player and the enemies one grid
				// step, so a shorter wait means faster play.
				int waitTime = 60;
				if (this.m_Difficult == 2)
				{
					// Hard
					waitTime = 45;
				}
				else if (this.m_Difficult == 1)
				{
					// Normal
					waitTime = 55;
				}

				// The stopwatch starts after the four-second countdown, so the countdown never
				// counts toward ElapsedTime.
				Stopwatch sw = Stopwatch.StartNew();

				while (!this.m_Finished && !Globals.Exited)
				{
					try
					{
						// The tick is queued without waiting for it, so a posted tick can still
						// run after m_Finished becomes true; the check just below covers that
						// case.
						Device.BeginInvokeOnMainThread(() =>
						{
							try
							{
								if (this.m_Finished || Globals.Exited)
								{
									return;
								}

								// Handle Gravity
								this.HandleGravity();

								// Handle Player Update
								this.HandlePlayerUpdate();

								// Handle Enemies
								this.HandleEnemies();

								// update Time
								if (this.m_Finished || Globals.Exited)
								{
									return;
								}

								// This is reached only if HandleEnemies did not end the game this
								// tick. In testing mode there is no time limit and the label
								// counts seconds survived.
								if (Globals.IsTesting)
								{
									this.m_Map.ElapsedTime = (int)(sw.ElapsedMilliseconds / 1000);
									if (this.m_PrevElapsedTime != this.m_Map.ElapsedTime)
									{
										this.m_Map.LblScore.Text = this.m_Map.ElapsedTime.ToString();
									}
								}
								else
								{
									this.m_Map.ElapsedTime = (int)(sw.ElapsedMilliseconds / 1000);
									if (this.m_PrevElapsedTime != this.m_Map.ElapsedTime)
									{
										// For example, with Time 40 and 12 whole seconds elapsed,
										// the label shows 28.
										this.m_Map.LblScore.Text = (this.m_Map.Time - this.m_Map.ElapsedTime).ToString();
									}

									// Surviving until ElapsedTime reaches the round length is the
									// only way to win, and that happens only outside testing mode.
									if (this.m_Map.ElapsedTime >= this.m_Map.Time)
									{
										sw.Stop();

										// PLAYER WON
										this.StartPlayerWon();
										return;
									}
								}

								// set Waitime
								if (this.m_Difficult == 2)
								{
									// Hard
									if (this.m_Map.ElapsedTime > 120)
									{
										// Thresholds are checked from the highest down and the
										// first match sets the wait. For example, on hard at 30
										// seconds the first match is "> 25", giving 20 ms, and
										// before 11 seconds the starting 45 ms stays. Outside
										// testing, the higher thresholds only matter if m_Map.Time
										// exceeds them.
										waitTime = 12;
									}
									else if (this.m_Map.ElapsedTime > 80)
									{
										waitTime = 13;
									}
									else if (this.m_Map.ElapsedTime > 60)
									{
										waitTime = 15;
									}
									else if (this.m_Map.ElapsedTime > 45)
									{
										waitTime = 16;
									}
									else if (this.m_Map.ElapsedTime > 35)
									{
										waitTime = 18;
									}
									else if (this.m_Map.ElapsedTime > 25)
									{
										waitTime = 20;
									}
									else if (this.m_Map.ElapsedTime > 15)
									{
										waitTime = 23;
									}
									else if (this.m_Map.ElapsedTime > 10)
									{
										waitTime = 26;
									}
								}
								else if (this.m_Difficult == 1)
								{
									// Normal
									if (this.m_Map.ElapsedTime > 120)
									{
										// The normal ladder goes from 55 ms down to 14 ms. For
										// example, at 40 seconds it gives 31 ms.
										waitTime = 14;
									}
									else if (this.m_Map.ElapsedTime > 80)
									{
										waitTime = 16;
									}
									else if (this.m_Map.ElapsedTime > 60)
									{
										waitTime = 20;
									}
									else if (this.m_Map.ElapsedTime > 45)
									{
										waitTime = 25;
									}
									else if (this.m_Map.ElapsedTime > 35)
									{
										waitTime = 31;
									}
									else if (this.m_Map.ElapsedTime > 25)
									{
										waitTime = 35;
									}
									else if (this.m_Map.ElapsedTime > 15)
									{
										waitTime = 38;
									}
									else if (this.m_Map.ElapsedTime > 10)
									{
										waitTime = 42;
									}
								}
								else
								{
									// Easy
									if (this.m_Map.ElapsedTime > 120)
									{
										// The easy ladder goes from 60 ms down to 15 ms. For
										// example, at 20 seconds it gives 50 ms.
										waitTime = 15;
									}
									else if (this.m_Map.ElapsedTime > 80)
									{
										waitTime = 20;
									}
									else if (this.m_Map.ElapsedTime > 60)
									{
										waitTime = 25;
									}
									else if (this.m_Map.ElapsedTime > 45)
									{
										waitTime = 35;
									}
									else if (this.m_Map.ElapsedTime > 35)
									{
										waitTime = 40;
									}
									else if (this.m_Map.ElapsedTime > 25)
									{
										waitTime = 45;
									}
									else if (this.m_Map.ElapsedTime > 15)
									{
										waitTime = 50;
									}
									else if (this.m_Map.ElapsedTime > 10)
									{
										waitTime = 55;
									}
								}
							}
							catch (Exception ex)
							{
								Globals.Log("HoverCraft.GameLoop() " + ex);
							}
						});

						// This check on the pool thread ends the loop. It can lag one tick behind
						// the posted work.
						if (this.m_Finished || Globals.Exited)
						{
							break;
						}

						await Task.Delay(waitTime);
					}
					catch (Exception ex)
					{
						Globals.Log("HoverCraft.GameLoop() outer " + ex);
					}
				}
			});
		}

		/// <summary>
		/// Counts ticks since the last enemy launch. It starts at 5 so that after the first
		/// increment it already exceeds startAllow on every difficulty, allowing an immediate
		/// launch.
		/// </summary>
		private int m_AllowOne = 5;

		/// <summary>
		/// Runs once per tick on the main thread. It may launch one idle enemy, recycles any enemy
		/// that has left the screen, moves the active ones one column left and ends the game on
		/// overlap with the player.
		/// </summary>
		private void HandleEnemies()
		{
			this.m_AllowOne++;

			// These defaults are always replaced by one of the three difficulty branches below.
			int maxEnemies = 6;
			int chanceToMove = 10;
			int startAllow = 5;
			int maxToMove = 10;
			int minToMove = 3;
			if (this.m_Difficult == 2)
			{
				// Hard
				maxEnemies = 13;
				chanceToMove = 5;
				startAllow = 3;
				maxToMove = 14;
				minToMove = 6;
			}
			else if (this.m_Difficult == 1)
			{
				// Normal
				maxEnemies = 11;
				chanceToMove = 7;
				startAllow = 4;
				maxToMove = 11;
				minToMove = 4;
			}
			else
			{
				// Easy
				maxEnemies = 7;
				chanceToMove = 9;
				startAllow = 5;
				maxToMove = 9;
				minToMove = 3;
			}

			foreach (var enemy in this.m_Map.MapTiles.Where(x => x.IsEnemy))
			{
				if (!enemy.IsMoving)
				{
					// Launching is blocked while the number of moving enemies is at the
					// difficulty's cap.
					if (this.m_Map.MapTiles.Where(ene => ene.IsMoving == true).Count() < maxEnemies)
					{
						if (this.m_AllowOne > startAllow)
						{
							// The odds scale with the enemy count. On easy with seven enemies the
							// upper bound is 7 * 9 = 63, and a launch needs
							// Globals.RandomNumber(1, 63) to return 1; hard uses 7 * 5 = 35.
							if (Globals.RandomNumber(1, this.m_Map.MapTiles.Where(ene => ene.IsEnemy).Count() * chanceToMove) == 1)
							{
								// EnableMoving
								this.m_AllowOne = 0;

								// A launched enemy enters at the right edge (column Max_X), at a
								// random row chosen to leave about six rows at the bottom.
								enemy.IsMoving = true;
								enemy.X = this.m_Map.Max_X;
								enemy.Y = Globals.RandomNumber(1, this.m_Map.Max_Y - 6);
								// The enemy becomes a square of scaleTo tiles. For example, on
								// normal, scaleTo of 4 to 11 with 10 px tiles gives a 40 to 110 px
								// sprite.
								int scaleTo = Globals.RandomNumber(minToMove, maxToMove);
								enemy.Width = scaleTo;
								enemy.Height = scaleTo;
								enemy.TileImage.WidthRequest = scaleTo * this.m_Map.TileSize;
								enemy.TileImage.HeightRequest = scaleTo * this.m_Map.TileSizeY;
								enemy.TileImage.Margin = new Thickness(enemy.X * this.m_Map.TileSize, enemy.Y * this.m_Map.TileSizeY, enemy.TileImage.Margin.Right, enemy.TileImage.Margin.Bottom);
								enemy.TileImage.Opacity = 1;
							}
						}
					}
				}

				// Once the left margin reaches 0 or less, the enemy is hidden and parked one
				// column past the right edge, which frees it for a later launch.
				if (enemy.TileImage.Margin.Left <= 0)
				{
					// Disable Moving
					enemy.IsMoving = false;
					enemy.TileImage.Opacity = 0;
					enemy.TileImage.Margin = new Thickness((this.m_Map.Max_X + 1) * this.m_Map.TileSize, enemy.Y * this.m_Map.TileSizeY, enemy.TileImage.Margin.Right, enemy.TileImage.Margin.Bottom);
					enemy.X = this.m_Map.Max_X;
				}

				if (enemy.IsMoving)
				{
					// Move Enemies
					enemy.X -= 1;

					// The margin is recalculated from the grid position each tick, so a change in
					// tile size after a resize takes effect on the next move.
					enemy.TileImage.Margin = new Thickness(enemy.X * this.m_Map.TileSize, enemy.Y * this.m_Map.TileSizeY, enemy.TileImage.Margin.Right, enemy.TileImage.Margin.Bottom);

					// The player hitbox is inset from the left by TileSize * (6 / 3), which is two
					// columns by integer division, and from the top by one row. Width and Height
					// are assigned after Right and Bottom, so they set its final size, for example
					// 4 rows tall.
					var playerStand = new Rectangle
					{
						Left = this.m_Player.PlayerStand.Margin.Left + (this.m_Map.TileSize * (this.m_Map.PlayerWidth / 3)),
						Top = this.m_Player.PlayerStand.Margin.Top + this.m_Map.TileSizeY,
						Bottom = this.m_Player.PlayerStand.Margin.Bottom,
						Right = this.m_Player.PlayerStand.Margin.Right,
						Width = this.m_Player.PlayerStand.Width - (this.m_Map.TileSize * (this.m_Map.PlayerWidth / 3)),
						Height = (this.m_Map.TileSizeY * this.m_Map.PlayerHeight) - this.m_Map.TileSizeY
					};

					// The enemy hitbox drops one tile column and one row from the left and top. It
					// uses the image's laid-out Width and Height rather than the requested size.
					var enemyRect = new Rectangle
					{
						Left = enemy.TileImage.Margin.Left + this.m_Map.TileSize,
						Top = enemy.TileImage.Margin.Top + this.m_Map.TileSizeY,
						Bottom = enemy.TileImage.Margin.Bottom,
						Right = enemy.TileImage.Margin.Right,
						Width = enemy.TileImage.Width - this.m_Map.TileSize,
						Height = enemy.TileImage.Height - this.m_Map.TileSizeY
					};

					// Any overlap ends the round. StartPlayerLost ignores repeat calls, so several
					// enemies hitting at once only end it once.
					if (playerStand.IntersectsWith(enemyRect))
					{
						// PLAYER LOST
						this.StartPlayerLost();
					}
				}
			}
		}

		/// <summary>
		/// Marks the round as won and assigns the winner drinks. It shows the win text on the main
		/// thread and calls GameFinished after a four-second pause.
		/// </summary>
		private async void StartPlayerWon()
		{
			if (this.m_Finished)
			{
				return;
			}

			this.m_Finished = true;
			Sound.PlaySound(Sound.SoundsMP3.won);
			// m_Difficult is cast directly to MinigameHandler.Difficulty, so 0, 1 and 2 must match
			// that enum's values.
			MinigameHandler.SetupWinnerDrinks((MinigameHandler.Difficulty)this.m_Difficult);
			MinigameHandler.WonWithAssign = true;
			Device.BeginInvokeOnMainThread(() =>
			{
				this.m_Won = true;
				this.RenderPlayer();
				this.ImgWinLose.IsVisible = true;
				this.ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_win, ImageHandler.ImageType.Graphics);

				this.m_Player.PlayerAnim(PlayerGFX.Hit);
				// Setting gravity to None stops HandleGravity from moving the player while the
				// result is shown.
				this.m_Player.Gravity = GravityType.None;
			});

			await Task.Factory.StartNew(async () =>
			{
				// The four-second pause keeps the result visible before the page is hidden.
				await Task.Delay(4000);
				Device.BeginInvokeOnMainThread(() =>
				{
					this.GameFinished();
				});
			});
		}

		/// <summary>
		/// Mirrors StartPlayerWon for a collision. It assigns the loser drinks and shows the drink
		/// count at the bottom of the board.
		/// </summary>
		private async void StartPlayerLost()
		{
			if (this.m_Finished)
			{
				return;
			}

			this.m_Finished = true;
			Sound.PlaySound(Sound.SoundsMP3.explosion2);
			MinigameHandler.SetupLooserDrinks((MinigameHandler.Difficulty)this.m_Difficult);
			Device.BeginInvokeOnMainThread(() =>
			{
				this.m_Won = false;
				this.RenderPlayer();

				this.ImgWinLose.IsVisible = true;
				this.ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_lose, ImageHandler.ImageType.Graphics);
				// The drink text is built from Globals.DrinkWord() and Globals.GetDrinks(), which
				// are read after SetupLooserDrinks has run.
				this.m_Map.StartingTimerBottom(Globals.DrinkWord() + " " + Globals.GetDrinks(), true);
				this.m_Player.PlayerAnim(PlayerGFX.Dead);
				this.m_Player.Gravity = GravityType.None;
			});

			// Game lost
			await Task.Factory.StartNew(async () =>
			{
				await Task.Delay(4000);
				Device.BeginInvokeOnMainThread(() =>
				{
					this.GameFinished();
				});
			});
		}

		/// <summary>
		/// Converts the player's grid position to pixels for every sprite. The rotor sits two rows
		/// lower, and the smoke sits four columns to the left and three rows lower.
		/// </summary>
		private void RenderPlayer()
		{
			double left = this.m_Player.X * this.m_Map.TileSize;
			double top = this.m_Player.Y * this.m_Map.TileSizeY;

			this.m_Player.PlayerStand.Margin = new Thickness(left, top, this.m_Player.PlayerStand.Margin.Right, this.m_Player.PlayerStand.Margin.Bottom);
			this.m_Player.PlayerDead.Margin = new Thickness(left, top, this.m_Player.PlayerDead.Margin.Right, this.m_Player.PlayerDead.Margin.Bottom);
			this.m_Player.PlayerHit.Margin = new Thickness(left, top, this.m_Player.PlayerHit.Margin.Right, this.m_Player.PlayerHit.Margin.Bottom);
			this.m_Player.PlayerWalk.Margin = new Thickness(left, top, this.m_Player.PlayerWalk.Margin.Right, this.m_Player.PlayerWalk.Margin.Bottom);
			this.m_Player.PlayerWalk2.Margin = new Thickness(left, top, this.m_Player.PlayerWalk2.Margin.Right, this.m_Player.PlayerWalk2.Margin.Bottom);
			this.m_Player.Choper.Margin = new Thickness(left, top + (this.m_Map.TileSizeY * 2), this.m_Player.PlayerStand.Margin.Right, this.m_Player.PlayerStand.Margin.Bottom);
			this.m_Player.ChoperAnim.Margin = new Thickness(left, top + (this.m_Map.TileSizeY * 2), this.m_Player.PlayerStand.Margin.Right, this.m_Player.PlayerStand.Margin.Bottom);
			this.m_Player.ChoperSmoke.Margin = new Thickness(left - (this.m_Map.TileSize * 4), top + (this.m_Map.TileSizeY * 3), this.m_Player.PlayerStand.Margin.Right, this.m_Player.PlayerStand.Margin.Bottom);
		}

		/// <summary>
		/// Margins are rewritten only when the grid position no longer matches PlayerStand's pixel
		/// position, which avoids needless layout work on idle ticks. The dead and hit poses and
		/// the smoke move only while fully visible.
		/// </summary>
		private void HandlePlayerUpdate()
		{
			// Apply gravity to player
			if (this.m_Player.X * this.m_Map.TileSize != this.m_Player.PlayerStand.Margin.Left || this.m_Player.Y * this.m_Map.TileSizeY != this.m_Player.PlayerStand.Margin.Top)
			{
				var deadMarginRight = this.m_Player.PlayerDead.Margin.Right;
				var deadMarginBottom = this.m_Player.PlayerDead.Margin.Bottom;
				var hitMarginRight = this.m_Player.PlayerHit.Margin.Right;
				var hitMarginBottom = this.m_Player.PlayerHit.Margin.Bottom;
				var standMarginRight = this.m_Player.PlayerStand.Margin.Right;
				var standMarginBottom = this.m_Player.PlayerStand.Margin.Bottom;
				var walkMarginRight = this.m_Player.PlayerWalk.Margin.Right;
				var walkMarginBottom = this.m_Player.PlayerWalk.Margin.Bottom;
				var walk2MarginRight = this.m_Player.PlayerWalk2.Margin.Right;
				var walk2MarginBottom = this.m_Player.PlayerWalk2.Margin.Bottom;
				var left = this.m_Player.X * this.m_Map.TileSize;
				var top = this.m_Player.Y * this.m_Map.TileSizeY;

				if (this.m_Player.PlayerDead.Opacity == 1)
				{
					this.m_Player.PlayerDead.Margin = new Thickness(left, top, deadMarginRight, deadMarginBottom);
				}

				if (this.m_Player.PlayerHit.Opacity == 1)
				{
					this.m_Player.PlayerHit.Margin = new Thickness(left, top, hitMarginRight, hitMarginBottom);
				}

				this.m_Player.PlayerStand.Margin = new Thickness(left, top, standMarginRight, standMarginBottom);
				this.m_Player.PlayerWalk.Margin = new Thickness(left, top, walkMarginRight, walkMarginBottom);
				this.m_Player.PlayerWalk2.Margin = new Thickness(left, top, walk2MarginRight, walk2MarginBottom);
				this.m_Player.Choper.Margin = new Thickness(left, top + (this.m_Map.TileSizeY * 2), this.m_Player.PlayerStand.Margin.Right, this.m_Player.PlayerStand.Margin.Bottom);
				this.m_Player.ChoperAnim.Margin = new Thickness(left, top + (this.m_Map.TileSizeY * 2), this.m_Player.PlayerStand.Margin.Right, this.m_Player.PlayerStand.Margin.Bottom);

				if (this.m_Player.ChoperSmoke.Opacity == 1)
				{
					this.m_Player.ChoperSmoke.Margin = new Thickness(left - (this.m_Map.TileSize * 4), top + (this.m_Map.TileSizeY * 3), this.m_Player.PlayerStand.Margin.Right, this.m_Player.PlayerStand.Margin.Bottom);
				}
			}

			// One cycle takes 14 ticks. At 0 the first smoke frame shows with the main rotor, at 4
			// the second smoke frame shows, and at 8 the third smoke frame shows with the
			// alternate rotor. At 13 the counter resets to -1 and the increment below brings it
			// back to 0.
			if (this.m_SmokeCounter == 0)
			{
				this.m_Player.ChoperAnim.Opacity = 0;
				this.m_Player.Choper.Opacity = 1;
				this.m_Player.ChoperSmoke.Source = this.m_Player.CachedSmoke1;
			}
			else if (this.m_SmokeCounter == 4)
			{
				this.m_Player.ChoperSmoke.Source = this.m_Player.CachedSmoke2;
			}
			else if (this.m_SmokeCounter == 8)
			{
				this.m_Player.ChoperAnim.Opacity = 1;
				this.m_Player.Choper.Opacity = 0;
				this.m_Player.ChoperSmoke.Source = this.m_Player.CachedSmoke3;
			}
			else if (this.m_SmokeCounter > 12)
			{
				this.m_SmokeCounter = -1;
			}

			this.m_SmokeCounter++;
		}

		private void HandlePlayerAnimation()
		{
		}

		/// <summary>
		/// Moves the player one row per tick: down while falling, up while jumping, and not at all
		/// when gravity is None. The player is then clamped between row 1 and Max_Y minus 1.5 times
		/// the player height.
		/// </summary>
		private void HandleGravity()
		{
			switch (this.m_Player.Gravity)
			{
				case GravityType.Falling:
					this.m_Player.Y += 1;
					break;
				case GravityType.Jumping:
					this.m_Player.Y -= 1;
					break;
				default:
					break;
			}

			// For example, if Max_Y were 40, the floor limit is 40 - 7.5 = 32.5, so any Y of 33 or
			// more is set to 32.
			if (this.m_Player.Y >= this.m_Map.Max_Y - (this.m_Map.PlayerHeight * 1.5))
			{
				this.m_Player.Y = (int)(this.m_Map.Max_Y - (this.m_Map.PlayerHeight * 1.5));
				return;
			}
			else if (this.m_Player.Y < 1)
			{
				this.m_Player.Y = 1;
			}
		}

		/// <summary>
		/// Derives tile sizes from the game screen size and resizes every sprite to match. For
		/// example, an 800 px wide screen over 80 columns gives 10 px tiles. The work is posted to
		/// the main thread.
		/// </summary>
		private void RenderGameObjects()
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						var gameScreen = GetGameScreenSize();
						int gameScreenWidth = gameScreen.Item1;
						int gameScreenHeight = gameScreen.Item2;

						this.m_Map.BoardHeight = gameScreenHeight;
						this.m_Map.BoardWidth = gameScreenWidth;
						// Dividing by a double keeps the fractional tile size; integer division
						// would lose it.
						this.m_Map.TileSize = gameScreenWidth / (double)this.m_Map.Max_X;
						this.m_Map.TileSizeY = gameScreenHeight / (double)this.m_Map.Max_Y;

						// Set up Game Board
						this.PnlGameBoard.WidthRequest = this.m_Map.TileSize * this.m_Map.Max_X;
						this.PnlGameBoard.HeightRequest = this.m_Map.TileSizeY * this.m_Map.Max_Y;

						// Set up Background
						this.ImgBoard.WidthRequest = gameScreenWidth;
						this.ImgBoard.HeightRequest = gameScreenHeight;

						// Set up Player
						this.m_Player.PlayerStand.WidthRequest = this.m_Map.TileSize * this.m_Map.PlayerWidth;
						this.m_Player.PlayerStand.HeightRequest = this.m_Map.TileSizeY * this.m_Map.PlayerHeight;
						this.m_Player.PlayerDead.WidthRequest = this.m_Map.TileSize * this.m_Map.PlayerWidth;
						this.m_Player.PlayerDead.HeightRequest = this.m_Map.TileSizeY * this.m_Map.PlayerHeight;
						this.m_Player.PlayerHit.WidthRequest = this.m_Map.TileSize * this.m_Map.PlayerWidth;
						this.m_Player.PlayerHit.HeightRequest = this.m_Map.TileSizeY * this.m_Map.PlayerHeight;
						this.m_Player.PlayerWalk.WidthRequest = this.m_Map.TileSize * this.m_Map.PlayerWidth;
						this.m_Player.PlayerWalk.HeightRequest = this.m_Map.TileSizeY * this.m_Map.PlayerHeight;
						this.m_Player.PlayerWalk2.WidthRequest = this.m_Map.TileSize * this.m_Map.PlayerWidth;
						this.m_Player.PlayerWalk2.HeightRequest = this.m_Map.TileSizeY * this.m_Map.PlayerHeight;
						this.m_Player.Choper.WidthRequest = this.m_Map.TileSize * 7;
						this.m_Player.Choper.HeightRequest = this.m_Map.TileSizeY * 5;
						this.m_Player.ChoperAnim.WidthRequest = this.m_Map.TileSize * 7;
						this.m_Player.ChoperAnim.HeightRequest = this.m_Map.TileSizeY * 5;
						this.m_Player.ChoperSmoke.WidthRequest = this.m_Map.TileSize * 4;
						this.m_Player.ChoperSmoke.HeightRequest = this.m_Map.TileSizeY * 2;

						// Timer object
						this.m_Map.ImgTimer.WidthRequest = gameScreenWidth / this.m_Map.ScoreSizeY;
						this.m_Map.ImgTimer.HeightRequest = gameScreenWidth / this.m_Map.ScoreSizeY;

						foreach (var item in this.m_Map.MapTiles)
						{
							// Tile margins are rebuilt from grid coordinates with zero right and
							// bottom, so a resize keeps enemies at the same grid spot.
							item.TileImage.Margin = new Thickness(item.X * this.m_Map.TileSize, item.Y * this.m_Map.TileSizeY, 0, 0);
							item.TileImage.WidthRequest = item.Width * this.m_Map.TileSize;
							item.TileImage.HeightRequest = item.Height * this.m_Map.TileSizeY;
						}

						// The player is placed only on the first render, so later resizes keep the
						// current grid position. Max_Y / 8 is integer division.
						if (this.m_Map.IsFirstStartup)
						{
							this.m_Player.X = this.m_Map.PlayerStartPosition;
							this.m_Player.Y = this.m_Map.Max_Y / 8;
							this.m_Map.IsFirstStartup = false;
						}
					}
					catch (Exception ex)
					{
						Globals.Log("HoverCraft.RenderGameObject() " + ex);
					}
				});
			}
			catch (Exception ex)
			{
				Globals.Log("HoverCraft.RenderGameObject() outer " + ex);
			}
		}

		/// <summary>
		/// Hides the page, records the highscore, then raises the won or lost event according to
		/// m_Won.
		/// </summary>
		private void GameFinished()
		{
			PageHandler.HidePage("Hovercraft.GameFinished()");

			this.HandleHighscore();

			if (this.m_Won)
			{
				MinigameHandler.RaiseMiniGameWon();
			}
			else
			{
				MinigameHandler.RaiseMiniGameLost();
			}
		}

		/// <summary>
		/// Acts only in testing mode and keeps the best survival time in seconds under the key
		/// "Highscore|Airplane". It writes both the saved properties and the in-memory GameStatuses
		/// entry.
		/// </summary>
		private async void HandleHighscore()
		{
			if (Globals.IsTesting)
			{
				try
				{
					object value;
					Application.Current.Properties.TryGetValue("Highscore|" + ETileType.Airplane.ToString(), out value);
					if (value == null)
					{
						// Add
						Application.Current.Properties["Highscore|" + ETileType.Airplane.ToString()] = this.m_Map.ElapsedTime;
						MinigameHandler.GameStatuses.Where(x => x.TileType == ETileType.Airplane).FirstOrDefault().Highscore = this.m_Map.ElapsedTime;
						await Application.Current.SavePropertiesAsync();
					}
					else
					{
						// Update
						if (this.m_Map.ElapsedTime > (int)value)
						{
							Application.Current.Properties["Highscore|" + ETileType.Airplane.ToString()] = this.m_Map.ElapsedTime;
							MinigameHandler.GameStatuses.Where(x => x.TileType == ETileType.Airplane).FirstOrDefault().Highscore = this.m_Map.ElapsedTime;
							await Application.Current.SavePropertiesAsync();
						}
					}
				}
				catch (Exception ex)
				{
					Globals.Log("Hovercraft.GameFinished() Ex: " + ex);
				}
			}
		}

		private void Start_Released(object sender, EventArgs e)
		{
			// Any start press within three seconds of the last one is ignored, and the timestamp
			// is shared across all three buttons.
			if (this.m_LastStart.AddSeconds(3) > DateTime.Now)
			{
				return;
			}

			this.m_LastStart = DateTime.Now;

			this.m_Difficult = 0;
			this.BeginGame();
		}

		private void StartX2_Released(object sender, EventArgs e)
		{
			if (this.m_LastStart.AddSeconds(3) > DateTime.Now)
			{
				return;
			}

			this.m_LastStart = DateTime.Now;

			this.m_Difficult = 1;
			this.BeginGame();
		}

		private void StartX3_Released(object sender, EventArgs e)
		{
			if (this.m_LastStart.AddSeconds(3) > DateTime.Now)
			{
				return;
			}

			this.m_LastStart = DateTime.Now;

			this.m_Difficult = 2;
			this.BeginGame();
		}

		/// <summary>
		/// Start game
		/// </summary>
		private void BeginGame()
		{
			try
			{
				// Gravity is set to Falling before the loop starts. m_IsSetUp stays false while
				// SetupGame adds views, so layout passes triggered in between do not render
				// half-built objects; rendering is then called explicitly.
				this.m_Player.Gravity = GravityType.Falling;
				this.PnlBegin.IsVisible = false;
				this.PnlGameBoard.IsVisible = true;

				this.m_IsSetUp = false;
				this.SetupGame();
				this.m_IsSetUp = true;
				this.RenderGameObjects();

				this.GameLoop();
			}
			catch (Exception ex)
			{
				Globals.Log("HoverCraft.BeginGame() " + ex);
			}
		}

		private void Jump_Pressed(object sender, EventArgs e)
		{
			try
			{
				// Reset every map
				foreach (var item in this.m_Map.MapTiles)
				{
					// Clears PrevIntersected on every tile at each press.
					item.PrevIntersected = false;
				}

				// Fly Up
				this.m_Player.Gravity = GravityType.Jumping;
			}
			catch (Exception ex)
			{
				Globals.Log("HoverCraft.Jump_Pressed() " + ex);
			}
		}

		private void Jump_Released(object sender, EventArgs e)
		{
			try
			{
				// Let go
				if (this.m_Player.Gravity == GravityType.Jumping)
				{
					this.m_Player.Gravity = GravityType.Falling;
					this.m_Player.JumpCounter = 0;
				}
			}
			catch (Exception ex)
			{
				Globals.Log("HoverCraft.Jump_Released() " + ex);
			}
		}

		#endregion
	}
}
