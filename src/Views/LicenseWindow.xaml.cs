/*
 * A modal gate: the user can start a local trial, open a purchase page, or activate a key online.
 * The outcome is reported through ActivationCompleted and DialogResult. A trial or a successful
 * activation sets both to true and closes the window, and Exit sets both to false.
 */
using System;
using System.Diagnostics;
using System.Windows;
using RegistroManutenzioniPC.Services;

namespace RegistroManutenzioniPC.Views
{
    public partial class LicenseWindow : Window
    {
        /// <summary>
        /// Set to true only by the trial path and by a successful activation. The caller reads it
        /// after the dialog closes.
        /// </summary>
        public bool ActivationCompleted { get; private set; }

        public LicenseWindow()
        {
            InitializeComponent();
        }

        private void BtnTrial_Click(object sender, RoutedEventArgs e)
        {
            // The 7-day length appears both here and in the message below, so the two must change
            // together.
            LicenseGuard.ActivateLocalTrial(7);
            MessageBox.Show("Prova gratuita attivata per 7 giorni.", "Licenza", MessageBoxButton.OK, MessageBoxImage.Information);
            ActivationCompleted = true;
            DialogResult = true;
            Close();
        }

        private void BtnBuy_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the default browser open the address.
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://buy.stripe.com/YOUR_PAYMENT_LINK_1",
                UseShellExecute = true
            });
        }

        private async void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            // Null text is treated as empty, and surrounding spaces are trimmed before the blank
            // check.
            var key = (TxtLicenseKey.Text ?? "").Trim();

            if (string.IsNullOrWhiteSpace(key))
            {
                MessageBox.Show("Inserisci una chiave licenza.", "Licenza", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The button stays disabled while the request is awaited, so a second click cannot
            // start another activation. It is re-enabled before either outcome is shown.
            BtnActivate.IsEnabled = false;
            TxtInfo.Text = "Verifica licenza in corso...";

            var result = await LicenseApiService.ActivateAsync(key);

            BtnActivate.IsEnabled = true;

            // On failure, the service's message goes to both the info text and a message box, and
            // the window stays open for another attempt.
            if (!result.IsSuccess)
            {
                TxtInfo.Text = result.Message;
                MessageBox.Show(result.Message, "Errore attivazione", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show("Licenza attivata correttamente.", "Licenza", MessageBoxButton.OK, MessageBoxImage.Information);
            ActivationCompleted = true;
            DialogResult = true;
            Close();
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            ActivationCompleted = false;
            DialogResult = false;
            Close();
        }
    }
}
