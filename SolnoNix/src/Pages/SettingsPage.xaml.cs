/*
 * Shows a settings panel whose close and save images both just hide the page through
 * PageHandler.HidePage, each passing its own caller tag; the page stores no values.
 */
using System;

using Xamarin.Forms;
using SolnoNix.Classes;

namespace SolnoNix.Pages
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            // Plain images take taps through tap gesture recognizers added here.
            TapGestureRecognizer backTap = new TapGestureRecognizer();
            backTap.Tapped += Back_Pressed;
            ImgBack.GestureRecognizers.Add(backTap);
            TapGestureRecognizer saveTap = new TapGestureRecognizer();
            saveTap.Tapped += Save_Pressed;
            ImgSave.GestureRecognizers.Add(saveTap);
            // The background image is set only when high-graphics mode is off.
            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgBack.Source = ImageHandler.GetImage(ImageHandler.Images.btn_close, ImageHandler.ImageType.Buttons);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_settings, ImageHandler.ImageType.GUI);
            ImgSave.Source = ImageHandler.GetImage(ImageHandler.Images.btn_save, ImageHandler.ImageType.Buttons);
        }

        private bool m_OnPage = false;

         /// <summary>
         /// Runs its body only on the first appearance of this instance.
         /// </summary>
         protected override void OnAppearing()
        {
            if (this.m_OnPage == true)
            {
                return;
            }
            this.m_OnPage = true;
        }

        private void Back_Pressed(object sender, EventArgs e)
        {
            PageHandler.HidePage("SettingsPage.Back_Pressed()");
        } 

        private void Save_Pressed(object sender, EventArgs e)
        {
            PageHandler.HidePage("SettingsPage.Save_Pressed()");
        } 
    }
}
