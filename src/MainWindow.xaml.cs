/*
 * Loads the main window's XAML, then sets up toast notifications on it.
 */
using System.Windows;
using ValleVex.Helpers;

namespace ValleVex
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            ToastHelper.InitializeNotifications(this);
        }
    }
}
