/*
 * Requests camera permission when the page loads. The start button goes to the "QRreader" route
 * only if permission is granted, and otherwise offers to open the app's settings.
 */
namespace Mivinia.Views;

public partial class BeforeQrStart : ContentPage
{
    public BeforeQrStart()
	{
		InitializeComponent();
	}
    private async void BeforeQrStartLoaded( object sender, EventArgs e )
    {
        // The result is ignored here, because the start button checks the status again.
        if( await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted )
            await Permissions.RequestAsync<Permissions.Camera>();
    }
    private async void ShowSettings()
    {
        if( await DisplayAlert( "カメラにアクセスできません", "QRコード読み取りのため、設定を変更しカメラへのアクセスをONにしてください", "設定を開く", "キャンセル" ) )
            AppInfo.Current.ShowSettingsUI();
    }
    private async void QrReaderStartClicked( object sender, EventArgs e )
	{
        if( await Permissions.CheckStatusAsync<Permissions.Camera>() == PermissionStatus.Granted )
			await Shell.Current.GoToAsync( "QRreader" );
        else ShowSettings();
	}
}
