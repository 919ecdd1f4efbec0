/*
 * Starts the application: it installs handlers for unhandled dispatcher and task exceptions, runs
 * the startup license validation, then opens the main window. It also keeps a static dark-theme
 * flag that SetTheme writes.
 */
using System;
using System.Windows;
using MelrerexLicenseCore;

namespace RenlaVan
{
    public partial class App : Application
    {
        public static bool IsDarkTheme { get; private set; } = false;

        public static void SetTheme(bool isDarkTheme)
        {
            IsDarkTheme = isDarkTheme;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Marking the exception handled keeps the dispatcher running, so the user sees the
            // message and the app continues instead of closing.
            DispatcherUnhandledException += (s, ex) =>
            {
                ex.Handled = true;
                MessageBox.Show($"Beklenmedik bir hata oluştu:\n\n{ex.Exception.Message}\n\nUygulama çalışmaya devam edecek.", "Melrerex – Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            };
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, ex) =>
            {
                ex.SetObserved();
            };
            MelrerexLicense.ValidateLicenseAtStartup("RenlaVan", "2.6.0");
            new MainWindow().Show();
        }
    }
}
