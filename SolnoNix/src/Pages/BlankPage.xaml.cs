/*
 * A page whose close and save images both just hide it through PageHandler. Its images come from
 * ImageHandler, the background only when Globals.IsHighGFX() is false, and it hides the navigation
 * bar.
 */
using SolnoNix.Classes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolnoNix.Pages
{
    public partial class BlankPage : ContentPage
    {
        /// <summary>
        /// Set on the first OnAppearing and never cleared, so each later appearance returns at
        /// once.
        /// </summary>
        bool m_OnPage = false;

        #region Constructor
        public BlankPage()
        {
			InitializeComponent();  

			// events
			ImgBack.GestureRecognizers.Add( new TapGestureRecognizer()
			{
				Command = new Command(() => Back_Pressed( ImgBack, null ) )
			});

			// Images have no click event, so taps go through gesture commands that call the
			// handlers with the image as sender and null args.
			ImgSave.GestureRecognizers.Add( new TapGestureRecognizer()
			{
				Command = new Command(() => Save_Pressed( ImgSave, null ) )
			});

			// image
			if( !Globals.IsHighGFX() ) { ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);}
			ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
			ImgBack.Source = ImageHandler.GetImage(ImageHandler.Images.btn_close, ImageHandler.ImageType.Buttons);

			ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_settings, ImageHandler.ImageType.GUI);
			ImgSave.Source = ImageHandler.GetImage(ImageHandler.Images.btn_save, ImageHandler.ImageType.Buttons);

			// setup
			NavigationPage.SetHasNavigationBar(this, false);
        }
        #endregion Constructor

        #region Overrides
        protected override void OnAppearing()
        {
            // not first load
            if (m_OnPage) { return; }

            m_OnPage = true;
        }
        #endregion Overrides

        #region Event Handlers
        private void Back_Pressed( object sender, EventArgs e )
        {
            PageHandler.HidePage("BlankPage.Back_Pressed()");
        }

        private void Save_Pressed( object sender, EventArgs e )
        {
            // Does the same hide as Back; neither handler writes any data.
            PageHandler.HidePage("BlankPage.Save_Pressed()");
        }
        #endregion Event Handlers
    }
}
