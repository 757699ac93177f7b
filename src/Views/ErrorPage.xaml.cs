/*
 * Shows a connectivity error inside the shell and recovers from it. On load it records the current
 * tab route while offline, and once online navigates back to that tab if a different route was
 * recorded. Reload rechecks the network, shows a spinner and replaces MainPage with a new AppShell
 * built on a worker thread.
 */
using Mivinia.lib;

namespace Mivinia.Views;

public partial class ErrorPage : ContentPage
{
	public ErrorPage(){
		InitializeComponent();
	}

    private async void ErrorPageLoaded(object sender, EventArgs e)
    {
        ShellSection? section = ((IElement)sender).Parent as ShellSection;
        // Falls back to an empty route when the page's parent is not a ShellSection.
        string currentTab = section != null ? section.CurrentItem.Route : "";
        if (!インターネット接続確認())
        {
            errorLabel.Text = "インターネットに接続されていません。\r\n通信環境をお確かめください。";
            // 以前訪問可に成功していた場所を保持
            アプリ共有データ.直前画面 = currentTab;
            return;
        }

        // 以前訪問可に成功していた場所から違う場合には戻る
        if(!(アプリ共有データ.直前画面 ?? currentTab).Equals(currentTab)) {
            await Shell.Current.GoToAsync("//"+currentTab);
        }
    }

    private async void ReloadButtonClicked(object sender, EventArgs e)
    {
        if (!インターネット接続確認())
        {
            errorLabel.Text = "インターネットに接続されていません。\r\n通信環境をお確かめください。";
            return;
        }

        // 画面ロード中
        reloadButton.IsEnabled = false;
        loadingBackground.Opacity = 0.4;
        loading.IsRunning = true;

        Application.Current!.MainPage = await Task.Run(() => new AppShell());
    }

    private bool インターネット接続確認()
    {
        // Only None counts as offline, so Local or Unknown access passes this check.
        return Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.None;
    }
}
