using System;
using System.CodeDom.Compiler;
using System.Linq;
using SolnoNix.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using SolnoNix.Controls;

namespace SolnoNix.Pages
{
    [XamlFilePathAttribute("SolnoNix\\SolnoNix\\SolnoNix\\Pages\\GameFinished.xaml")]
    public class GameFinished : ContentPage
    {

        #region Fields

        private DateTime m_LastBack;
        private bool m_OnPage;
        private List<FinishedItem> m_Players = new List<FinishedItem>();
        private double prevWidth;

        #endregion

        #region Constructor

        public GameFinished()
        {
            InitializeComponent();

            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_finish, ImageHandler.ImageType.GUI);
            ImgBack.Source = ImageHandler.GetImage(ImageHandler.Images.btn_close, ImageHandler.ImageType.Buttons);
            ImgBack.Released += Back_Pressed;

            NavigationPage.SetHasNavigationBar(this, false);

            LblInfo.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);
            LblDrinks.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
            LblLosses.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
            LblPlayer.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
            LblWins.FontSize = CFont.GetFontSize(CFont.F_Size.Items);

            if (Globals.IsiOS() && Globals.DrinkWord() != "Drink")
                LblDrinks.Text = "Damage";
            else
                LblDrinks.Text = "Drinks";
        }

        #endregion

        #region Methods

        #region Events

        private void Back_Pressed(object sender, EventArgs e)
        {
            if (m_LastBack.AddSeconds(3) > DateTime.Now)
                return;

            m_LastBack = DateTime.Now;
            Globals.DidFinishGame = true;
            PageHandler.HideAll();
        }

        #endregion

        #region Overrides

        protected override bool OnBackButtonPressed()
        {
            Globals.StartExitPage();
            return true;
        }

        protected override void OnAppearing()
        {
            if (m_OnPage)
                return;

            m_OnPage = true;
            m_Players.Clear();
            LstPlayers.Children.Clear();

            List<Player> sorted = Globals.Players.ToList().OrderByDescending(n => n.RouteSteps).ToList();
            bool first = true;
            foreach (Player player in sorted)
            {
                ImageSource star = null;
                if (first)
                    star = ImageHandler.GetImage(ImageHandler.Images.chest_star, ImageHandler.ImageType.Graphics);
                first = false;

                FinishedItem item = new FinishedItem();
                item.LblDrinks.Text = player.TotalDrinks.ToString();
                item.LblLosses.Text = player.Losses.ToString();
                item.LblPlayer.Text = player.Name;
                item.LblWins.Text = player.Wins.ToString();
                item.ImageContainer.Source = ImageHandler.GetImage(player.AvatarIndex.ToString(), ImageHandler.ImageType.Avatars);
                item.ImageContainerWon.Source = star;
                m_Players.Add(item);
            }

            foreach (FinishedItem item in m_Players)
            {
                LstPlayers.Children.Add(item);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (prevWidth != width)
            {
                LstPlayers.Children.Clear();
                foreach (FinishedItem item in m_Players)
                {
                    LstPlayers.Children.Add(item);
                }
                prevWidth = width;
            }
        }

        #endregion

        #endregion

        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Image ImgBackground;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Image ImgPage;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Image ImgHeader;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private ImageEx ImgBack;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label LblInfo;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label LblPlayer;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label LblDrinks;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label LblWins;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label LblLosses;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private StackLayout LstPlayers;

        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent()
        {
            Extensions.LoadFromXaml(this, typeof(GameFinished));
            this.ImgBackground = NameScopeExtensions.FindByName<Image>(this, "ImgBackground");
            this.ImgPage = NameScopeExtensions.FindByName<Image>(this, "ImgPage");
            this.ImgHeader = NameScopeExtensions.FindByName<Image>(this, "ImgHeader");
            this.ImgBack = NameScopeExtensions.FindByName<ImageEx>(this, "ImgBack");
            this.LblInfo = NameScopeExtensions.FindByName<Label>(this, "LblInfo");
            this.LblPlayer = NameScopeExtensions.FindByName<Label>(this, "LblPlayer");
            this.LblDrinks = NameScopeExtensions.FindByName<Label>(this, "LblDrinks");
            this.LblWins = NameScopeExtensions.FindByName<Label>(this, "LblWins");
            this.LblLosses = NameScopeExtensions.FindByName<Label>(this, "LblLosses");
            this.LstPlayers = NameScopeExtensions.FindByName<StackLayout>(this, "LstPlayers");
        }
    }
}
