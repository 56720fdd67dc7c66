/*
 * Shows the settings dialog, where the user picks the interface language and, depending on the
 * device check result, which product series is in use. Construction builds the close button image,
 * the language list and one radio button per product; checking a radio stores that product through
 * Global.SetCurrentProduct, and double-clicking the checked one closes the window. Once loaded,
 * the window sizes the product tiles, centres itself over the main window and follows language
 * changes until it is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MileVo
{
    /// <summary>
    /// SettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// Stays null when the window is opened without a main window; Loaded then skips the
        /// centring step.
        /// </summary>
        MainWindow mainWind=null;
        public SettingWindow()
        {
            InitializeComponent();

            // Uses the default DeviceReady result, so the product list and close button are shown.
            InitWindow(null);
            Loaded += SettingWindow_Loaded;
            Unloaded += SettingWindow_Unloaded;
        }
        public SettingWindow(MainWindow _mainWind,CHECK_RESULT checkResult= CHECK_RESULT.DeviceReady)
        {
            InitializeComponent();
            InitWindow(_mainWind, checkResult);            
            Loaded += SettingWindow_Loaded;
            Unloaded += SettingWindow_Unloaded;
        }

        private void InitWindow(MainWindow _mainWind, CHECK_RESULT checkResult= CHECK_RESULT.DeviceReady)
        {
            if (_mainWind != null)
            {
                mainWind = _mainWind;
                Owner = mainWind;
            }
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            //Button images
            SystemButtonImage btnImage = new SystemButtonImage();
            btnImage.ImgNormal = "/Images/close_normal.png";
            btnImage.ImgHover = "/Images/close_hover.png";
            btnClose.DataContext = btnImage;

            //Language
            List<string> langs = new List<string>();
            foreach (Language lg in Global.languages)
                langs.Add(lg.Name);
            cmbbLanguage.ItemsSource = langs;

            // Set before SelectionChanged is hooked up in Loaded, so this initial selection does
            // not write the language back to the ini file.
            cmbbLanguage.SelectedIndex = Global.currentLang.index;

            // Relies on the enum order: every result at or below NotFound hides the tips and
            // products and returns before any product radio is built.
            if (checkResult <= CHECK_RESULT.NotFound)
            {
                lbTips.Visibility = Visibility.Hidden;
                wpProducts.Visibility = Visibility.Hidden;
                return;
            }

            // Without the close button, double-clicking the checked product is the dialog's own
            // way to close.
            if (checkResult == CHECK_RESULT.NeedAssign)
            {
                btnClose.Visibility = Visibility.Hidden;
            }

            //Products
            List<ProductParam> pps = new List<ProductParam>();
            pps.Add(new ProductParam("/Images/Products/NOVA.png", "/Images/Products/NOVA.png", "NOVA Series"));
            pps.Add(new ProductParam("/Images/Products/LUNA.png", "/Images/Products/LUNA.png", "LUNA Series"));
            pps.Add(new ProductParam("/Images/Products/GRAVI.png", "/Images/Products/GRAVI.png", "GRAVI Series"));

            wpProducts.Children.Clear();
            // Falls back to the first series, "NOVA Series", when no product has been saved.
            string currentDv = Global.ini.GetValue("System", "AssignProduct", pps[0].Name);

            for (int i = 0; i < pps.Count; i++)
            {
                RadioButton radio = new RadioButton();
                radio.Style = (Style)FindResource("ProductRadioButton");
                radio.Width = 196;
                radio.Height = 283;
                radio.DataContext = pps[i];
                // Hooked before IsChecked is set below, so checking the saved product also passes
                // it to Global.SetCurrentProduct during construction.
                radio.Checked += Radio_Checked;
                radio.MouseDoubleClick += Radio_MouseDoubleClick;

                // If the saved name matches no series, no radio starts checked.
                if (pps[i].Name.CompareTo(currentDv) == 0)
                {
                    radio.IsChecked = true;
                }
                wpProducts.Children.Add(radio);
            }
        }

        private void Radio_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Closes only when the clicked radio is already checked, so a double-click first
            // checks the product and then confirms it.
            var radio = sender as RadioButton;
            if (radio != null)
            {
                if (radio.IsChecked == true)
                    Close();
            }
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            if (radio != null)
            {
                ProductParam pp = radio.DataContext as ProductParam;
                if (pp != null)
                {
                    Global.SetCurrentProduct(pp.Name);
                }
            }
        }

        private void SettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MouseDown +=(object x, MouseButtonEventArgs y) => {
                if (y.LeftButton == MouseButtonState.Pressed)
                {                    
                    DragMove();
                }
            };

            // Actual sizes are only known after layout, which is why this runs in Loaded; a panel
            // 600 wide gives three tiles of 200.
            double h = wpProducts.ActualHeight;
            double w = wpProducts.ActualWidth;

            wpProducts.ItemHeight = h;
            wpProducts.ItemWidth = w / 3;

            if (mainWind != null)
            {
                // Overrides CenterScreen: with the main window at Left 100 and 1000 wide and this
                // window 600 wide, Left becomes 100 + 200 = 300.
                Left = mainWind.Left + (mainWind.ActualWidth - Width) / 2;
                Top = mainWind.Top + (mainWind.ActualHeight - Height) / 2;
            }
            // Applies the current language texts once before subscribing to later changes.
            LanguageChanged();
            cmbbLanguage.SelectionChanged += CmbbLanguage_SelectionChanged;

            Global.LanguageChanged += LanguageChanged;


        }
        /// <summary>
        /// Removes both handlers so the closed window is no longer updated through the static
        /// Global.LanguageChanged event.
        /// </summary>
        private void SettingWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            cmbbLanguage.SelectionChanged -= CmbbLanguage_SelectionChanged;
            Global.LanguageChanged -= LanguageChanged;
        }

        private void CmbbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, which would be an invalid index
            // into Global.languages.
            int sel = (sender as ComboBox).SelectedIndex;
            if (sel < 0)
                return;
            Global.currentLang = Global.languages[sel];
            // Persists the chosen language key so the next start can use it.
            Global.ini.SetValue("System", "Language", Global.currentLang.langKey);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LanguageChanged()
        {
            FontFamily = new FontFamily(Global.currentLang.GetFontName());
            lbLanguage.Content = string.Format("{0} :", Global.currentLang.GetString(LANG_INDEX.Language));
            lbTips.Content = string.Format("{0}", Global.currentLang.GetString(LANG_INDEX.Model_Selection));
            lbVersion.Content = string.Format("{0}: {1}", Global.currentLang.GetString(LANG_INDEX.Version), Global.swVersion);

        }
    }
}
