/*
 * Runs a timed platform minigame on a Xamarin.Forms page. After the player picks one of three
 * difficulties, it builds a zigzag of cliffs, one coin and some vertically bouncing enemies on a
 * 50-column grid, and the player must reach the coin before the countdown ends. Positions are kept
 * in grid units on the player and on each tile, and are turned into pixel margins using TileSize
 * and TileSizeY. OnAppearing must run before a start button is pressed, because it creates the
 * player and map that everything else uses. GameLoop ticks about every 50 ms and posts gravity,
 * movement, animation, enemy and timer work to the main thread, while the control handlers only
 * set flags that the tick reads. The first of StartPlayerWon or StartPlayerLost sets m_Finished,
 * which stops the loop, and after four seconds GameFinished reports the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolnoNix.Classes;
using static SolnoNix.Classes.Map;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SolnoNix.Classes.MinigameMapHandler;
using static SolnoNix.Classes.Globals;

namespace SolnoNix.MiniGames
{
	public partial class JumpAcross: ContentPage
	{
		#region Declarations
		/// <summary>
		/// Result read by GameFinished; StartPlayerWon sets it to true and StartPlayerLost sets it
		/// to false on the main thread.
		/// </summary>
		private bool m_Won = false;
		/// <summary>
		/// Set by whichever of StartPlayerWon or StartPlayerLost runs first, so a second call
		/// returns early. The loop also stops when it sees this flag.
		/// </summary>
		private bool m_Finished = false;
		/// <summary>
		/// 0, 1 or 2, set by the easy, normal and hard buttons. It picks the time range in
		/// SetupGame and the enemy count in GenerateMap, and is cast to MinigameHandler.Difficulty
		/// for the drink setup.
		/// </summary>
		private int m_Difficult = 0;
		/// <summary>
		/// False from a jump press until the jump reaches its top. While it is false, touching
		/// ground turns straight into another jump.
		/// </summary>
		private bool m_HasReleasedJump = true;
		private GamePlayer m_Player;
		private MapData m_Map;
		/// <summary>
		/// Makes OnAppearing initialize only once; nothing in this class resets it.
		/// </summary>
		private bool m_OnPage = false;
		private int m_CurrentWidth;
		private int m_CurrentHeight;
		/// <summary>
		/// The previous size lets OnSizeAllocated skip repeated allocations of the same size.
		/// </summary>
		private int m_PreviousWidth;
		private int m_PreviousHeight;
		/// <summary>
		/// Ticks since the displayed timer last stepped; it is reset every 15 ticks.
		/// </summary>
		private int m_TimeCounter;
		/// <summary>
		/// Alternates the coin between its two cached frames on each timer step.
		/// </summary>
		private bool m_RotateCoin;
		/// <summary>
		/// Last X handled by HandlePlayerAnimation, so the walk frames advance only when the player
		/// actually moves.
		/// </summary>
		private int m_PreviousX;
		/// <summary>
		/// False until BeginGame has posted SetupGame; until then OnSizeAllocated ignores every
		/// size.
		/// </summary>
		private bool m_IsSetUp;
		/// <summary>
		/// Starts as DateTime.MinValue, so the first start press always passes the three-second
		/// check.
		/// </summary>
		private DateTime m_LastStart;
		#endregion

		#region Overrides
		/// <summary>
		/// Returning true marks the back press as handled, so the page is not popped by default and
		/// StartExitPage takes over.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			StartExitPage();
			return true;
		}
		#endregion

		#region Initilization

		public JumpAcross()
		{
			InitializeComponent();

			ImgStart.Released += Start_Released;
			ImgStartX2.Released += StartX2_Released;
			ImgStartX3.Released += StartX3_Released;

			// The background image is loaded only when Globals.IsHighGFX is false.
			if (!Globals.IsHighGFX())
				ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);

			ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
			ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_jumpacross, ImageHandler.ImageType.GUI);
			ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_easy, ImageHandler.ImageType.Buttons);
			ImgStartX2.Source = ImageHandler.GetImage(ImageHandler.Images.btn_normal, ImageHandler.ImageType.Buttons);
			ImgStartX3.Source = ImageHandler.GetImage(ImageHandler.Images.btn_hard, ImageHandler.ImageType.Buttons);
			ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_hills, ImageHandler.ImageType.Backgrounds);
			ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);
			ImgScreen.Source = ImageHandler.GetImage(ImageHandler.Images.screen_jump, ImageHandler.ImageType.Graphics);
			ImgScreenHelp.Source = ImageHandler.GetImage(ImageHandler.Images.screen_jump2, ImageHandler.ImageType.Graphics);

			NavigationPage.SetHasNavigationBar(this, false);
			LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
		}

		#endregion

		#region Page Handlers
		protected override void OnAppearing()
		{
			// Later appearances of the same page instance do nothing, so a game in progress is not
			// rebuilt.
			if (m_OnPage) return;
			m_OnPage = true;
			try
			{
				m_Finished = false;

				LblName.Text = MinigameHandler.CurrentPlayer.Name;

				m_Player = new GamePlayer();

				m_Map = new MapData();
				m_Map.ImageScore0.IsVisible = false;

				// The grid is 50 columns wide, and the player fills 5 columns by 4 rows.
				// RenderGameObjects and every collision test derive their sizes from these values.
				m_Map.Max_X = 50;
				m_Map.PlayerHeight = 4;
				m_Map.PlayerWidth = 5;

				m_Map.LblScore.Text = m_Map.Time.ToString();
				m_Map.LblScore.TextColor = Color.Black;

				m_Map.MapTiles = new List<MapData.Tile>();

				// Counts the entries for this minigame in the player's finished list. Once the
				// count exceeds Globals.HardModeCount, the easy button is hidden.
				var completed = MinigameHandler.CurrentPlayer.GamesFinished.Where(x => x == ETileType.JumpAcross.ToString()).Count();
				if (completed > Globals.HardModeCount)
					ImgStart.IsVisible = false;
			}
			catch (Exception e)
			{
				Globals.Log("JumpAcross.OnAppearing() " + e);
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			try
			{
				// Ignores sizes until a game has started, because the sprites and tiles do not
				// exist yet.
				if (!m_IsSetUp) return;

				m_CurrentWidth = (int)width;
				m_CurrentHeight = (int)height;

				// Allocations often repeat the same size; skipping them avoids posting a full
				// re-layout each time.
				if (m_CurrentWidth == m_PreviousWidth && m_CurrentHeight == m_PreviousHeight)
					return;

				m_PreviousWidth = m_CurrentWidth;
				m_PreviousHeight = m_CurrentHeight;

				Globals.GAME_WIDTH = Math.Floor(width);
				Globals.GAME_HEIGHT = Math.Floor(height);

				// RenderGameObjects dereferences all of these objects, so it runs only after
				// SetupGame has created them.
				if (m_Player != null && m_Player.PlayerStand != null &&
					m_Map != null && m_Map.ControllerJump != null &&
					m_Map.ControllerLeft != null && m_Map.ControllerRight != null &&
					m_Map.ImgTimer != null)
					RenderGameObjects();
			}
			catch (Exception e)
			{
				Globals.Log("JumpAcross.OnSizeAllocated() " + e);
			}
		}
		#endregion

		#region GamePlay
		private void SetupGame()
		{
			// The whole setup is posted to the main thread. BeginGame queues RenderGameObjects
			// right after this, and that render needs the tiles and controllers created here.
			Device.BeginInvokeOnMainThread(() =>
			{
				GenerateMap();

				var stack = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.End,
				};

				var leftGrid = new Grid()
				{
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.End
				};

				// The left and right controls share a horizontal stack at the bottom left; jump
				// gets its own grid aligned to the bottom right.
				leftGrid.Children.Add(m_Map.ControllerLeft);
				stack.Children.Add(leftGrid);
				m_Map.ControllerLeft.Pressed += Left_Pressed;
				m_Map.ControllerLeft.Released += Left_Released;

				var rightGrid = new Grid()
				{
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.End
				};

				rightGrid.Children.Add(m_Map.ControllerRight);

				stack.Children.Add(rightGrid);
				m_Map.ControllerRight.Pressed += Right_Pressed;
				m_Map.ControllerRight.Released += Right_Released;

				var jumpGrid = new Grid()
				{
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.End
				};
				jumpGrid.Children.Add(m_Map.ControllerJump);
				PnlBase.Children.Add(jumpGrid);
				m_Map.ControllerJump.Pressed += Jump_Pressed;

				// Tiles are added first, then the timer, the starting grid and the player sprites.
				// Later children draw above earlier ones, so the player appears over the cliffs.
				foreach (var item in m_Map.MapTiles)
				{
					PnlGameBoard.Children.Add(item.TileImage);
				}

				PnlGameBoard.Children.Add(m_Map.TimeComponent);
				PnlGameBoard.Children.Add(m_Map.StartingGrid);

				m_Player.PlayerStand = GetPlayerAnim(PlayerGFX.Standing);
				PnlGameBoard.Children.Add(m_Player.PlayerStand);

				m_Player.PlayerHit = GetPlayerAnim(PlayerGFX.Hit);
				PnlGameBoard.Children.Add(m_Player.PlayerHit);

				m_Player.PlayerDead = GetPlayerAnim(PlayerGFX.Dead);
				PnlGameBoard.Children.Add(m_Player.PlayerDead);

				m_Player.PlayerWalk = GetPlayerAnim(PlayerGFX.Walking);
				PnlGameBoard.Children.Add(m_Player.PlayerWalk);

				m_Player.PlayerWalk2 = GetPlayerAnim(PlayerGFX.Walking2);
				PnlGameBoard.Children.Add(m_Player.PlayerWalk2);

				PnlBase.Children.Add(stack);

				// Hard, normal and easy draw the round time from progressively later, higher
				// ranges. The label shows the full time until the loop starts counting down.
				if (m_Difficult == 2)
				{
					m_Map.Time = Globals.RandomNumber(13, 18);
				}
				else if (m_Difficult == 1)
				{
					m_Map.Time = Globals.RandomNumber(17, 25);
				}
				else
				{
					m_Map.Time = Globals.RandomNumber(25, 32);
				}
				m_Map.LblScore.Text = m_Map.Time.ToString();
			});
		}

		private async void GameLoop()
		{
			await Task.Factory.StartNew(async () =>
				   {
					   Device.BeginInvokeOnMainThread(() =>
					  {
						  // One pass before the countdown lands the player and moves the enemies
						  // into their first positions, so the board looks settled while the
						  // countdown shows.
						  HandleGravity();
						  RenderPlayer();
						  HandlePlayerAnimation();
						  HandleEnemies();

						  m_Map.StartingTimer("3", true);
					  });

					   await Task.Delay(800);

					   Device.BeginInvokeOnMainThread(() =>
					  {
						  m_Map.StartingTimer("2", true);
					  });
					   await Task.Delay(800);

					   Device.BeginInvokeOnMainThread(() =>
					  {
						  m_Map.StartingTimer("1", true);
					  });
					   await Task.Delay(800);

					   Device.BeginInvokeOnMainThread(() =>
					  {
						  m_Map.StartingTimer("GRAB THE COIN!", true);
					  });

					   // The prompt stays up for 1600 ms, twice as long as each number, before
					   // play starts and the player switches to the standing frame.
					   await Task.Delay(1600);
					   Device.BeginInvokeOnMainThread(() =>
					  {
						  m_Map.StartingTimer("", false);
						  m_Player.PlayerAnim(PlayerGFX.Standing);
					  });

					   // Each iteration only queues a tick on the main thread and then waits 50
					   // ms. Ticks therefore run on the UI thread while the wait happens off it.
					   while (!m_Finished && !Globals.Exited)
					   {
						   try
						   {
							   Device.BeginInvokeOnMainThread(() =>
							  {
								  try
								  {
									  // The tick was queued, so an earlier tick or a win may
									  // already have ended the game by the time it runs.
									  if (m_Finished || Globals.Exited) return;

									  HandleGravity();
									  HandlePlayerUpdate();
									  HandlePlayerAnimation();
									  HandleEnemies();

									  m_TimeCounter++;

									  // 15 ticks of at least 50 ms each means a timer step takes
									  // at least 750 ms. For example, Time 20 ends the round after
									  // at least 300 ticks, about 15 s.
									  if (m_TimeCounter >= 15)
									  {
										  m_Map.ElapsedTime++;

										  m_Map.LblScore.Text = (m_Map.Time - m_Map.ElapsedTime).ToString();

										  m_TimeCounter = 0;
										  // GenerateMap adds exactly one finish tile, so
										  // FirstOrDefault finds the coin here.
										  if (m_RotateCoin)
											  m_Map.MapTiles.Where(x => x.IsFinish).FirstOrDefault().TileImage.Source = m_Map.CachedCoin1;
										  else
											  m_Map.MapTiles.Where(x => x.IsFinish).FirstOrDefault().TileImage.Source = m_Map.CachedCoin2;
										  m_RotateCoin = !m_RotateCoin;
									  }

									  if (m_Finished || Globals.Exited) return;

									  // Running out of time counts as a loss through the same path
									  // as touching an enemy.
									  if (m_Map.ElapsedTime >= m_Map.Time)
										  StartPlayerLost();
								  }
								  catch (Exception e)
								  {
									  Globals.Log("JumpAcross.GameLoop() " + e);
								  }
							  });

							   // Stops queuing ticks as soon as the game ends or the app exits.
							   if (m_Finished || Globals.Exited) return;
							   await Task.Delay(50);
						   }
						   catch (Exception e)
						   {
							   Globals.Log("JumpAcross.GameLoop() outer " + e);
						   }
					   }
				   });
		}

		/// <summary>
		/// Moves each enemy one row up or down per step and ends the game if its image overlaps the
		/// player's body. An EnemySpeed of s makes an enemy wait s ticks between moves.
		/// </summary>
		private void HandleEnemies()
		{
			foreach (var enemy in m_Map.MapTiles.Where(x => x.IsEnemy))
			{
				if (enemy.EnemySpeed != 0)
				{
					// Example with EnemySpeed 2: the counter goes 0→1 and then 1→2, each time
					// skipping the move. On the third tick it is reset to 0 and the enemy moves,
					// so it moves once every three ticks.
					if (enemy.EnemyMoveCounter <= enemy.EnemySpeed - 1)
					{
						enemy.EnemyMoveCounter++;
						continue;
					}
					enemy.EnemyMoveCounter = 0;
				}

				// Direction 0 moves down and turns around once Y passes Max_Y − 3; any other value
				// moves up and turns around once Y drops below 3.
				if (enemy.Direction == 0)
				{
					enemy.Y++;
					enemy.TileImage.Margin = new Thickness(enemy.TileImage.Margin.Left, enemy.Y * m_Map.TileSizeY, enemy.TileImage.Margin.Right, enemy.TileImage.Margin.Bottom);
					if (enemy.Y > m_Map.Max_Y - 3)
					{
						enemy.Direction = 1;
					}
				}
				else
				{
					enemy.Y--;
					enemy.TileImage.Margin = new Thickness(enemy.TileImage.Margin.Left, enemy.Y * m_Map.TileSizeY, enemy.TileImage.Margin.Right, enemy.TileImage.Margin.Bottom);
					if (enemy.Y < 3)
					{
						enemy.Direction = 0;
					}
				}

				// Width and Height are assigned after Right and Bottom, so each rectangle ends up
				// as Left, Top, Width and Height. The player box leaves out one tile on the left
				// and the top row, so grazing contact is not a hit.
				var pRect = new Rectangle()
				{
					Left = m_Player.PlayerStand.Margin.Left + m_Map.TileSize,
					Top = m_Player.PlayerStand.Margin.Top + m_Map.TileSizeY,
					Bottom = m_Player.PlayerStand.Margin.Bottom,
					Right = m_Player.PlayerStand.Margin.Right,
					Width = m_Player.PlayerStand.Width - m_Map.TileSize,
					Height = m_Map.TileSizeY * m_Map.PlayerHeight - m_Map.TileSizeY
				};

				var eRect = new Rectangle()
				{
					Left = enemy.TileImage.Margin.Left,
					Top = enemy.TileImage.Margin.Top,
					Bottom = enemy.TileImage.Margin.Bottom,
					Right = enemy.TileImage.Margin.Right,
					Width = enemy.TileImage.Width,
					Height = enemy.TileImage.Height
				};

				// StartPlayerLost ignores repeat calls, so several enemies hitting in one tick end
				// the game only once.
				if (pRect.IntersectsWith(eRect))
				{
					StartPlayerLost();
				}
			}
		}

		/// <summary>
		/// Records the win once, awards drinks, shows the win text and freezes gravity. After 4 s
		/// it hands off to GameFinished on the main thread.
		/// </summary>
		private async void StartPlayerWon()
		{
			if (m_Finished) return;
			m_Finished = true;

			Sound.PlaySound(Sound.SoundsMP3.coin);

			// The Difficulty enum is cast straight from m_Difficult, so values 0 to 2 must match
			// its order.
			MinigameHandler.SetupWinnerDrinks((MinigameHandler.Difficulty)m_Difficult);
			MinigameHandler.WonWithAssign = true;

			Device.BeginInvokeOnMainThread(() =>
			{
				m_Won = true;
				RenderPlayer();
				ImgWinLose.IsVisible = true;
				ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_win, ImageHandler.ImageType.Graphics);
				m_Player.Gravity = GravityType.None;
			});

			// The 4000 ms delay keeps the result on screen before the page is hidden.
			await Task.Factory.StartNew(async () =>
			{
				await Task.Delay(4000);

				Device.BeginInvokeOnMainThread(() =>
				{
					GameFinished();
				});

			});
		}
		/// <summary>
		/// Mirrors StartPlayerWon for a loss: it records the loss, shows the drink text and the
		/// dead frame, and leaves the page after 4 s.
		/// </summary>
		private async void StartPlayerLost()
		{
			if (m_Finished) return;

			m_Finished = true;

			Sound.PlaySound(Sound.SoundsMP3.crash);

			MinigameHandler.SetupLooserDrinks((MinigameHandler.Difficulty)m_Difficult);

			Device.BeginInvokeOnMainThread(() =>
			{
				m_Won = false;
				RenderPlayer();
				ImgWinLose.IsVisible = true;
				ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_lose, ImageHandler.ImageType.Graphics);
				// The bottom banner shows the drink word and count that SetupLooserDrinks has just
				// prepared.
				m_Map.StartingTimerBottom(Globals.DrinkWord() + " " + Globals.GetDrinks(), true);

				m_Player.PlayerAnim(PlayerGFX.Dead);
				m_Player.Gravity = GravityType.None;
			});

			await Task.Factory.StartNew(async () =>
			{
				await Task.Delay(4000);

				Device.BeginInvokeOnMainThread(() =>
				{
					GameFinished();
				});
			});
		}

		/// <summary>
		/// Moves every player sprite to the grid position, but only when it differs from
		/// PlayerStand's margin. The dead and hit sprites follow only while their Opacity is 1.
		/// </summary>
		private void HandlePlayerUpdate()
		{
			if (m_Player.X * m_Map.TileSize != m_Player.PlayerStand.Margin.Left || m_Player.Y * m_Map.TileSizeY != m_Player.PlayerStand.Margin.Top)
			{
				var xm = m_Player.X * m_Map.TileSize;
				var ym = m_Player.Y * m_Map.TileSizeY;

				if (m_Player.PlayerDead.Opacity == 1)
					m_Player.PlayerDead.Margin = new Thickness(xm, ym, m_Player.PlayerDead.Margin.Right, m_Player.PlayerDead.Margin.Bottom);

				if (m_Player.PlayerHit.Opacity == 1)
					m_Player.PlayerHit.Margin = new Thickness(xm, ym, m_Player.PlayerHit.Margin.Right, m_Player.PlayerHit.Margin.Bottom);

				m_Player.PlayerStand.Margin = new Thickness(xm, ym, m_Player.PlayerStand.Margin.Right, m_Player.PlayerStand.Margin.Bottom);
				m_Player.PlayerWalk.Margin = new Thickness(xm, ym, m_Player.PlayerWalk.Margin.Right, m_Player.PlayerWalk.Margin.Bottom);
				m_Player.PlayerWalk2.Margin = new Thickness(xm, ym, m_Player.PlayerWalk2.Margin.Right, m_Player.PlayerWalk2.Margin.Bottom);
			}
		}

		/// <summary>
		/// Sets all five sprites' margins unconditionally; it is used when the game ends so the
		/// final frame sits at the last position.
		/// </summary>
		private void RenderPlayer()
		{
			double xm = m_Player.X * m_Map.TileSize;
			double ym = m_Player.Y * m_Map.TileSizeY;

			m_Player.PlayerDead.Margin = new Thickness(xm, ym, m_Player.PlayerDead.Margin.Right, m_Player.PlayerDead.Margin.Bottom);
			m_Player.PlayerHit.Margin = new Thickness(xm, ym, m_Player.PlayerHit.Margin.Right, m_Player.PlayerHit.Margin.Bottom);
			m_Player.PlayerStand.Margin = new Thickness(xm, ym, m_Player.PlayerStand.Margin.Right, m_Player.PlayerStand.Margin.Bottom);
			m_Player.PlayerWalk.Margin = new Thickness(xm, ym, m_Player.PlayerWalk.Margin.Right, m_Player.PlayerWalk.Margin.Bottom);
			m_Player.PlayerWalk2.Margin = new Thickness(xm, ym, m_Player.PlayerWalk2.Margin.Right, m_Player.PlayerWalk2.Margin.Bottom);
		}

		/// <summary>
		/// Swaps between the walking and standing frames only while the player is on the ground and
		/// X has changed. Odd columns point toward walking and even columns toward standing.
		/// </summary>
		private void HandlePlayerAnimation()
		{
			if (m_Player.Gravity == GravityType.None)
			{
				if (m_PreviousX != m_Player.X)
				{
					// The counter is shared by both branches and the frame changes only above 2.
					// Example from standing: odd X gives 1, even X gives 2, and the next odd X
					// gives 3, which switches to walking and resets the counter.
					if (Globals.IsOdd(m_Player.X))
					{
						if (m_Player.IsStanding)
						{
							m_Player.IsStandingCounter++;
							if (m_Player.IsStandingCounter > 2)
							{
								m_Player.PlayerAnim(PlayerGFX.Walking);
								m_Player.IsStandingCounter = 0;
							}
						}

						m_Player.IsStanding = false;
					}
					else
					{
						if (!m_Player.IsStanding)
						{
							m_Player.IsStandingCounter++;
							if (m_Player.IsStandingCounter > 2)
							{
								m_Player.PlayerAnim(PlayerGFX.Standing);
								m_Player.IsStandingCounter = 0;
							}
						}

						m_Player.IsStanding = true;
					}
					m_PreviousX = m_Player.X;
				}
			}
		}

		/// <summary>
		/// Advances vertical motion for one tick, then checks for sideways movement over ledges,
		/// then turns a held jump into a new jump once grounded. Y grows downward, so rising means
		/// Y--.
		/// </summary>
		private void HandleGravity()
		{
			switch (m_Player.Gravity)
			{
				case GravityType.Falling:
					// Foot strip one row tall directly under the player's 4 rows. It is inset one
					// tile on the left and narrowed by two tiles, so only solid footing counts.
					var pRect = new Rectangle()
					{
						Left = m_Player.PlayerStand.Margin.Left + m_Map.TileSize,
						Top = m_Player.PlayerStand.Margin.Top + (m_Map.PlayerHeight * m_Map.TileSizeY),
						Bottom = m_Player.PlayerStand.Margin.Bottom,
						Right = m_Player.PlayerStand.Margin.Right,
						Width = m_Player.PlayerStand.Width - (m_Map.TileSize * 2),
						Height = m_Map.TileSizeY
					};

					var intersected = false;
					foreach (var tile in m_Map.MapTiles.Where(t => t.IsBlocked || t.IsFinish))
					{
						// Only the top row of a cliff counts for landing. Example: Height 3,
						// TileSizeY 10 gives a 30-unit image, heightCut = 20, and a 10-unit test strip
						// at the top of the cliff.
						var heightCut = (int)((tile.Height - 1) * m_Map.TileSizeY);

						// The coin is tested with the full body and is grown by one row (negative
						// cut), so touching it from the side or while passing through counts.
						// pRect is reused across tiles, so the else branch restores the foot strip
						// for cliffs that come after the coin.
						if (tile.IsFinish)
						{
							heightCut = (int)(-m_Map.TileSizeY);
							pRect.Top = m_Player.PlayerStand.Margin.Top;
							pRect.Height = (m_Map.PlayerHeight * m_Map.TileSizeY);
						}
						else
						{
							pRect.Height = m_Map.TileSizeY;
							pRect.Top = m_Player.PlayerStand.Margin.Top + (m_Map.PlayerHeight * m_Map.TileSizeY);
						}

						var tRect = new Rectangle()
						{
							Left = tile.TileImage.Margin.Left,
							Top = tile.TileImage.Margin.Top,
							Bottom = tile.TileImage.Margin.Bottom,
							Right = tile.TileImage.Margin.Right,
							Width = tile.TileImage.Width,
							Height = tile.TileImage.Height - heightCut
						};

						if (pRect.IntersectsWith(tRect))
						{
							// Snaps the player to stand on the tile: with PlayerHeight 4 and a
							// tile at Y 20, the player's top goes to row 16.
							m_Player.Y = tile.Y - m_Map.PlayerHeight;
							m_Player.Gravity = GravityType.None;
							intersected = true;
							if (tile.IsFinish) StartPlayerWon();
						}
					}

					if (!intersected)
					{
						// With no footing, the player falls one row per tick until the bottom
						// edge, then is clamped to Max_Y − PlayerHeight. If jump is still held,
						// the player bounces straight back up.
						if (m_Player.Y >= (m_Map.Max_Y - m_Map.PlayerHeight))
						{
							if (!m_HasReleasedJump)
								m_Player.Gravity = GravityType.Jumping;
							else
								m_Player.Gravity = GravityType.None;

							m_Player.Y = m_Map.Max_Y - m_Map.PlayerHeight;
						}
						else
						{
							m_Player.Y++;
						}
					}
					break;
				// A jump raises the player one row per tick for 5 ticks, then switches to falling.
				case GravityType.Jumping:
					m_Player.Y--;
					m_Player.JumpCounter++;
					if (m_Player.JumpCounter >= 5)
					{
						// Marking the jump as released at its top means one press gives one jump;
						// nothing else in this class sets the flag back to true.
						m_HasReleasedJump = true;
						m_Player.Gravity = GravityType.Falling;
						m_Player.JumpCounter = 0;
					}
					break;
			}

			switch (m_Player.SideWays)
			{
				case SideWaysType.Left:
					foreach (var tile in m_Map.MapTiles.Where(t => t.IsBlocked || t.IsFinish))
					{
						// Sideways strip at foot level. PlayerWidth / 3 is integer division, so
						// with width 5 it trims exactly one tile from the width.
						var pRect = new Rectangle()
						{
							Left = m_Player.PlayerStand.Margin.Left,
							Top = m_Player.PlayerStand.Margin.Top + (m_Map.PlayerHeight * m_Map.TileSizeY),
							Bottom = m_Player.PlayerStand.Margin.Bottom,
							Right = m_Player.PlayerStand.Margin.Right,
							Width = m_Player.PlayerStand.Width - (m_Map.PlayerWidth / 3) * m_Map.TileSize,
							Height = m_Map.TileSizeY
						};

						if (tile.IsFinish)
						{
							pRect.Top = m_Player.PlayerStand.Margin.Top;
							pRect.Height = (m_Map.PlayerHeight * m_Map.TileSizeY);
						}
						else
						{
							pRect.Top = m_Player.PlayerStand.Margin.Top + (m_Map.PlayerHeight * m_Map.TileSizeY);
							pRect.Height = m_Map.TileSizeY;
						}

						var tRect = new Rectangle()
						{
							Left = tile.TileImage.Margin.Left,
							Top = tile.TileImage.Margin.Top,
							Bottom = tile.TileImage.Margin.Bottom,
							Right = tile.TileImage.Margin.Right,
							Width = tile.TileImage.Width,
							Height = m_Map.TileSizeY
						};

						// Fix for edges hanging.
						if (!pRect.IntersectsWith(tRect) && tile.PrevIntersected)
						{
							// A tile that was underfoot and no longer touches the strip while
							// grounded means the player walked off the edge, so falling starts. On
							// this side the mark is cleared only when falling starts.
							if (m_Player.Gravity == GravityType.None)
							{
								m_Player.Gravity = GravityType.Falling;
								tile.PrevIntersected = false;
							}
						}
						else if (pRect.IntersectsWith(tRect))
						{
							if (m_Player.Gravity != GravityType.Jumping)
								tile.PrevIntersected = true;
							if (tile.IsFinish) StartPlayerWon();
						}
					}
					// X stops at column 0.
					if (m_Player.X <= 0)
						m_Player.X = 0;
					else
						m_Player.X--;
					break;
				case SideWaysType.Right:
					foreach (var tile in m_Map.MapTiles.Where(t => t.IsBlocked || t.IsFinish))
					{
						var pRect = new Rectangle()
						{
							Left = m_Player.PlayerStand.Margin.Left + (m_Map.PlayerWidth / 3) * m_Map.TileSize,
							Top = m_Player.PlayerStand.Margin.Top + (m_Map.PlayerHeight * m_Map.TileSizeY),
							Bottom = m_Player.PlayerStand.Margin.Bottom,
							Right = m_Player.PlayerStand.Margin.Right,
							Width = m_Player.PlayerStand.Width - (m_Map.PlayerWidth / 3) * m_Map.TileSize,
							Height = m_Map.TileSizeY
						};

						if (tile.IsFinish)
						{
							pRect.Top = m_Player.PlayerStand.Margin.Top;
							pRect.Height = (m_Map.PlayerHeight * m_Map.TileSizeY);
						}
						else
						{
							pRect.Top = m_Player.PlayerStand.Margin.Top + (m_Map.PlayerHeight * m_Map.TileSizeY);
							pRect.Height = m_Map.TileSizeY;
						}

						var tRect = new Rectangle()
						{
							Left = tile.TileImage.Margin.Left,
							Top = tile.TileImage.Margin.Top,
							Bottom = tile.TileImage.Margin.Bottom,
							Right = tile.TileImage.Margin.Right,
							Width = tile.TileImage.Width,
							Height = m_Map.TileSizeY
						};

						// Fix for edges hanging.
						if (!pRect.IntersectsWith(tRect) && tile.PrevIntersected)
						{
							// On this side the mark is always cleared, and the loop stops at the
							// first ledge that starts a fall.
							tile.PrevIntersected = false;
							if (m_Player.Gravity == GravityType.None)
							{
								m_Player.Gravity = GravityType.Falling;
								break;
							}
						}
						else if (pRect.IntersectsWith(tRect))
						{
							if (m_Player.Gravity != GravityType.Jumping)
								tile.PrevIntersected = true;
							if (tile.IsFinish) StartPlayerWon();
						}
					}
					// X stops at Max_X − PlayerWidth, which is column 45 with the values set in
					// OnAppearing.
					if (m_Player.X >= m_Map.Max_X - m_Map.PlayerWidth)
						m_Player.X = m_Map.Max_X - m_Map.PlayerWidth;
					else
						m_Player.X++;
					break;
			}

			// A jump pressed while airborne is kept until the player is grounded and then starts
			// immediately.
			if (!m_HasReleasedJump && m_Player.Gravity == GravityType.None)
				m_Player.Gravity = GravityType.Jumping;
		}

		/// <summary>
		/// Converts grid units to pixels from the current game-screen size. It then sizes the
		/// board, sprites, controls and tiles, and places the player on the very first layout.
		/// </summary>
		private void RenderGameObjects()
		{
			try
			{

				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{

						var res = GetGameScreenSize();
						var height = res.Item2;
						var width = res.Item1;

						m_Map.BoardHeight = height;
						m_Map.BoardWidth = width;

						// Example: a width of 1000 over 50 columns gives a TileSize of 20, so each
						// player sprite is 100 wide.
						m_Map.TileSize = (double)width / m_Map.Max_X;
						m_Map.TileSizeY = (double)height / m_Map.Max_Y;

						PnlGameBoard.WidthRequest = (m_Map.TileSize * m_Map.Max_X);
						PnlGameBoard.HeightRequest = (m_Map.TileSizeY * m_Map.Max_Y);

						m_Player.PlayerStand.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
						m_Player.PlayerStand.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;

						m_Player.PlayerDead.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
						m_Player.PlayerDead.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;

						m_Player.PlayerHit.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
						m_Player.PlayerHit.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;

						m_Player.PlayerWalk.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
						m_Player.PlayerWalk.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;

						m_Player.PlayerWalk2.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
						m_Player.PlayerWalk2.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;

						m_Map.ControllerSize = GetControllerSize(Globals.GAME_WIDTH, Globals.GAME_HEIGHT);
						// Controls are square at width / ControllerSize, and the left and right
						// controls are 5 units taller.
						m_Map.ControllerJump.WidthRequest = width / m_Map.ControllerSize;
						m_Map.ControllerJump.HeightRequest = width / m_Map.ControllerSize;
						m_Map.ControllerLeft.WidthRequest = width / m_Map.ControllerSize;
						m_Map.ControllerLeft.HeightRequest = (width / m_Map.ControllerSize) + 5;
						m_Map.ControllerRight.WidthRequest = width / m_Map.ControllerSize;
						m_Map.ControllerRight.HeightRequest = (width / m_Map.ControllerSize) + 5;
						m_Map.ImgTimer.WidthRequest = width / m_Map.ScoreSizeY;
						m_Map.ImgTimer.HeightRequest = width / m_Map.ScoreSizeY;

						foreach (var tile in m_Map.MapTiles)
						{
							// Tiles are positioned by their top-left margin, which is also what
							// every collision rectangle reads back.
							tile.TileImage.Margin = new Thickness(tile.X * m_Map.TileSize, tile.Y * m_Map.TileSizeY, 0, 0);
							tile.TileImage.WidthRequest = tile.Width * m_Map.TileSize;
							tile.TileImage.HeightRequest = tile.Height * m_Map.TileSizeY;
						}

						// The player starts at Y = Max_Y, below the floor. On the first falling
						// tick that finds no tile, the floor clamp lifts the player to Max_Y −
						// PlayerHeight.
						if (m_Map.IsFirstStartup)
						{
							m_Player.X = m_Map.PlayerStartPosition;
							m_Player.Y = m_Map.Max_Y;
							m_Map.IsFirstStartup = false;
						}
					}
					catch (Exception e)
					{
						Globals.Log("JumpAcross.RenderGameObjects() " + e);
					}
				});
			}
			catch (Exception e)
			{
				Globals.Log("JumpAcross.RenderGameObjects() outer " + e);
			}
		}

		/// <summary>
		/// Hides the page first, then raises the won or lost event according to m_Won.
		/// </summary>
		private void GameFinished()
		{
			PageHandler.HidePage("JumpAcross.GameFinished()");
			if (m_Won)
				MinigameHandler.RaiseMiniGameWon();
			else
				MinigameHandler.RaiseMiniGameLost();
		}

		#endregion

		#region Buttons

		private void Start_Released(object sender, EventArgs e)
		{
			// Presses within 3 s of the last accepted start are ignored, so a double tap cannot
			// start two games.
			if (m_LastStart.AddSeconds(3) > DateTime.Now) return;
			m_LastStart = DateTime.Now;
			m_Difficult = 0;
			BeginGame();
		}

		private void StartX2_Released(object sender, EventArgs e)
		{
			if (m_LastStart.AddSeconds(3) > DateTime.Now) return;
			m_LastStart = DateTime.Now;
			m_Difficult = 1;
			BeginGame();
		}

		private void StartX3_Released(object sender, EventArgs e)
		{
			if (m_LastStart.AddSeconds(3) > DateTime.Now) return;
			m_LastStart = DateTime.Now;
			m_Difficult = 2;
			BeginGame();
		}

		/// <summary>
		/// Falling gravity is set before setup, so the first tick settles the player. m_IsSetUp is
		/// raised only after SetupGame is queued, so size changes before then do not render
		/// half-built objects.
		/// </summary>
		private void BeginGame()
		{
			try
			{
				m_Player.Gravity = GravityType.Falling;
				PnlBegin.IsVisible = false;
				PnlGameBoard.IsVisible = true;
				m_IsSetUp = false;
				SetupGame();
				m_IsSetUp = true;
				RenderGameObjects();
				GameLoop();
			}
			catch (Exception e)
			{
				Globals.Log("JumpAcross.BeginGame() " + e);
			}
		}

		/// <summary>
		/// Marks the jump as held and jumps at once if grounded; otherwise HandleGravity starts the
		/// jump on landing.
		/// </summary>
		private void Jump_Pressed(object sender, EventArgs e)
		{
			m_HasReleasedJump = false;
			try
			{
				// Ledge marks left over from the platform being left would otherwise make the
				// player fall off the next platform right after landing.
				foreach (var item in m_Map.MapTiles)
				{
					item.PrevIntersected = false;
				}

				if (m_Player.Gravity == GravityType.None)
				{
					m_Player.Gravity = GravityType.Jumping;
				}
			}
			catch (Exception ex)
			{
				Globals.Log("JumpAcross.Jump_Pressed() " + ex);
			}
		}

		private void Left_Pressed(object sender, EventArgs e)
		{
			try
			{
				// A RotationY of 180 mirrors every sprite to face left; Right_Pressed sets it back
				// to 0.
				m_Player.PlayerStand.RotationY = 180;
				m_Player.PlayerDead.RotationY = 180;
				m_Player.PlayerHit.RotationY = 180;
				m_Player.PlayerWalk.RotationY = 180;
				m_Player.PlayerWalk2.RotationY = 180;
				m_Player.SideWays = SideWaysType.Left;
			}
			catch (Exception ex)
			{
				Globals.Log("JumpAcross.Left_Pressed() " + ex);
			}
		}

		private void Left_Released(object sender, EventArgs e)
		{
			try
			{
				// Releasing stops sideways movement; the facing direction stays as it was.
				m_Player.SideWays = SideWaysType.None;
			}
			catch (Exception ex)
			{
				Globals.Log("JumpAcross.Left_Released() " + ex);

			}
		}

		private void Right_Pressed(object sender, EventArgs e)
		{
			try
			{
				m_Player.PlayerStand.RotationY = 0;
				m_Player.PlayerDead.RotationY = 0;
				m_Player.PlayerHit.RotationY = 0;
				m_Player.PlayerWalk.RotationY = 0;
				m_Player.PlayerWalk2.RotationY = 0;

				m_Player.SideWays = SideWaysType.Right;
			}
			catch (Exception ex)
			{
				Globals.Log("JumpAcross.Right_Pressed() " + ex);

			}
		}

		private void Right_Released(object sender, EventArgs e)
		{
			try
			{
				m_Player.SideWays = SideWaysType.None;
			}
			catch (Exception ex)
			{
				Globals.Log("JumpAcross.Right_Released() " + ex);
			}
		}

		#endregion

		#region Map Generation

		/// <summary>
		/// Builds a zigzag of cliffs from near the bottom upward, reversing direction at each side
		/// edge, until it reaches the top near a side. It then places the coin above the last cliff
		/// and adds enemies according to m_Difficult.
		/// </summary>
		private void GenerateMap()
		{
			// With Max_X 50, the start column is drawn from 10 to 40 and the first cliff sits 3
			// rows above the bottom.
			var currentX = Globals.RandomNumber(10, m_Map.Max_X - 10);
			var currentY = m_Map.Max_Y - 3;
			var current = (SideWaysType)Globals.RandomNumber(1, 2);

			while (true)
			{
				// Generation ends only when the walk is high (Y below 6) and has reached the edge
				// it is heading toward.
				if (currentY < 6 && ((current == SideWaysType.Left && currentX < 5) || (current == SideWaysType.Right && currentX > m_Map.Max_X - 5))) break;

				switch (current)
				{
					case SideWaysType.Left:
						var h = Globals.RandomNumber(2, 3);
						var w = Globals.RandomNumber(4, 7);

						if (currentY < 6 && currentX < 5)
						{
							AddBlock(0, Globals.RandomNumber(currentY - 1, currentY), w, h, false, false);
						}
						else if (currentX < 5)
						{
							// At the left edge the walk climbs 3 rows, unless nothing has been
							// placed yet, and restarts heading right from column 7 or 8.
							if (m_Map.MapTiles.Count > 0)
								currentY -= 3;
							currentX = Globals.RandomNumber(7, 8);
							current = SideWaysType.Right;
						}
						else
						{
							// Cliffs are kept at least at row 5, so a block drawn at Y − 1 stays
							// below the coin and enemy rows near the top.
							if (currentY < 5)
								currentY = 5;
							AddBlock(currentX, Globals.RandomNumber(currentY - 1, currentY), w, h, false, false);
							currentY--;
							// Each cliff is one row higher than the previous one, and the next one
							// shifts left by its own width plus a gap drawn from 3 to 6.
							currentX -= Globals.RandomNumber(3 + w, 6 + w);
						}
						break;
					case SideWaysType.Right:
						var h2 = Globals.RandomNumber(2, 3);
						var w2 = Globals.RandomNumber(4, 7);

						if (currentY < 6 && currentX > m_Map.Max_X - 5)
						{
							AddBlock((m_Map.Max_X - w2), Globals.RandomNumber(currentY - 1, currentY), w2, h2, false, false);
						}
						else if (currentX > m_Map.Max_X - 5)
						{
							if (m_Map.MapTiles.Count > 0)
								currentY -= 3;
							currentX = m_Map.Max_X - Globals.RandomNumber(7, 8);
							current = SideWaysType.Left;
						}
						else
						{
							if (currentY < 5)
								currentY = 5;
							AddBlock(currentX, Globals.RandomNumber(currentY - 1, currentY), w2, h2, false, false);
							currentY--;
							// Example: a cliff at X 20 with width 5 moves the next X to 28 through
							// 31, leaving a 3- to 6-column gap.
							currentX += Globals.RandomNumber(3 + w2, 6 + w2);
						}
						break;
				}
			}

			// The coin is kept between column 10 and Max_X − 3, and 3 rows above the last level.
			// If that drops below row 3, it is pinned to row 1.
			if (currentX < 10)
				currentX = 10;
			else if (currentX > m_Map.Max_X - 3)
				currentX = m_Map.Max_X - 3;

			currentY -= 3;

			if (currentY < 3) currentY = 1;

			AddBlock(currentX, currentY, 3, 2, true, false);

			int enemySize = 3;
			int enemyX = 0;

			// The left-half enemies use columns 1 to 20 and the right-half enemies use columns 32
			// to 47 with Max_X 50. All of them start in rows 1 to 5. These first two are optional
			// at every difficulty.
			if (Globals.RandomNumber(1, 2) == 1)
			{
				enemySize = Globals.RandomNumber(3, 5);
				enemyX = Globals.RandomNumber(1, m_Map.Max_X / 2 - 5);
				AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);
			}

			if (Globals.RandomNumber(1, 2) == 1)
			{
				enemySize = Globals.RandomNumber(3, 5);
				enemyX = Globals.RandomNumber(m_Map.Max_X / 2 + 7, m_Map.Max_X - 3);
				AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);
			}

			// Hard adds two guaranteed enemies up to size 6, plus two more that depend on
			// RandomNumber(1, 2).
			if (m_Difficult == 2)
			{
				enemySize = Globals.RandomNumber(3, 6);
				enemyX = Globals.RandomNumber(1, m_Map.Max_X / 2 - 5);
				AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);

				enemySize = Globals.RandomNumber(3, 6);
				enemyX = Globals.RandomNumber(m_Map.Max_X / 2 + 7, m_Map.Max_X - 3);
				AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);

				if (Globals.RandomNumber(1, 2) == 1)
				{
					enemySize = Globals.RandomNumber(3, 5);
					enemyX = Globals.RandomNumber(1, m_Map.Max_X / 2 - 5);
					AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);
				}

				if (Globals.RandomNumber(1, 2) == 1)
				{
					enemySize = Globals.RandomNumber(3, 5);
					enemyX = Globals.RandomNumber(m_Map.Max_X / 2 + 7, m_Map.Max_X - 3);
					AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);
				}
			}
			else if (m_Difficult == 1)
			{
				// Normal adds one guaranteed left enemy, plus three that appear only when
				// RandomNumber(1, 6) returns 1.
				enemySize = Globals.RandomNumber(3, 5);
				enemyX = Globals.RandomNumber(1, m_Map.Max_X / 2 - 5);
				AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);

				if (Globals.RandomNumber(1, 6) == 1)
				{
					enemySize = Globals.RandomNumber(3, 5);
					enemyX = Globals.RandomNumber(m_Map.Max_X / 2 + 7, m_Map.Max_X - 3);
					AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);
				}

				if (Globals.RandomNumber(1, 6) == 1)
				{
					enemySize = Globals.RandomNumber(2, 4);
					enemyX = Globals.RandomNumber(1, m_Map.Max_X / 2 - 5);
					AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);
				}

				if (Globals.RandomNumber(1, 6) == 1)
				{
					enemySize = Globals.RandomNumber(2, 4);
					enemyX = Globals.RandomNumber(m_Map.Max_X / 2 + 7, m_Map.Max_X - 3);
					AddBlock(enemyX, Globals.RandomNumber(1, 5), enemySize, enemySize, false, true);
				}
			}
		}

		/// <summary>
		/// Adds one tile to the map: the coin when isWin is set, an enemy when isMonster is set,
		/// and otherwise a grass cliff. Sizes are in grid units.
		/// </summary>
		private void AddBlock(int x, int y, int width, int height, bool isWin, bool isMonster)
		{
			if (isWin)
			{
				m_Map.MapTiles.Add(new MapData.Tile()
				{
					TileImage = new Image()
					{
						Source = m_Map.CachedCoin1,
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Start,
						Aspect = Aspect.Fill
					},
					X = x,
					Y = y,
					Width = width,
					Height = height,
					IsBlocked = false,
					IsFinish = true
				});
			}
			else if (isMonster)
			{
				// Enemies are square, with Height taken from width. EnemySpeed is drawn from
				// RandomNumber(0, 2), where 0 moves on every tick.
				m_Map.MapTiles.Add(new MapData.Tile()
				{

					TileImage = new Image()
					{
						Source = ImageHandler.GetImage(ImageHandler.Images.enemy_spiky2, ImageHandler.ImageType.Graphics),
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Start,
						Aspect = Aspect.Fill
					},
					X = x,
					Y = y,
					Width = width,
					Height = width,
					IsBlocked = false,
					IsFinish = false,
					IsEnemy = isMonster,
					EnemySpeed = Globals.RandomNumber(0, 2)
				});
			}
			else
			{
				ImageSource source;
				if (Globals.RandomNumber(1, 2) == 1)
				{
					source = ImageHandler.GetImage(ImageHandler.Images.grass_cliff, ImageHandler.ImageType.Graphics);
				}
				else
				{
					source = ImageHandler.GetImage(ImageHandler.Images.grass_cliff, ImageHandler.ImageType.Graphics);
				}
				// Cliff tiles set only their image and geometry here; HandleGravity counts a tile
				// as footing only if IsBlocked or IsFinish is true.
				m_Map.MapTiles.Add(new MapData.Tile()
				{

					TileImage = new Image()
					{
						Source = source,
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Start,
						Aspect = Aspect.Fill
					},
					X = x,
					Y = y,
					Width = width,
					Height = height
				});
			}
		}
		#endregion
	}
}
