using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ValleVex.Helpers
{
    /// <summary>
    /// Toasts in plain WPF: they stack in the bottom-right corner over the main window's content,
    /// and each one goes away by itself after a few seconds. Every call comes on the UI thread.
    /// </summary>
    public static class ToastHelper
    {
        private static readonly TimeSpan ToastLifetime = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Null until InitializeNotifications has run; until then every call does nothing.
        /// </summary>
        private static StackPanel _toasts;

        public static void InitializeNotifications(Window window)
        {
            _toasts = new StackPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(12)
            };

            // The window's content is a Grid of one cell, so the stack lies over all of it.
            ((Panel)window.Content).Children.Add(_toasts);
        }

        public static void ShowInformation(string message)
        {
            Show(message, Brushes.SteelBlue);
        }

        public static void ShowError(string message)
        {
            Show(message, Brushes.Firebrick);
        }

        public static void ClearToasts()
        {
            _toasts?.Children.Clear();
        }

        private static void Show(string message, Brush background)
        {
            if (_toasts == null)
                return;

            Border toast = new Border()
            {
                Background = background,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 6, 0, 0),
                MaxWidth = 360,
                Child = new TextBlock() { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap }
            };
            _toasts.Children.Add(toast);

            // Removing a toast that ClearToasts has already taken away does nothing.
            DispatcherTimer timer = new DispatcherTimer() { Interval = ToastLifetime };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                _toasts.Children.Remove(toast);
            };
            timer.Start();
        }
    }
}
