/*
 * Builds the player list for a new game: the count goes from 1 to 15 and each player gets a
 * PlayerItemEx row with a name box and an avatar. m_TPlayers holds the rows and PnlPlayers
 * displays them in the same order. The add and remove handlers keep m_PlayerCount and
 * LblPlayerCount in step with the list. The first appearance resets to one row, and later
 * appearances only put cleared rows back. Start turns the rows into Globals.Players and opens a
 * GameScreen; Start and Back each have their own three-second debounce.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using SolnoNix.Classes;
using SolnoNix.Controls;

namespace SolnoNix.Pages
{
    public partial class PlayersPage : ContentPage
    {
        /// <summary>
        /// Starts at 0, so the first allocation with a real width rebuilds the panel from
        /// m_TPlayers.
        /// </summary>
        double prevWidth = 0;
        bool m_OnPage = false;
        /// <summary>
        /// Kept equal to m_TPlayers.Count by the add and remove handlers.
        /// </summary>
        int m_PlayerCount = 1;
        List<PlayerItemEx> m_TPlayers = new List<PlayerItemEx>();
        
        public PlayersPage()
        {
            InitializeComponent();
                        
            ImgStart.Released += Start_Released;
            ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_startgame, ImageHandler.ImageType.Buttons);
            ImgDecPlayer.Released += DecPlayer_Released;
            ImgAddPlayer.Released += AddPlayer_Released;
            ImgBack.Released += Back_Pressed;

            ImgAddPlayer.Source = ImageHandler.GetImage(ImageHandler.Images.btn_plus, ImageHandler.ImageType.Buttons);
            ImgDecPlayer.Source = ImageHandler.GetImage(ImageHandler.Images.btn_minus, ImageHandler.ImageType.Buttons);

            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page_small, ImageHandler.ImageType.GUI);
            ImgPage2.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgBack.Source = ImageHandler.GetImage(ImageHandler.Images.btn_close, ImageHandler.ImageType.Buttons);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_players, ImageHandler.ImageType.GUI);

            NavigationPage.SetHasNavigationBar(this, false);
            LblPCount.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
            LblPlayerCount.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
        }
                
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Only width changes rebuild the panel; a change in height alone leaves it untouched.
            if (this.prevWidth != width)
            {
                PnlPlayers.Children.Clear();
                foreach (PlayerItemEx item in this.m_TPlayers)
                {
                    PnlPlayers.Children.Add(item);
                }

                this.prevWidth = width;
            }
        }

        protected override void OnAppearing()
        {
            if (m_OnPage == true)
            {
                // Start_Released cleared the panel; the kept rows come back when the page shows again.
                if (PnlPlayers.Children.Count == 0)
                    this.m_TPlayers.ForEach(PnlPlayers.Children.Add);
                return;
            }
            this.m_OnPage = true;

            // Runs once per page instance and leaves a single empty row labelled "Player 1:".
            this.m_PlayerCount = 1;
            this.m_TPlayers.Clear();
            PnlPlayers.Children.Clear();
            AddAPlayer();
        }

        private void AddAPlayer()
        {
            PlayerItemEx newT = new PlayerItemEx();
            newT.TxtName.Text = "";
            // The label reads m_PlayerCount, so callers must raise the count first: at a count of
            // 2 the handler raises it to 3 and the new row reads "Player 3:".
            newT.LblName.Text =  "Player " + this.m_PlayerCount.ToString() + ":";
            this.m_TPlayers.Add(newT);
            PnlPlayers.Children.Add(newT);
        }

        private void AddPlayer_Released(object sender, EventArgs e)
        {
            // At 15 the tap does nothing.
            if (this.m_PlayerCount >= 15) 
            {
                this.m_PlayerCount = 15;
                return; 
            }
            this.m_PlayerCount++;

            AddAPlayer();
            LblPlayerCount.Text = this.m_PlayerCount.ToString();
        }

        private void DecPlayer_Released(object sender, EventArgs e)
        {
            if (this.m_PlayerCount <= 1) 
            {
                this.m_PlayerCount = 1;
                return; 
            }
            this.m_PlayerCount--;

            // The panel child is removed at an index taken from the list count, before the list
            // shrinks, which relies on the panel holding the same rows in the same order.
            PnlPlayers.Children.RemoveAt(this.m_TPlayers.Count - 1);
            this.m_TPlayers.RemoveAt(this.m_TPlayers.Count - 1);            
            LblPlayerCount.Text = this.m_PlayerCount.ToString();
        }

        /// <summary>
        /// Start and Back keep separate stamps so one does not block the other; both begin at
        /// construction, so early taps are ignored.
        /// </summary>
        private DateTime m_LastBack = DateTime.Now;
        private void Back_Pressed(object sender, EventArgs e)
        {
            if (this.m_LastBack.AddSeconds(3) > DateTime.Now) { return; }
            this.m_LastBack = DateTime.Now;

            PageHandler.HidePage("PlayersPage.Back_Pressed()");
        }

        private DateTime m_Last = DateTime.Now;
        private async void Start_Released(object sender, EventArgs e)
        {
            if (this.m_Last.AddSeconds(3) > DateTime.Now) { return; }
            this.m_Last = DateTime.Now;
            Globals.Exited = false;

            // Fresh lists clear the questions recorded as used in the previous game.
            MiniGames.TrueOrFalse.CachedUsedQuestions = new List<int>();
            MiniGames.Knowledge.CachedUsedQuestions = new List<int>();
            
            Globals.Players.Clear();
            int i = 1;
            foreach (PlayerItemEx item in this.m_TPlayers)
            {
                // The default name is written back into the box, so it shows when the rows come
                // back; i is the 1-based position, so an empty third row becomes "Player 3".
                if (item.TxtName.Text == "" || item.TxtName.Text == null)
                {
                    item.TxtName.Text = "Player " + i.ToString();
                }

                Player p = new Player();
                p.Name = item.TxtName.Text;
                p.Index = i;
                p.AvatarIndex = item.CurrentPlayer.Avatar;
                // The avatar image is looked up by the avatar value's string form in the Avatars
                // image set.
                p.AVA = ImageHandler.GetImage(item.CurrentPlayer.Avatar.ToString(), ImageHandler.ImageType.Avatars);
                Globals.Players.Add(p);
                i++;
            }

            // The list comes out empty only when m_TPlayers had no rows; the page then rebuilds
            // one row and warns the user.
            if (Globals.Players.Count == 0)
            {
                try
                {
                    this.m_PlayerCount = 1;
                    this.m_TPlayers.Clear();
                    PnlPlayers.Children.Clear();
                    AddAPlayer();
                    await DisplayAlert("No players", "The game didnt find any players. Please try starting the game again or tap the - / + signs for player count.", "Okay");
                }
                catch(Exception ex)
                {
                    Globals.Log("PlayersPage.Start_Released() " + ex);
                }
            }
            else
            {
                // Start the game screen
                GameScreen gameScreen;
                gameScreen = new GameScreen();
                // Matches the Index of the first player built above, which starts at 1.
                Globals.WhosTurn = 1;         
                // The screen is shown before StartGame runs on it.
                PageHandler.ShowPage(gameScreen);
                gameScreen.StartGame();


                // Clear
                try
                {
                    // Clearing the panel while m_TPlayers still holds the rows lets
                    // OnAppearing, or OnSizeAllocated after a width change, re-add them.
                    PnlPlayers.Children.Clear();
                    // Runs after the panel is cleared and drops the binding before forcing a
                    // collection.
                    this.BindingContext = null;
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    Globals.Log("PlayersPage.Start_Released() outer " + ex);
                }
            }            
        }
    }
}
