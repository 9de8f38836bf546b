/*
 * Prepares the database, then requires a valid local license before creating the main window. When
 * no license is found, it shows an activation dialog and exits unless activation completes.
 */
using RegistroManutenzioniPC.Data;
using RegistroManutenzioniPC.Services;
using RegistroManutenzioniPC.Views;
using System.Windows;

namespace RegistroManutenzioniPC
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Explicit shutdown keeps the process alive while the license dialog closes before any
            // main window exists.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Database.Initialize();
            base.OnStartup(e);

            if (!LicenseGuard.HasValidLocalLicense(out _))
            {
                var finestraLicenza = new LicenseWindow();
                if (finestraLicenza.ShowDialog() != true || !finestraLicenza.ActivationCompleted)
                {
                    Shutdown();
                    return;
                }
            }

            var finestra = new MainWindow();
            MainWindow = finestra;
            // Switched only after the main window is assigned, so closing it now ends the
            // application.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            finestra.Show();
        }
    }
}
