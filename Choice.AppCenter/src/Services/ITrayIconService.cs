/*
 * Defines the tray icon's contract: setting a status text and showing a notification message to
 * the user.
 */
using System.Windows.Forms;
using System.Runtime.Versioning;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Hosting;

namespace Choice.AppCenter.Services
{
    public interface ITrayIconService
    {
        void UpdateStatus(string statusMessage);
        void ShowNotification(string notificationMessage);
    }
}
