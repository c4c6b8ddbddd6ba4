/*
 * Lets the user pick one of three themes from a combo box and exposes the choice as the Theme
 * dependency property. ThemeSelectIndex turns the selected index into an EnumTheme by a plain
 * cast. For that cast to work, the items added in Loaded must stay in the enum's order: Birthday,
 * Wedding, Memory. Both the index and Theme start at Memory.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// ThemeProperty.xaml 的交互逻辑
    /// </summary>
    public partial class ThemeProperty : UserControl, INotifyPropertyChanged
    {
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Registered under "Theme", the name of the CLR wrapper below, with Memory as its default.
        /// </summary>
        public static readonly DependencyProperty EnumThemeProperty =
                              DependencyProperty.Register("Theme", typeof(EnumTheme), typeof(ThemeProperty), new PropertyMetadata(EnumTheme.Memory));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts at Memory's value, 2, so the index agrees with Theme's default.
        /// </summary>
        private int _themeSelectIndex = (int)EnumTheme.Memory;

        public ThemeProperty()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again after the control is unloaded and shown again; the items are
            // already there then.
            if (themeCombo.Items.Count > 0)
                return;
            themeCombo.Items.Add(StringTranslator.GetString("SmartMovieEditor.MediaFilter.Theme.Birthday"));
            themeCombo.Items.Add(StringTranslator.GetString("SmartMovieEditor.MediaFilter.Theme.Wedding"));
            themeCombo.Items.Add(StringTranslator.GetString("SmartMovieEditor.MediaFilter.Theme.Memory"));
        }

        public int ThemeSelectIndex
        {
            get { return _themeSelectIndex; }
            set
            {
                if (_themeSelectIndex != value)
                {
                    _themeSelectIndex = value;
                    // Index 0 gives Birthday and 2 gives Memory. Setting Theme directly does not
                    // change this index.
                    Theme = (EnumTheme)value;
                    NotifyPropertyChanged(nameof(ThemeSelectIndex));
                }
            }
        }

        public EnumTheme Theme
        {
            get => (EnumTheme)GetValue(EnumThemeProperty);
            set => SetValue(EnumThemeProperty, value);
        }

        /// <summary>
        /// Order matters: the enum values double as combo box indices.
        /// </summary>
        public enum EnumTheme
        {
            Birthday,
            Wedding,
            Memory
        }
    }
}
