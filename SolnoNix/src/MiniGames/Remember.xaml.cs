/*
 * Runs a memory mini-game page: the player picks a difficulty, sees six distinct items during a
 * short countdown, and must then find those six among twelve slots. A start button sets
 * m_Difficult and calls RenderGame. RenderGame draws the items into m_Used and m_Correct1-6 and,
 * when its background countdown reaches zero, calls RenderFinalGame on the main thread.
 * RenderFinalGame scatters the items among distractors on the answer grid and tags each slot's
 * StyleId with its item name. Start_Released scores taps only while m_Started is true, comparing
 * StyleId with m_Used; six hits win and three misses lose, and after a delay GameFinished hides
 * the page and raises the won or lost event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SolnoNix.Classes;
using SolnoNix.Controls;

namespace SolnoNix.MiniGames
{
  public partial class Remember : ContentPage
  {
    /// <summary>
    /// Seconds left in the memorize countdown; RenderGame sets it from the chosen difficulty, and
    /// its background loop counts it down to zero before the answer grid appears.
    /// </summary>
    int m_Time = 10;
    /// <summary>
    /// Pictures the game can show. The member name, not its number, is what gets passed to
    /// ImageHandler.GetImage, stored in a slot's StyleId and compared on a tap. none = 0 keeps the
    /// real items at 1 and up, matching the lower bound of 1 in every RandomNumber draw below.
    /// </summary>
    enum Things
    { 
      none = 0,
      asteroid_1,
      backpack,
      bunny_3,
      bunny_brown_4,
      chest_boom,
      chest_doubledamage,
      choper,
      clover,      
      ene3_stand,
      feather,
      ene2_stand,
      ene_walk,
      ship1,
      ufo_2,
      chest_coin,
      arrow,
      coin,
      enemy_cockroach1,
      enemy_cockroach3,
      funny,
      planet1,
      planet2,
      planet3,
      planet4,
      planet5,
      ring,
      ship3,
      ufo_3,
    };

    /// <summary>
    /// Set only on the sixth correct tap; GameFinished reads it to choose between raising the won
    /// event and the lost event.
    /// </summary>
    bool m_Won = false;
    /// <summary>
    /// 0, 1 or 2 from the three start buttons; it picks the countdown range and is cast to
    /// MinigameHandler.Difficulty when drinks are set up, so these numbers must line up with that
    /// enum.
    /// </summary>
    int m_Difficult = 0;
    /// <summary>
    /// Gate for answer taps: false while the items are being memorized, true once the countdown
    /// ends, and false again as soon as the game is won or lost, so Start_Released ignores every
    /// tap outside that window.
    /// </summary>
    bool m_Started = false;
    /// <summary>
    /// Time of the last accepted start-button press; at its default DateTime.MinValue the first
    /// press always passes the three-second check.
    /// </summary>
    DateTime m_LastStart;
    
    /// <summary>
    /// The six items to remember, drawn in RenderGame and placed again by RenderFinalGame, where
    /// round i of its loop places m_CorrectI.
    /// </summary>
    Things m_Correct1 = Things.none;
    Things m_Correct2 = Things.none;
    Things m_Correct3 = Things.none;
    Things m_Correct4 = Things.none;
    Things m_Correct5 = Things.none;
    Things m_Correct6 = Things.none;

    List<Things> m_Things = new List<Things>();
    /// <summary>
    /// Upper bound handed to RandomNumber when drawing an item; with none at 0, the enum's 28 real
    /// members are numbered 1 to 28.
    /// </summary>
    int ObjectCounts = 28;
    /// <summary>
    /// The six drawn items in draw order. RenderGame's do-while loops check it to keep the six
    /// distinct, RenderFinalGame checks it so no distractor repeats a correct item, and
    /// Start_Released and ShowCorrectOnLost compare slot StyleIds against it.
    /// </summary>
    List<Things> m_Used = new List<Things>();
    
    /// <summary>
    /// Set on the first OnAppearing so the setup there runs once per page instance, even if the
    /// page appears again.
    /// </summary>
    bool m_OnPage = false;
    /// <summary>
    /// Count of correct taps; reaching 6 wins. Each slot can add at most one, because a tap clears
    /// its StyleId.
    /// </summary>
    int m_Answers = 0;
    /// <summary>
    /// Time of the last handled answer tap, used for the 300 ms debounce in Start_Released.
    /// </summary>
    DateTime m_Last;

    /// <summary>
    /// Returning true marks the back press as handled, so the page is not popped; leaving goes
    /// through Globals.StartExitPage instead.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
      Globals.StartExitPage();
      return true;
    }

    /// <summary>
    /// Loads every static picture, wires the buttons and sets font sizes; no game state is drawn
    /// here, which waits for a start button.
    /// </summary>
    public Remember()
    {
      InitializeComponent();

      // The background picture is only assigned when IsHighGFX is false.
      if (!Globals.IsHighGFX())
      {
        ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_blue, ImageHandler.ImageType.Backgrounds);
      }
      ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
      ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_remember, ImageHandler.ImageType.GUI);      
      ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);

      // The three start buttons pick difficulty 0, 1 and 2 and act on release.
      ImgStart.Released += ImgStart_Released;
      ImgStartX2.Released += ImgStartX2_Released;
      ImgStartX3.Released += ImgStartX3_Released;

      // All twelve answer slots share one handler and answer on press; the handler tells them
      // apart through the sender's StyleId and ClassId.
      ImgBook1Last.Pressed += Start_Released;
      ImgBook2Last.Pressed += Start_Released;
      ImgBook3Last.Pressed += Start_Released;
      ImgBook4Last.Pressed += Start_Released;
      ImgBook5Last.Pressed += Start_Released;
      ImgBook6Last.Pressed += Start_Released;
      ImgBook7Last.Pressed += Start_Released;
      ImgBook8Last.Pressed += Start_Released;
      ImgBook9Last.Pressed += Start_Released;
      ImgBook10Last.Pressed += Start_Released;
      ImgBook11Last.Pressed += Start_Released;
      ImgBook12Last.Pressed += Start_Released;

      // start off that some components should have no sound
      ImgBook1.UseSound = false;
      ImgBook2.UseSound = false;
      ImgBook3.UseSound = false;
      ImgBook4.UseSound = false;
      ImgBook5.UseSound = false;
      ImgBook6.UseSound = false;
      ImgBook7.UseSound = false;
      ImgBook8.UseSound = false;
      ImgBook9.UseSound = false;
      ImgBook10.UseSound = false;
      ImgBook11.UseSound = false;
      ImgBook12.UseSound = false;

      ImgBook1Last.UseSound = false;
      ImgBook2Last.UseSound = false;
      ImgBook3Last.UseSound = false;
      ImgBook4Last.UseSound = false;
      ImgBook5Last.UseSound = false;
      ImgBook6Last.UseSound = false;
      ImgBook7Last.UseSound = false;
      ImgBook8Last.UseSound = false;
      ImgBook9Last.UseSound = false;
      ImgBook10Last.UseSound = false;
      ImgBook11Last.UseSound = false;
      ImgBook12Last.UseSound = false;

      // Button art for the three difficulties, easy to hard, matching m_Difficult 0, 1 and 2 in
      // the handlers below.
      ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_easy, ImageHandler.ImageType.Buttons);
      ImgStartX2.Source = ImageHandler.GetImage(ImageHandler.Images.btn_normal, ImageHandler.ImageType.Buttons);
      ImgStartX3.Source = ImageHandler.GetImage(ImageHandler.Images.btn_hard, ImageHandler.ImageType.Buttons);

      // The three hearts are the lives; Start_Released hides them from ImgLife3 down to ImgLife1,
      // and hiding the last one loses the game.
      ImgLife1.Source = ImageHandler.GetImage(ImageHandler.Images.heart, ImageHandler.ImageType.Graphics);
      ImgLife2.Source = ImageHandler.GetImage(ImageHandler.Images.heart, ImageHandler.ImageType.Graphics);
      ImgLife3.Source = ImageHandler.GetImage(ImageHandler.Images.heart, ImageHandler.ImageType.Graphics);

      ImgScreen.Source = ImageHandler.GetImage(ImageHandler.Images.screen_remember2, ImageHandler.ImageType.Graphics);
      ImgScreenHelp.Source = ImageHandler.GetImage(ImageHandler.Images.screen_remember, ImageHandler.ImageType.Graphics);

      ImgTime.Source = ImageHandler.GetImage(ImageHandler.Images.timer, ImageHandler.ImageType.Graphics);

      Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

      LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);

      LblStart2.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);

      LblTime.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
    }

    /// <summary>
    /// Hard start: difficulty 2. Like the other two start handlers, it ignores presses within three
    /// seconds of the last accepted one, so a double tap cannot run RenderGame twice and draw a
    /// second set of items.
    /// </summary>
    private void ImgStartX3_Released(object sender , EventArgs e)
    {
      if (m_LastStart.AddSeconds(3) > DateTime.Now)
        return;
      m_LastStart = DateTime.Now;

      m_Difficult = 2;
      RenderGame();
    }

    /// <summary>
    /// Normal start: difficulty 1, with the same three-second guard.
    /// </summary>
    private void ImgStartX2_Released(object sender , EventArgs e)
    {
      if (m_LastStart.AddSeconds(3) > DateTime.Now)
        return;
      m_LastStart = DateTime.Now;

      m_Difficult = 1;
      RenderGame();
    }

    /// <summary>
    /// Easy start: difficulty 0, with the same three-second guard; OnAppearing hides this button
    /// once the player has finished this game more than Globals.HardModeCount times.
    /// </summary>
    private void ImgStart_Released(object sender, EventArgs e)
    {
      if (m_LastStart.AddSeconds(3) > DateTime.Now)
        return;
      m_LastStart = DateTime.Now;

      m_Difficult = 0;
      RenderGame();
    }

    /// <summary>
    /// Memorize phase: hides the start page, sets the countdown, draws six distinct items and shows
    /// each on one slot of its pair. It then counts down off the UI thread and, at zero, opens the
    /// answer phase through RenderFinalGame. Any exception is logged, not rethrown.
    /// </summary>
    async void RenderGame()
    {
      try
      {
        ImgPage.Source = null;
        ImgHeader.IsVisible = false;
        PnlName.IsVisible = false;

        // Countdown length by difficulty: easy draws from RandomNumber(8, 10), normal from (4, 6)
        // and hard from (2, 3), so harder levels leave less time to memorize.
        if (m_Difficult == 0)
          m_Time = Globals.RandomNumber(8, 10);
        else if (m_Difficult == 1)
          m_Time = Globals.RandomNumber(4, 6);
        else
          m_Time = Globals.RandomNumber(2, 3);

        PnlTimer.IsVisible = true;
        PnlStart.IsVisible = false;

        // Each item after the first is redrawn until it is not yet in m_Used, which keeps the six
        // distinct; the int from RandomNumber(1, ObjectCounts) is cast straight to Things.
        m_Correct1 = (Things)Globals.RandomNumber(1, ObjectCounts);
        m_Used.Add(m_Correct1);
        do
        {
          m_Correct2 = (Things)Globals.RandomNumber(1, ObjectCounts);
        } while (m_Used.Contains(m_Correct2));
        m_Used.Add(m_Correct2);
        do
        {
          m_Correct3 = (Things)Globals.RandomNumber(1, ObjectCounts);
        } while (m_Used.Contains(m_Correct3));
        m_Used.Add(m_Correct3);
        do
        {
          m_Correct4 = (Things)Globals.RandomNumber(1, ObjectCounts);
        } while (m_Used.Contains(m_Correct4));
        m_Used.Add(m_Correct4);
        do
        {
          m_Correct5 = (Things)Globals.RandomNumber(1, ObjectCounts);
        } while (m_Used.Contains(m_Correct5));
        m_Used.Add(m_Correct5);
        do
        {
          m_Correct6 = (Things)Globals.RandomNumber(1, ObjectCounts);
        } while (m_Used.Contains(m_Correct6));
        m_Used.Add(m_Correct6);


        // Item k goes to slot 2k-1 or 2k depending on one RandomNumber(1, 2) draw, e.g. m_Correct3
        // lands on ImgBook5 or ImgBook6; the other slot of the pair gets no new source here.
        if (Globals.RandomNumber(1, 2) == 1)
          ImgBook1.Source = ImageHandler.GetImage(m_Correct1.ToString(), ImageHandler.ImageType.Graphics);
        else
          ImgBook2.Source = ImageHandler.GetImage(m_Correct1.ToString(), ImageHandler.ImageType.Graphics);

        if (Globals.RandomNumber(1, 2) == 1)
          ImgBook3.Source = ImageHandler.GetImage(m_Correct2.ToString(), ImageHandler.ImageType.Graphics);
        else
          ImgBook4.Source = ImageHandler.GetImage(m_Correct2.ToString(), ImageHandler.ImageType.Graphics);

        if (Globals.RandomNumber(1, 2) == 1)
          ImgBook5.Source = ImageHandler.GetImage(m_Correct3.ToString(), ImageHandler.ImageType.Graphics);
        else
          ImgBook6.Source = ImageHandler.GetImage(m_Correct3.ToString(), ImageHandler.ImageType.Graphics);

        if (Globals.RandomNumber(1, 2) == 1)
          ImgBook7.Source = ImageHandler.GetImage(m_Correct4.ToString(), ImageHandler.ImageType.Graphics);
        else
          ImgBook8.Source = ImageHandler.GetImage(m_Correct4.ToString(), ImageHandler.ImageType.Graphics);

        if (Globals.RandomNumber(1, 2) == 1)
          ImgBook9.Source = ImageHandler.GetImage(m_Correct5.ToString(), ImageHandler.ImageType.Graphics);
        else
          ImgBook10.Source = ImageHandler.GetImage(m_Correct5.ToString(), ImageHandler.ImageType.Graphics);

        if (Globals.RandomNumber(1, 2) == 1)
          ImgBook11.Source = ImageHandler.GetImage(m_Correct6.ToString(), ImageHandler.ImageType.Graphics);
        else
          ImgBook12.Source = ImageHandler.GetImage(m_Correct6.ToString(), ImageHandler.ImageType.Graphics);

        // Showing PnlGame and turning its input back on makes the memorize grid visible for the
        // countdown; RenderFinalGame hides it again.
        PnlGame.IsVisible = true;
        PnlGame.InputTransparent = false;
        // The countdown runs on a background task, and each step goes back to the main thread for
        // the label. It decrements before showing, so with m_Time = 3 the label reads 2, 1, 0
        // about a second apart, and the answer phase opens after roughly three seconds.
        await Task.Factory.StartNew(async () =>
        {
          while (m_Time > 0)
          {
            m_Time--;
            Device.BeginInvokeOnMainThread(() =>
            {
              LblTime.Text = m_Time.ToString();
            });
            await Task.Delay(1000);
          }
          // The end-of-countdown UI changes run on the main thread: answer taps are enabled, the
          // timer hides, the lives panel shows and the answer grid is built.
          Device.BeginInvokeOnMainThread(() =>
          {
            m_Started = true;
            LblTime.IsVisible = false;
            ImgTime.IsVisible = false;
            PnlGameInfo.IsVisible = true;

            RenderFinalGame();
          });

          // The plop sound is played from the background task once the switch to the answer phase
          // has been queued.
          Sound.PlaySound(Sound.SoundsMP3.plop);
        });
      }
      catch (Exception Ex)
      {
        Globals.Log("Remember.RenderGame() Ex: " + Ex.ToString());
      }
    }

    /// <summary>
    /// Answer phase: puts the six remembered items on six distinct random slots of the 1-12 answer
    /// grid. It fills the other six slots with distinct items that are not among the remembered
    /// ones, then swaps the memorize panel for the answer panel.
    /// </summary>
    void RenderFinalGame()
    {      
      try
      {
        int R = 0;
        List<int> Used = new List<int>();

        // Draws slot numbers with RandomNumber(1, 12), retrying any number already in Used. Round
        // i places m_CorrectI, so draws of 7, 7, 2 would put m_Correct1 on slot 7 and, after the
        // retry, m_Correct2 on slot 2.
        for (int i = 1; i <= 6; i++)
        {
          R = 0;
          do
          {
            R = Globals.RandomNumber(1, 12);
          } while (Used.Contains(R));
          Used.Add(R);

          if (i == 1)
            SetRealImage(R, m_Correct1);
          else if (i == 2)
            SetRealImage(R, m_Correct2);
          else if (i == 3)
            SetRealImage(R, m_Correct3);
          else if (i == 4)
            SetRealImage(R, m_Correct4);
          else if (i == 5)
            SetRealImage(R, m_Correct5);
          else if (i == 6)
            SetRealImage(R, m_Correct6);
        }

        // NormalUsed keeps the distractors unique among themselves. Checking m_Used keeps them
        // from matching a correct item, which would make a wrong slot count as right.
        List<Things> NormalUsed = new List<Things>();
        Things T;

        // Every slot number not taken by a correct item gets one distractor, so all twelve slots
        // end up with a picture and a StyleId set to an item name.
        for (int i = 1; i <= 12; i++)
        {
          if (!Used.Contains(i))
          {
            do
            {
              T = (Things)Globals.RandomNumber(1, ObjectCounts);
            } while (m_Used.Contains(T) || NormalUsed.Contains(T));
            NormalUsed.Add(T);

            // Same assignment as SetRealImage: the picture and StyleId both come from the item
            // name, and the StyleId is what Start_Released compares.
            switch (i)
            {
              case 1:
                ImgBook1Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook1Last.StyleId = T.ToString();
                break;
              case 2:
                ImgBook2Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook2Last.StyleId = T.ToString();
                break;
              case 3:
                ImgBook3Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook3Last.StyleId = T.ToString();
                break;
              case 4:
                ImgBook4Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook4Last.StyleId = T.ToString();
                break;
              case 5:
                ImgBook5Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook5Last.StyleId = T.ToString();
                break;
              case 6:
                ImgBook6Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook6Last.StyleId = T.ToString();
                break;
              case 7:
                ImgBook7Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook7Last.StyleId = T.ToString();
                break;
              case 8:
                ImgBook8Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook8Last.StyleId = T.ToString();
                break;
              case 9:
                ImgBook9Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook9Last.StyleId = T.ToString();
                break;
              case 10:
                ImgBook10Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook10Last.StyleId = T.ToString();
                break;
              case 11:
                ImgBook11Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook11Last.StyleId = T.ToString();
                break;
              case 12:
                ImgBook12Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
                ImgBook12Last.StyleId = T.ToString();
                break;              
            }            
          }
        }

        // InputTransparent is toggled along with visibility so the hidden memorize panel takes no
        // taps and the answer panel does.
        PnlGame.IsVisible = false;
        PnlGame.InputTransparent = true;
        PnlGameLast.IsVisible = true;
        PnlGameLast.InputTransparent = false;
      }
      catch (Exception Ex)
      {
        Globals.Log("Remember.RenderFinalGame() Ex: " + Ex.ToString());
      }
    }

    /// <summary>
    /// Shows item T on answer slot s (1-12) and stores its name in that slot's StyleId, which
    /// Start_Released and HandleShowCorrectOnLost later compare against m_Used; any other value of
    /// s changes nothing.
    /// </summary>
    void SetRealImage(int s, Things T)
    {
      switch (s)
      {
        case 1:
          ImgBook1Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook1Last.StyleId = T.ToString();
          break;
        case 2:
          ImgBook2Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook2Last.StyleId = T.ToString();
          break;
        case 3:
          ImgBook3Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook3Last.StyleId = T.ToString();
          break;
        case 4:
          ImgBook4Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook4Last.StyleId = T.ToString();
          break;
        case 5:
          ImgBook5Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook5Last.StyleId = T.ToString();
          break;
        case 6:
          ImgBook6Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook6Last.StyleId = T.ToString();
          break;
        case 7:
          ImgBook7Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook7Last.StyleId = T.ToString();
          break;
        case 8:
          ImgBook8Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook8Last.StyleId = T.ToString();
          break;
        case 9:
          ImgBook9Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook9Last.StyleId = T.ToString();
          break;
        case 10:
          ImgBook10Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook10Last.StyleId = T.ToString();
          break;
        case 11:
          ImgBook11Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook11Last.StyleId = T.ToString();
          break;
        case 12:
          ImgBook12Last.Source = ImageHandler.GetImage(T.ToString(), ImageHandler.ImageType.Graphics);
          ImgBook12Last.StyleId = T.ToString();
          break;
      }
    }
    /// <summary>
    /// One-time setup: shows the player's name, starts the background music, fills m_Things and
    /// hides the easy button for experienced players.
    /// </summary>
    protected override void OnAppearing()
    {
      // keep this, the part below makes a loop
      if (m_OnPage == true)
        return;
      m_OnPage = true;

      try
      {
        // Any exception while reading the current player's name is swallowed, so the rest of the
        // setup still runs.
        LblName.Text = MinigameHandler.CurrentPlayer.Name;
      }
      catch
      {

      }


      Sound.PlaySound(Sound.SoundsMP3.bkg_moles);

      // setting things up in the list      
      m_Things.Add(Things.asteroid_1);
      m_Things.Add(Things.backpack);
      m_Things.Add(Things.bunny_3);
      m_Things.Add(Things.bunny_brown_4);
      m_Things.Add(Things.chest_boom);
      m_Things.Add(Things.chest_doubledamage);
      m_Things.Add(Things.choper);
      m_Things.Add(Things.clover);
      m_Things.Add(Things.ene2_stand);
      m_Things.Add(Things.ene3_stand);
      m_Things.Add(Things.ene_walk);
      m_Things.Add(Things.feather);
      m_Things.Add(Things.ship1);
      m_Things.Add(Things.ufo_2);
      m_Things.Add(Things.chest_coin);
      m_Things.Add(Things.arrow);
      m_Things.Add(Things.coin);
      m_Things.Add(Things.enemy_cockroach1);
      m_Things.Add(Things.enemy_cockroach3);
      m_Things.Add(Things.funny);
      m_Things.Add(Things.planet1);
      m_Things.Add(Things.planet2);
      m_Things.Add(Things.planet3);
      m_Things.Add(Things.planet4);
      m_Things.Add(Things.planet5);
      m_Things.Add(Things.ring);
      m_Things.Add(Things.ship3);
      m_Things.Add(Things.ufo_3);
      m_Things.Add(Things.ufo_2);


      // Counts the entries in the player's GamesFinished equal to the Remember tile name; above
      // Globals.HardModeCount the easy start is hidden, leaving normal and hard. E.g. with
      // HardModeCount 5, the sixth finish hides it.
      if (MinigameHandler.CurrentPlayer.GamesFinished.Where(x => x == Map.ETileType.Remember.ToString()).Count() > Globals.HardModeCount)
      {
        ImgStart.IsVisible = false;
      }
    }

    void Start_Pressed(object sender, EventArgs e)
    {
      
    }
    
    /// <summary>
    /// Handles a tap on an answer slot. Taps count only while m_Started is true and at least 300 ms
    /// apart. A slot whose StyleId is in m_Used is marked correct, any other slot is marked wrong
    /// and costs a life, and either way its StyleId is cleared so it cannot be scored again.
    /// </summary>
    async void Start_Released(object sender, EventArgs e)
    {
      if (!m_Started)
        return;

      if (m_Last.AddMilliseconds(300) > DateTime.Now)
        return;
      m_Last = DateTime.Now;

      try
      {
        // The constructor attaches this handler only to the twelve ImgBookNLast slots; a failed
        // cast would land in the catch below and be logged.
        ImageEx T = (ImageEx)sender;
                
        // A cleared StyleId marks a slot that has already been answered, so a second tap on it is
        // ignored.
        if (T.StyleId == "")
          return;

        // Matching is by name: the slot's StyleId is compared with each remembered item's name.
        foreach (Things W in m_Used)
        {
          if (T.StyleId == W.ToString())
          {
            // ClassId picks which overlay shows the tick. It is compared as text with "1" to "12",
            // so each slot's ClassId must be its slot number.
            if (T.ClassId == 1.ToString())
            {
              ImgBook1PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 2.ToString())
            {
              ImgBook2PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 3.ToString())
            {
              ImgBook3PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 4.ToString())
            {
              ImgBook4PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 5.ToString())
            {
              ImgBook5PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 6.ToString())
            {
              ImgBook6PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 7.ToString())
            {
              ImgBook7PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 8.ToString())
            {
              ImgBook8PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 9.ToString())
            {
              ImgBook9PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 10.ToString())
            {
              ImgBook10PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 11.ToString())
            {
              ImgBook11PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }
            else if (T.ClassId == 12.ToString())
            {
              ImgBook12PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
            }                        

            T.StyleId = "";

            m_Answers++;
            // The sixth correct tap wins: answers stop, drinks are set up for the chosen
            // difficulty, and GameFinished runs on the main thread after about 3.5 seconds so the
            // win text stays on screen.
            if (m_Answers >= 6)
            {
              Sound.PlaySound(Sound.SoundsMP3.won);
              m_Started = false;
              m_Won = true;
              ImgStatus.Source = ImageHandler.GetImage(ImageHandler.Images.text_win, ImageHandler.ImageType.Graphics);
              ImgStatus.IsVisible = true;

              MinigameHandler.SetupWinnerDrinks((MinigameHandler.Difficulty)m_Difficult);

              await Task.Factory.StartNew(async () =>
              {             
                await Task.Delay(3500);
                Device.BeginInvokeOnMainThread(() =>
                {
                  GameFinished();
                });
              });
            }
            else
            {
              Sound.PlaySound(Sound.SoundsMP3.coin);
            }

            // Returning here keeps a correct tap from falling through to the wrong-answer code
            // below.
            return;
          }
        }

        // Only reached when the slot's name matched no remembered item; the same ClassId lookup
        // shows the cross overlay.
        if (T.ClassId == 1.ToString())
        {
          ImgBook1PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 2.ToString())
        {
          ImgBook2PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 3.ToString())
        {
          ImgBook3PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 4.ToString())
        {
          ImgBook4PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 5.ToString())
        {
          ImgBook5PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 6.ToString())
        {
          ImgBook6PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 7.ToString())
        {
          ImgBook7PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 8.ToString())
        {
          ImgBook8PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 9.ToString())
        {
          ImgBook9PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 10.ToString())
        {
          ImgBook10PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 11.ToString())
        {
          ImgBook11PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 12.ToString())
        {
          ImgBook12PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics);
        }

        T.StyleId = "";

        // Lives go from ImgLife3 to ImgLife2 to ImgLife1, so the third wrong tap loses; the first
        // two only play the wrong sound.
        if (ImgLife3.IsVisible)
        {
          ImgLife3.IsVisible = false;
          Sound.PlaySound(Sound.SoundsWAV.wrong);
        }
        else if (ImgLife2.IsVisible)
        {
          ImgLife2.IsVisible = false;
          Sound.PlaySound(Sound.SoundsWAV.wrong);
        }
        else
        {
          ImgLife1.IsVisible = false;
          Sound.PlaySound(Sound.SoundsMP3.lost);
          ImgStatus.Source = ImageHandler.GetImage(ImageHandler.Images.text_lose, ImageHandler.ImageType.Graphics);
          ImgStatus.IsVisible = true;

          // Losing stops answers and sets up drinks for the chosen difficulty. It then shows the
          // drink count in red, marks the correct slots still unanswered, and calls GameFinished
          // after about 4.5 seconds.
          m_Started = false;
          m_Won = false;
          
          MinigameHandler.SetupLooserDrinks((MinigameHandler.Difficulty)m_Difficult);
          Device.BeginInvokeOnMainThread(() =>
          {
            LblStart2.VerticalOptions = LayoutOptions.Center;
            LblStart2.VerticalTextAlignment = TextAlignment.Center;
            LblStart2.FontAttributes = FontAttributes.Bold;
            LblStart2.Text = Globals.DrinkWord() + " " + Globals.GetDrinks() + "!";
            LblStart2.TextColor = Color.Red;
            ShowCorrectOnLost();
          });
          await Task.Factory.StartNew(async () =>
          {
            await Task.Delay(4500);
            Device.BeginInvokeOnMainThread(() =>
            {
              GameFinished();
            });
          });

        }        
      }
      catch (Exception Ex)
      {
        Globals.Log("Remember.Start_Released() Ex: " + Ex.ToString());
      }
    }

    /// <summary>
    /// After a loss, puts the tick on every slot that still holds a remembered item so the player
    /// sees where the missed ones were. Slots already tapped correctly have lost their StyleId but
    /// already show the tick.
    /// </summary>
    void ShowCorrectOnLost()
    {
      foreach (Things W in m_Used)
      {
        HandleShowCorrectOnLost(ImgBook1Last, W);
        HandleShowCorrectOnLost(ImgBook2Last, W);
        HandleShowCorrectOnLost(ImgBook3Last, W);
        HandleShowCorrectOnLost(ImgBook4Last, W);
        HandleShowCorrectOnLost(ImgBook5Last, W);
        HandleShowCorrectOnLost(ImgBook6Last, W);
        HandleShowCorrectOnLost(ImgBook7Last, W);
        HandleShowCorrectOnLost(ImgBook8Last, W);
        HandleShowCorrectOnLost(ImgBook9Last, W);
        HandleShowCorrectOnLost(ImgBook10Last, W);
        HandleShowCorrectOnLost(ImgBook11Last, W);
        HandleShowCorrectOnLost(ImgBook12Last, W);
      }
    }

    /// <summary>
    /// Shows the correct overlay on T's slot when T's StyleId equals the item's name; T's ClassId
    /// picks which of the twelve overlays, as in Start_Released.
    /// </summary>
    void HandleShowCorrectOnLost(ImageEx T, Things item)
    {
      if (T.StyleId == item.ToString())
      {
        if (T.ClassId == 1.ToString())
        {
          ImgBook1PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 2.ToString())
        {
          ImgBook2PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 3.ToString())
        {
          ImgBook3PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 4.ToString())
        {
          ImgBook4PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 5.ToString())
        {
          ImgBook5PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 6.ToString())
        {
          ImgBook6PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 7.ToString())
        {
          ImgBook7PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 8.ToString())
        {
          ImgBook8PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 9.ToString())
        {
          ImgBook9PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 10.ToString())
        {
          ImgBook10PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 11.ToString())
        {
          ImgBook11PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
        else if (T.ClassId == 12.ToString())
        {
          ImgBook12PressedLast.Source = ImageHandler.GetImage(ImageHandler.Images.correct, ImageHandler.ImageType.Graphics);
        }
      }
    }

    /// <summary>
    /// Hides the page, then raises the won or lost event on MinigameHandler according to m_Won;
    /// WonWithAssign is set before the won event is raised.
    /// </summary>
    void GameFinished()
    {
      PageHandler.HidePage("Remember.GameFinished()");

      if (m_Won == true)
      {
        Classes.MinigameHandler.WonWithAssign = true;
        Classes.MinigameHandler.RaiseMiniGameWon();
      }
      else
        Classes.MinigameHandler.RaiseMiniGameLost();
    }
  }
}
