// Stand-in for DevExpress.Mvvm's NotificationService, which NuGet here does not serve.
// Only the members WindowToast calls: a notification is a plain WPF message box with OK and Cancel.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Mvvm
{
    public enum NotificationResult
    {
        Activated,
        UserCanceled
    }
}

namespace DevExpress.Mvvm.UI
{
    public enum PredefinedNotificationDuration
    {
        Default
    }

    public enum NotificationTemplate
    {
        ShortText
    }

    public class NotificationService
    {
        public string ApplicationId { get; set; }
        public bool UseWin8NotificationsIfAvailable { get; set; }
        public PredefinedNotificationDuration PredefinedNotificationDuration { get; set; }
        public NotificationTemplate PredefinedNotificationTemplate { get; set; }

        /// <summary>
        /// The image is ignored here, while DevExpress shows it in the toast; the date is only
        /// appended to the text.
        /// </summary>
        public Notification CreatePredefinedNotification(string title, string text, string date, ImageSource image)
        {
            return new Notification { title = title, text = text + "\r\n" + date };
        }

        public class Notification
        {
            internal string title;
            internal string text;

            public Task<NotificationResult> ShowAsync()
            {
                return Task.Run(() => MessageBox.Show(text, title, MessageBoxButton.OKCancel) == MessageBoxResult.OK
                    ? NotificationResult.Activated : NotificationResult.UserCanceled);
            }
        }
    }
}
