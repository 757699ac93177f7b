/*
 * Checks that 定数.サービスURL re-points service addresses at this machine only while
 * MIVINIA_SERVICE_URL is set, and that the device ID survives a restart.
 */
using Mivinia.lib;

public class 決まり : 端末テスト
{
	[Fact]
	public void サービスのアドレスは設定があるときだけこのマシンに向く()
	{
		Assert.Equal( URL + "PolicyFirstPage.htm", 定数.サービスURL( "https://app-host.example/asp/mivinia/PolicyFirstPage.htm" ) );
		Environment.SetEnvironmentVariable( "MIVINIA_SERVICE_URL", null );
		Assert.Equal( "https://service.example/asp/mivinia/QRcodeReader.htm", 定数.サービスURL( "https://service.example/asp/mivinia/QRcodeReader.htm" ) );
	}

	[Fact]
	public void デバイスIDは一度作れば次の起動でも同じ()
	{
		Phone.起動();
		var id = 保存データ.デバイスID;
		Phone.起動();
		Assert.Equal( id, 保存データ.デバイスID );
	}
}
