using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace SylaZo
{
    using System.Diagnostics;
    using QUABEVEL;

    /// <summary>
    /// W_Information.xaml 的互動邏輯
    /// </summary>
    public partial class W_Information : Window
    {
        public W_Information()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the shell open the URL with its default handler; without it,
            // Process.Start would try to run the URL as an executable. Handled stops WPF from
            // navigating on its own.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void ThumbTop_Move(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, so it is called from a button-down handler.
            DragMove();
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            Class_DataCenter.Information_Status = false;
            // Hide keeps the instance so it can be shown again; a closed WPF window cannot be
            // reopened.
            Class_DataCenter.W_Information.Hide();
        }

        private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover colour, reverted by MouseLeave.
            Hyperlink_URL.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#969696");
        }

        private void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            Hyperlink_URL.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide taskbar
            ShowInTaskbar = false;

            TextBlock_Information.Inlines.Add(new Run("M-CLOUD Information"));
            TextBlock_Information.Inlines.Add(new LineBreak());
            TextBlock_Information.Inlines.Add(new LineBreak());
            // The version text comes from the AppVersion value read through Class_Registry.
            TextBlock_Information.Inlines.Add(new Run("Version  " + Class_Registry.GetKeyValue("", "AppVersion")));
            TextBlock_Information.Inlines.Add(new LineBreak());
            TextBlock_Information.Inlines.Add(new Run("Copyright © 2015 Northwind Devices Inc."));
            TextBlock_Information.Inlines.Add(new LineBreak());
            TextBlock_Information.Inlines.Add(new Run("All Rights Reserved."));
        }
    }
}
