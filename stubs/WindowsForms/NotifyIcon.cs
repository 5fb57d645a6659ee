// Stand-in for Windows Forms' NotifyIcon, the icon in the Windows notification area, which isn't
// here: it holds only the members that the tray service calls and prints what the icon would show.
namespace System.Windows.Forms
{
    public enum ToolTipIcon
    {
        Info
    }

    public sealed class NotifyIcon : IDisposable
    {
        private string text = string.Empty;

        /// <summary>
        /// The icon's tooltip text.
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                text = value ?? string.Empty;
                Console.WriteLine($"[tray] {text}");
            }
        }

        public bool Visible { get; set; }

        public void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon)
        {
            Console.WriteLine($"[tray balloon, {tipIcon}, {timeout} ms] {tipTitle}: {tipText}");
        }

        public void Dispose()
        {
            Visible = false;
        }
    }
}
