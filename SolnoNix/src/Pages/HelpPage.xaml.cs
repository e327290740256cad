/*
 * Shows the help screen: the constructor loads each image from ImageHandler (skipping the
 * background when Globals.IsHighGFX() is true) and hides the navigation bar, and releasing the
 * close image hides the page through PageHandler.
 */
using System;
using Xamarin.Forms;
using SolnoNix.Classes;

namespace SolnoNix.Pages
{
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();

            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_help, ImageHandler.ImageType.GUI);
            ImgClose.Source = ImageHandler.GetImage(ImageHandler.Images.btn_close, ImageHandler.ImageType.Buttons);

            // The page closes on Released, when the finger lifts, and on Android also when the
            // touch is cancelled.
            ImgClose.Released += Close_Released;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void Close_Released(object sender, EventArgs e)
        {
            PageHandler.HidePage("HelpPage.Close_Released()");
        }
    }
}
