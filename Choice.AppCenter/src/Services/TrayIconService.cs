using System;
using System.Windows.Forms;

namespace Choice.AppCenter.Services
{
    /// <summary>
    /// The service's icon in the notification area: its text is the status, and notifications show
    /// as balloon tips.
    /// </summary>
    public class TrayIconService : ITrayIconService, IDisposable
    {
        private readonly NotifyIcon _notifyIcon = new NotifyIcon { Visible = true };

        public void UpdateStatus(string statusMessage)
        {
            _notifyIcon.Text = statusMessage;
        }

        public void ShowNotification(string notificationMessage)
        {
            _notifyIcon.ShowBalloonTip(3000, "UsbCertificateDongle", notificationMessage, ToolTipIcon.Info);
        }

        public void Dispose()
        {
            _notifyIcon.Dispose();
        }
    }
}
