/*
 * Fetches the terms HTML on a worker thread and shows it in the WebView, then reveals the agree
 * button about a second later through a one-shot timer. Agreeing sets the consent flag in 保存データ
 * and navigates to BeforeQrStart.
 */
using Mivinia.lib;
using Microsoft.Maui;

namespace Mivinia.Views;

public partial class Policy : ContentPage
{
	public Policy()
	{
		InitializeComponent();
    }

    private async void PolicyLoaded(object sender, EventArgs e)
    {
        PostRequest postRequest = new PostRequest();
        string html = await Task.Run(() => postRequest.HttpPostWithPackage(定数.サービスURL("https://app-host.example/asp/mivinia/PolicyFirstPage.htm")));
        PolicyWebView.Source = new HtmlWebViewSource() { Html = html };

        // A marker string in the returned HTML switches the button label to cover the app terms as
        // well.
        if (html.Contains("is個別利用規約:1"))
        {
            agree.Text = "利用規約とアプリ利用規約に同意する";
        }

        var timer = new System.Timers.Timer(1000);
        timer.Elapsed += OnTimedEvent;
        // Fires once, 1000 ms after the terms arrive; Elapsed runs off the UI thread, so the button is
        // shown through the dispatcher.
        timer.AutoReset = false;
        timer.Enabled = true;
    }
    private void OnTimedEvent(Object? sender,
        System.Timers.ElapsedEventArgs e)
    {
        Dispatcher.Dispatch(() =>
        {
            agree.IsVisible = true;
        });
    }

    private async void agreeClicked(object sender, EventArgs e)
    {
        // The flag is set before navigation starts.
        保存データ.利用規約同意済み = true;
        await Shell.Current.GoToAsync("BeforeQrStart");
    }

}
