using System;
using Xamarin.Forms;
using SolnoNix.Classes;

namespace SolnoNix.Pages
{
    public partial class SkipTurnPage : ContentPage
    {
        /// <summary>
        /// Set when the player skips; GameScreen reads it and clears it when the dice is reset.
        /// </summary>
        public static bool SkippedTurn = false;

        public SkipTurnPage()
        {
            InitializeComponent();

            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_skipturn, ImageHandler.ImageType.GUI);
            ImgYes.Source = ImageHandler.GetImage(ImageHandler.Images.btn_yes_red, ImageHandler.ImageType.Buttons);
            ImgNo.Source = ImageHandler.GetImage(ImageHandler.Images.btn_no_green, ImageHandler.ImageType.Buttons);

            ImgYes.Released += Yes_Released;
            ImgNo.Released += No_Released;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void Yes_Released(object sender, EventArgs e)
        {
            SkippedTurn = true;
            // Closed before the turn passes, so a page that the next turn opens (WaitingPage)
            // goes on top of GameScreen and is not the one popped here.
            PageHandler.HidePage("SkipTurnPage.Yes_Released()");
            MinigameHandler.NextTurn();
        }

        private void No_Released(object sender, EventArgs e)
        {
            PageHandler.HidePage("SkipTurnPage.No_Released()");
        }
    }
}
