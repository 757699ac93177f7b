/*
 * Takes QR data handed over by Shell navigation and, once the page is shown, posts it for
 * registration on a background thread, then parses the JSON reply to choose the next screen. A
 * "failed" reply or unreadable JSON shows a communication error and returns to BeforeQrStart. On
 * success the returned codes go into the static 保存データ holder and the main page is replaced with
 * AppShell.
 */
using Mivinia.lib;
using Mivinia.Models;
using System.Text.Json;


namespace Mivinia.Views;

[QueryProperty(nameof(qrData), nameof(qrData))]
public partial class Standby : ContentPage
{
    private string data;
    /// <summary>
    /// Filled by Shell from the qrData navigation query parameter.
    /// </summary>
    public string qrData
    {
        get => data;
        set => data = value;
    }

    public Standby()
	{
		InitializeComponent();
	}

    async void StandbyNavigatedTo(object sender, NavigatedToEventArgs e)
    {
        var postRequest = new PostRequest();

        // The registration call returns its reply synchronously, so Task.Run keeps the UI thread
        // free while it runs.
        var results = await Task.Run(() => {
            return postRequest.会員登録(qrData);
        });

        if (results == "failed")
        {
            await DisplayAlert("エラー", "通信エラーが発生しました", "OK");
            await Shell.Current.GoToAsync("BeforeQrStart");
        }
        else
        {

            try
            {
                CustomerRegist registResults = JsonSerializer.Deserialize<CustomerRegist>(results);
                登録結果に応じて画面遷移(registResults);
            }
            catch (Exception)
            {
                await DisplayAlert("エラー", "通信エラーが発生しました", "OK");
                await Shell.Current.GoToAsync("BeforeQrStart");
            }
        }
    }

    async void 登録結果に応じて画面遷移(CustomerRegist registResults)
    {
        switch (registResults.result)
        {
            case "ERROR":
                if (registResults.message != null)
                {
                    await DisplayAlert("エラー", registResults.message, "OK");
                }
                await Shell.Current.GoToAsync("BeforeQrStart");
                break;

            case "SUCCESS":
                //グローバルに会員データを保管
                保存データ.会社コード = registResults.company;
                保存データ.店舗コード = registResults.store;
                保存データ.顧客コード = registResults.cust;
                保存データ.パスワード = registResults.pass;

                //端末IDを送信
                new PostRequest().SendPushId();

                // Replacing MainPage swaps out the whole navigation stack, leaving the
                // registration pages behind.
                Application.Current.MainPage = await Task.Run(() => new AppShell());

                break;

            // Any other result value, including null, lands here.
            default:
                //不正な値が返ってきたら再度QRコードを読み込んでください表示
                await DisplayAlert("エラー", "登録できませんでした。\r\n再度QRコードを読み込んでください。", "OK");
                await Shell.Current.GoToAsync("BeforeQrStart");
                break;
        }
    }
}
