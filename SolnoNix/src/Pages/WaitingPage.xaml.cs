/*
 * Reports who was given drinks on the last turn. The label is built once, in the constructor, from
 * MinigameHandler.PreviousAssignedPlayer and PreviousAssignedDrinks, so both must be set before
 * the page is created. Pressing continue zeroes the drink count and hides the page.
 */
using System;
using Xamarin.Forms;
using SolnoNix.Classes;

namespace SolnoNix.Pages
{
    public partial class WaitingPage : ContentPage
    {
        public WaitingPage()
        {
            InitializeComponent();

            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_waiting, ImageHandler.ImageType.GUI);
            ImgContinue.Source = ImageHandler.GetImage(ImageHandler.Images.btn_continue, ImageHandler.ImageType.Buttons);

            // For example, a player named P given 3 drinks reads "P was given 3 drinks!". A null
            // PreviousAssignedPlayer throws here.
            LblWaiting.Text = MinigameHandler.PreviousAssignedPlayer.Name + " was given " + MinigameHandler.PreviousAssignedDrinks + " drinks!";

            ImgContinue.Released += Continue_Released;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void Continue_Released(object sender, EventArgs e)
        {
            // Cleared, or GameScreen shows this page again after every turn.
            MinigameHandler.PreviousAssignedDrinks = 0;
            PageHandler.HidePage("WaitingPage.Continue_Released()");
        }
    }
}
