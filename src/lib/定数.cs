/*
 * Supplies a fixed table from push action to page and a rewrite of service addresses.
 */
using System.Text.RegularExpressions;

namespace Mivinia.lib
{
	public static class 定数
	{
		/// <summary>
		/// プッシュ通知の action から開くタブページ
		/// </summary>
		public static readonly Dictionary<string, string> PUSH_MAPPINGS = new()
		{
			{ "customer", "CustomerId" },
			{ "coupon", "Coupon" },
			{ "message", "Message" },
		};

		/// <summary>
		/// 環境変数 MIVINIA_SERVICE_URL（"/" で終わるアドレス）があれば、サービスのアドレスの "https://…/asp/mivinia/" をそれに置き換える
		/// </summary>
		public static string サービスURL( string url )
		{
			var 接続先 = Environment.GetEnvironmentVariable( "MIVINIA_SERVICE_URL" );
			return String.IsNullOrEmpty( 接続先 ) ? url : Regex.Replace( url, "^https://[^/]+/asp/mivinia/", 接続先 );
		}
	}
}
