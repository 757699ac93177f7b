/*
 * Hosts the MAUI app as the Android launcher activity. On creation it sets the orientation mode
 * and passes the launch intent to OnNewIntent, so a push payload that started the app is stored
 * like one that arrives later. It then sets keyboard resizing, asks for notification permission on
 * Android 13 and later, and registers the notification channel. OnNewIntent only saves the
 * "action" extra and broadcasts PushNotificationReceived; subscribers decide what to show.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CommunityToolkit.Mvvm.Messaging;
using Mivinia.lib;
using Mivinia.Models;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;

namespace Mivinia
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
	public class MainActivity : MauiAppCompatActivity
	{
        internal static readonly string Channel_ID = "default";
        internal static readonly int NotificationID = 101;

        protected override void OnCreate(Bundle savedInstanceState)
		{
            // 画面回転制御
            RequestedOrientation = ScreenOrientation.FullUser;

            // 再起動でIntentにプッシュで保存したデータを取得する（単に）保存するだけでページ遷移はしない
            OnNewIntent(Intent);

			// Application.Current is used only after base.OnCreate, which sets up the MAUI
			// application.
			base.OnCreate(savedInstanceState);
            // Resize shrinks the window when the soft keyboard opens, so focused inputs stay
            // visible instead of being covered.
            global::Microsoft.Maui.Controls.Application.Current.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // Android 13製品にプッシュ通知の許可を求める
            if (OperatingSystem.IsOSPlatformVersionAtLeast("android", 33))
            {
                // The prompt appears only while the permission is still denied; the request is
                // asynchronous, so the channel below is created whatever the user answers.
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) == Permission.Denied)
                {
                    ActivityCompat.RequestPermissions(
                        this,
                        new string[] { Android.Manifest.Permission.PostNotifications },
                        1);
                }
            }

            CreateNotificationChannel();
        }

        protected override void OnNewIntent(Intent? intent)
        {
            base.OnNewIntent(intent);

            // プッシュ通知でアプリを再起動するとここに飛ぶ
            // これは単にメッセージを送るだけでページ遷移はしない
            if (intent.Extras != null)
            {
                foreach (var key in intent.Extras.KeySet())
                {
                    // Every key is scanned, but only "action" stores data and sends a message.
                    if (key == "action")
                    {
                        保存データ.プッシュ通知内容 = intent.Extras.GetString(key);
                        WeakReferenceMessenger.Default.Send(new PushNotificationReceived("Android"));
                    }
                }
            }
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26; older versions skip this step.
            if (OperatingSystem.IsOSPlatformVersionAtLeast("android", 26))
            {
                var channel = new NotificationChannel(Channel_ID, "通知", NotificationImportance.Default);
                var notificationManager = (NotificationManager?)GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }
    }
}
