using Mivinia.lib;
using Mivinia.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Mivinia
{
    public partial class App : Application
    {
        /// <summary>
        /// Picks the first page at launch: returns early when an account is stored, otherwise posts
        /// once to the service off the UI thread and routes by the reply.
        /// </summary>
        public App()
        {
            InitializeComponent();

            Application.Current.UserAppTheme = AppTheme.Light;

            MainPage = new AppShell();

            if (保存データ.Hasアカウント情報())
            {
                return;
            }

            var httpPost = new  PostRequest();
            // 通信はUIスレッドの外で待ち、答えが来てから画面を選ぶ
            Dispatcher.Dispatch(async () =>
            {
                var post = await Task.Run(() => httpPost.HttpPostWithPackage(定数.サービスURL("https://service.example/asp/mivinia/QRcodeReader.htm")));
            
                // Only the exact reply "failed" routes to the error page; any other reply continues.
                if (post == "failed")
                {
                    await ((Shell)MainPage).GoToAsync(nameof(ErrorPage));
                    return;
                }

                // Terms consent decides between the QR start page and the terms page.
                if (保存データ.利用規約同意済み)
                {
                    await ((Shell)MainPage).GoToAsync(nameof(BeforeQrStart));
                    return;
                }

                await ((Shell)MainPage).GoToAsync(nameof(Policy));
            });
        }
    }
}
