/*
 * Runs the pause dialog, which offers Resume or Exit plus two toggles for sound effects and
 * background music. The constructor loads the images and hooks up the handlers. On its first
 * appearance the page reads the "SFX" and "Music" entries from Application.Current.Properties into
 * Globals and redraws both toggles. Tapping a toggle flips its Globals flag, saves the properties
 * and redraws that toggle. Resume and Exit share one three-second debounce; Resume hides only this
 * page, while Exit marks the game as exited, finishes minigame unhooking and hides every page.
 */
using System;
using Xamarin.Forms;
using SolnoNix.Classes;
using SolnoNix.Controls;

namespace SolnoNix.Pages
{
	public partial class ExitPage : ContentPage
	{        
        /// <summary>
        /// Set at construction and shared by Resume and Exit, so taps in the first three seconds
        /// are ignored and a tap on one button blocks the other for three seconds.
        /// </summary>
        private DateTime m_LastButton = DateTime.Now;
        /// <summary>
        /// Set on the first OnAppearing and never reset here, so the stored sound settings are
        /// loaded once per page instance.
        /// </summary>
        private bool m_OnPage = false;
        public ExitPage ()
		{
			InitializeComponent ();

            ImgExit.Source = ImageHandler.GetImage(ImageHandler.Images.btn_exit, ImageHandler.ImageType.Buttons);
            ImgResume.Source = ImageHandler.GetImage(ImageHandler.Images.btn_resume, ImageHandler.ImageType.Buttons);
            
            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }
             ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
             ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_exit, ImageHandler.ImageType.GUI);
                        
            ImgExit.Released += Exit_Released;
            ImgResume.Released += Resume_Released;

            // These starting images match the OnAppearing defaults when nothing is stored: effects
            // on, music off.
            ImgSound.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_on, ImageHandler.ImageType.Buttons);
            ImgSound.Pressed += Sound_Pressed;
            ImgSoundBkg.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_off, ImageHandler.ImageType.Buttons);
            ImgSoundBkg.Pressed += SoundBkg_Pressed;

            LblSound.FontSize = CFont.GetFontSize(CFont.F_Size.NormalInfo);
            LblSoundBkg.FontSize = CFont.GetFontSize(CFont.F_Size.NormalInfo);

            NavigationPage.SetHasNavigationBar(this, false);
            LblExit.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
		}

        protected override bool OnBackButtonPressed()
        {
            // If you return true, Android won't navigate back
            return true;
        }

        private async void Sound_Pressed(object sender, EventArgs e)
        {
            // The flag flips before saving, so a failed save still leaves the new state in effect
            // for this session; the error is only logged.
            Globals.SoundSFXEnabled = !Globals.SoundSFXEnabled;

            try
            {
                Application.Current.Properties["SFX"] = Globals.SoundSFXEnabled;
                // The redraw below waits for the save to finish or fail.
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception ex)
            {
                Globals.Log("Sound_Pressed() Ex: " + ex);
            }

            RenderSoundToggles();
        }

        private async void SoundBkg_Pressed(object sender, EventArgs e)
        {
            Globals.SoundMusicEnabled = !Globals.SoundMusicEnabled;

            try
            {
                Application.Current.Properties["Music"] = Globals.SoundMusicEnabled;
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception ex)
            {
                Globals.Log("SoundBkg_Pressed() Ex: " + ex);
            }

            // This also starts or stops the background track, so the change is heard at once.
            RenderSoundMusicToggles();
        }

        private void RenderSoundToggles()
        {
            if (Globals.SoundSFXEnabled)
            {
                ImgSound.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_on, ImageHandler.ImageType.Buttons);
            }
            else
            {
                ImgSound.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_off, ImageHandler.ImageType.Buttons);
            }
        }

        private void RenderSoundMusicToggles()
        {
            if (Globals.SoundMusicEnabled)
            {
                // This also runs from OnAppearing, so the track starts whenever the page first
                // shows with music enabled.
                Sound.PlaySound(Sound.SoundsMP3.bkg_main);
                ImgSoundBkg.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_on, ImageHandler.ImageType.Buttons);
            }
            else
            {
                Sound.StopBkg();
                ImgSoundBkg.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_off, ImageHandler.ImageType.Buttons);
            }
        }

        private void Resume_Released(object sender, EventArgs e)
        {
            // Example: a tap at 10:00:00 sets the stamp; a tap at 10:00:02 returns because
            // 10:00:03 is later than 10:00:02, and a tap at 10:00:04 goes through.
            if (this.m_LastButton.AddSeconds(3) > DateTime.Now) { return; }
            this.m_LastButton = DateTime.Now;
            Globals.IsExiting = false;

            PageHandler.HidePage("ExitPage.Resume_Released()");
        }

        private void Exit_Released(object sender, EventArgs e)
        {
            if (this.m_LastButton.AddSeconds(3) > DateTime.Now) { return; }
            this.m_LastButton = DateTime.Now;
            // Unlike Resume, Exit sets Exited and tears down through HideAll instead of hiding
            // only this page.
            Globals.Exited = true;
            Globals.IsExiting = false;

            MinigameHandler.FinishUnhooking();
            PageHandler.HideAll();
        }

        protected override void OnAppearing()
        {
            if (this.m_OnPage == true)
            {
                return;
            }
            this.m_OnPage = true;

            try
            {
                object sfx;
                // A missing key leaves sfx null, which takes the default-on branch below.
                Application.Current.Properties.TryGetValue("SFX", out sfx);
                if (sfx != null)
                {
                    try
                    {
                        // A stored value that is not a bool makes the cast throw, and the catch
                        // falls back to effects on; music falls back to off in the same way.
                        Globals.SoundSFXEnabled = (bool)sfx;
                    }
                    catch (Exception ex)
                    {
                        Globals.Log("MainPage.sfx loading() ex: " + ex);
                        Globals.SoundSFXEnabled = true;
                    }
                }
                else
                {
                    Globals.SoundSFXEnabled = true;
                }
                RenderSoundToggles();

                object music;
                Application.Current.Properties.TryGetValue("Music", out music);
                if (music != null)
                {
                    try
                    {
                        Globals.SoundMusicEnabled = (bool)music;
                    }
                    catch (Exception ex)
                    {
                        Globals.Log("MainPage.music loading() ex: " + ex);
                        Globals.SoundMusicEnabled = false;
                    }
                }
                else
                {
                    Globals.SoundMusicEnabled = false;
                }
                RenderSoundMusicToggles();
            }
            catch (Exception ex)
            {
                // Catches anything else thrown while reading properties or rendering, and keeps
                // whatever flags were already set.
                Globals.Log("MainPage.Music handling loading() ex: " + ex);
            }
        }
    }
}
