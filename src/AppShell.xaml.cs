/*
 * Hosts the app's navigation shell. It registers page routes, handles any old stored account data,
 * and then picks one of two layouts: tabs built by ShellItemManager when account data exists, or a
 * single Template page when it does not. After each navigation it updates the shared title label
 * and shows the close button only on pages that are not tabs. Tapped push notifications are mapped
 * through PUSH_MAPPINGS to a tab name. SetCurrentTab switches to that tab only if the name is a
 * key in TabDictionary.
 */
using Mivinia.lib;
using Mivinia.Models;
using Mivinia.Views;
using CommunityToolkit.Mvvm.Messaging;

namespace Mivinia;

public partial class AppShell : Shell
{
    private ShellItemManager shellItemManager;

    public AppShell()
	{
		InitializeComponent();

		// ページルートを登録
		Routing.RegisterRoute("Policy", typeof(Views.Policy));
		Routing.RegisterRoute("BeforeQrStart", typeof(BeforeQrStart));
		Routing.RegisterRoute("QRreader", typeof(QRreader));
        Routing.RegisterRoute("Standby", typeof(Standby));
        Routing.RegisterRoute("ErrorPage", typeof(ErrorPage));

		// Old account data is handled first, before the account check below decides which layout
		// the shell builds.
		if (保存データ.HasOldアカウント情報())
		{
			保存データ.Oldアカウント情報の保存と削除();
        }

        // TabBarのデータをこの画面内で取得し、Shellに格納
            // XAMLとして書くとアプリ起動時に先頭タブが暗転する。おそらくOnAppearingからOnNavigatedに同時に処理されている
        if (保存データ.Hasアカウント情報())
        {
            new PostRequest().SendPushId();

            shellItemManager = new ShellItemManager(this);

            if (!shellItemManager.IsSetupNeeded)
            {
                return;
            }

            // The handler is registered only when IsSetupNeeded is true, so tapped notifications
            // are not routed to a tab when the early return above is taken.
            // 置き換えられた前のShellが通知を先に受けて消さないように、受け手はこのShellだけにする
            WeakReferenceMessenger.Default.Reset();
            WeakReferenceMessenger.Default.Register<PushNotificationReceived>(this, (r, m) =>
            {
                プッシュ通知タップで画面遷移();
            });

            // Opens the previously shown screen if one was recorded, otherwise CustomerId; a name
            // missing from TabDictionary leaves the selection unchanged.
            SetCurrentTab(アプリ共有データ.直前画面 ?? "CustomerId");
        }
        else
        {
            // テンプレートページを格納
            Items.Add(new ShellContent
            {
                ContentTemplate = new DataTemplate(typeof(Template))
            });
        }
    }

    // ページ移動
    protected override void OnNavigated(ShellNavigatedEventArgs args)
    {
        base.OnNavigated(args);

        if (!保存データ.Hasアカウント情報())
        {
            return;
        }

        // 先頭ページのXAMLで記述を試したが、Title は Setup() 処理からでないとInitializedをCallできない
        // 結局Title, 今選択中のタブ, メニュー閉じるボタンの表示/非表示はインスタンス化直後には行えない処理が発生
        shellItemManager.TitleLabel.Text = Shell.Current.CurrentItem?.CurrentItem?.Title ?? "";

        // ページが作成されるまでは処理を行わない
        if (!shellItemManager.IsSetupNeeded)
        {
            return;
        }

        // A location such as "//CustomerId" becomes "CustomerId", which is the form used for
        // TabDictionary keys, so tab pages hide the close button.
        string tagName = args.Current.Location.ToString().Replace("//", "");

        // メニューエレメントの閉じるボタンの表示を切り替え
        shellItemManager.TitleCloseButton.IsVisible = !shellItemManager.TabDictionary.TryGetValue(tagName, out _);
	}

    // プッシュ通知からのページ遷移
    private void プッシュ通知タップで画面遷移()
    {
        // 内容が空やPUSH_MAPPINGSにないときは空の名前になり、SetCurrentTabはタブを移さない
        string destinationPage = 定数.PUSH_MAPPINGS.GetValueOrDefault(保存データ.プッシュ通知内容 ?? "", "");

        // プッシュ通知情報を削除
        保存データ.プッシュ通知内容 = null;

        SetCurrentTab(destinationPage);
    }

    // ShellItemページ遷移
    private void SetCurrentTab(string page)
    {
        // Empty or unmapped names, for example from a notification with no match in PUSH_MAPPINGS,
        // return here without navigating.
        if (!shellItemManager.TabDictionary.TryGetValue(page, out int tabIndex))
        {
            return;
        }

        // The tab bar is made the shell's current item before its tab is chosen by the index
        // stored in TabDictionary.
        CurrentItem = shellItemManager.TabBar;
        shellItemManager.TabBar.CurrentItem = shellItemManager.TabBar.Items[tabIndex];
    }

    // メニューを閉じる
    private void CloseButton_Clicked(object sender, EventArgs e)
	{
		FlyoutIsPresented = false;
	}
}
