/*
 * A minigame page skeleton. The constructor loads the page images and hooks a tap on ImgStart to
 * Start_Pressed. OnAppearing runs its setup only on the first appearance. GameFinished hides the
 * page and reports the result to MinigameHandler as a win or a loss, depending on m_Won.
 */
using System;
using SolnoNix.Classes;
using SolnoNix.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolnoNix.MiniGames
{
	public partial class BlankGame : ContentPage
	{
		private bool m_Won = false;
        private bool m_OnPage = false;

        /// <summary>
        /// Returning true consumes the back press, so the platform does not pop the page;
        /// Globals.StartExitPage is opened instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Globals.StartExitPage();
            return true;
        }

		public BlankGame()
		{			
			InitializeComponent();

            TapGestureRecognizer gr = new TapGestureRecognizer();
            gr.Tapped += Start_Pressed;
            ImgStart.GestureRecognizers.Add(gr);



			// The background image is set only when high graphics is off; otherwise ImgBackground
			// keeps what the XAML gives it.
			if (!Globals.IsHighGFX())
			{
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
			}
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
			ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_settings, ImageHandler.ImageType.GUI);
			ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_save, ImageHandler.ImageType.Buttons);

			NavigationPage.SetHasNavigationBar(this, false);
		}

        protected override void OnAppearing()
		{
            if (m_OnPage)
            {
                return;
            }
            m_OnPage = true;			


		}

        private void Start_Pressed(object sender, EventArgs e)
		{			
		}

		private void GameFinished()
		{
            // The page is hidden before the result event is raised. The caller text is built with
            // nameof so it follows renames.
            PageHandler.HidePage(nameof(BlankGame) + "." + nameof(GameFinished) + "()");
			if (m_Won)
			{
				MinigameHandler.RaiseMiniGameWon();
			}
			else
			{
				MinigameHandler.RaiseMiniGameLost();
			}
		}
	}
}
