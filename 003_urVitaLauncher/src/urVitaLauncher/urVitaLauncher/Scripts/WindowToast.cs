/*
 * Wraps a DevExpress NotificationService to show short text toasts with the launcher icon, using
 * Windows 8 style notifications when available. PushToast shows the toast asynchronously. After
 * the toast closes, the optional action runs only if the user activated it.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace urVitaLauncher
{
    public class WindowToast
    {
        public NotificationService service;
        public BitmapImage bitmapImage;
        public WindowToast()
        {
            service = new NotificationService();
            service.ApplicationId = "urVitaLauncher";
            service.UseWin8NotificationsIfAvailable = true;
            service.PredefinedNotificationDuration = PredefinedNotificationDuration.Default;
            service.PredefinedNotificationTemplate = NotificationTemplate.ShortText;
            bitmapImage = new BitmapImage(new Uri("/Resources/icon_urvita.png", UriKind.RelativeOrAbsolute));
        }

        public void PushToast(string _title, string _text, Action resultAction = null)
        {
            // The current local time is passed as the third text line of the toast.
            service.CreatePredefinedNotification(_title, _text, DateTime.Now.ToString(), bitmapImage).ShowAsync()
                .ContinueWith(resultTask => ProcessToastNotificationClicked(resultTask, null, resultAction));
        }

        void ProcessToastNotificationClicked(Task<NotificationResult> resultTask, object parameter, Action resultAction)
        {
            // The continuation runs only after the show task has finished, so Result is already
            // available. Any outcome other than Activated runs nothing.
            NotificationResult result = resultTask.Result;
            if (result == NotificationResult.Activated && resultAction != null)
                resultAction();
        }
    }
}
