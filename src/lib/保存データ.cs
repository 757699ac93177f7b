/*
 * Wraps MAUI Preferences: string settings go through 取得 and 保存, where saving null deletes the key,
 * while the terms flag is stored as a bool. The four account keys are treated as one set for the
 * presence check and for logout. The migration moves them, together with URL, from the older
 * shared name into the default store.
 */
using Microsoft.Maui.Storage;

namespace Mivinia.lib
{
	/// <summary>
	/// 起動をまたいで保持するデータ（MAUI の Preferences）
	/// </summary>
	public static class 保存データ
	{
		// 以前の Xamarin.Essentials 版が使っていた Preferences の共有名
		private static string 旧共有名 => AppInfo.Current.PackageName + ".xamarinessentials";

		/// <summary>
		/// nameof makes each key the property's own name, so renaming a property changes the stored
		/// key and leaves the old data unread.
		/// </summary>
		private static readonly string[] アカウント項目 = { nameof( 会社コード ), nameof( 店舗コード ), nameof( 顧客コード ), nameof( パスワード ) };

		public static string? URL { get => 取得( nameof( URL ) ); set => 保存( nameof( URL ), value ); }
		public static string? 会社コード { get => 取得( nameof( 会社コード ) ); set => 保存( nameof( 会社コード ), value ); }
		public static string? 店舗コード { get => 取得( nameof( 店舗コード ) ); set => 保存( nameof( 店舗コード ), value ); }
		public static string? 顧客コード { get => 取得( nameof( 顧客コード ) ); set => 保存( nameof( 顧客コード ), value ); }
		public static string? パスワード { get => 取得( nameof( パスワード ) ); set => 保存( nameof( パスワード ), value ); }
		public static string? プッシュID { get => 取得( nameof( プッシュID ) ); set => 保存( nameof( プッシュID ), value ); }
		public static string? プッシュ通知内容 { get => 取得( nameof( プッシュ通知内容 ) ); set => 保存( nameof( プッシュ通知内容 ), value ); }

		public static bool 利用規約同意済み
		{
			get => Preferences.Default.Get( nameof( 利用規約同意済み ), false );
			set => Preferences.Default.Set( nameof( 利用規約同意済み ), value );
		}

		/// <summary>
		/// 初回に作って保持する端末ID（会員登録で送る）
		/// </summary>
		public static string デバイスID
		{
			get
			{
				var id = 取得( nameof( デバイスID ) );
				// Only a missing key creates a new GUID, so the ID stays fixed until that key is
				// removed.
				if( id == null ) {
					id = Guid.NewGuid().ToString();
					保存( nameof( デバイスID ), id );
				}
				return id;
			}
		}

		/// <summary>
		/// Checks presence only: a key holding an empty string still counts.
		/// </summary>
		public static bool Hasアカウント情報() => アカウント項目.All( 項目 => Preferences.Default.ContainsKey( 項目 ) );

		/// <summary>
		/// アカウント（会社・店舗・顧客・パスワード）を忘れる。それ以外は残す
		/// </summary>
		public static void ログアウト()
		{
			foreach( var 項目 in アカウント項目 ) {
				Preferences.Default.Remove( 項目 );
			}
		}

		public static bool HasOldアカウント情報() => アカウント項目.All( 項目 => Preferences.Default.ContainsKey( 項目, 旧共有名 ) );

		/// <summary>
		/// 旧版のアカウントを（接続先URLとともに）今の保存先に移し、旧版の保存先から消す
		/// </summary>
		public static void Oldアカウント情報の保存と削除()
		{
			foreach( var 項目 in アカウント項目.Append( nameof( URL ) ) ) {
				var 値 = Preferences.Default.Get<string?>( 項目, null, 旧共有名 );
				if( 値 != null ) {
					保存( 項目, 値 );
				}
				// The old key is removed even when it was absent. HasOldアカウント情報 does not require
				// URL, so an install with no old URL keeps its current one.
				Preferences.Default.Remove( 項目, 旧共有名 );
			}
		}

		private static string? 取得( string 項目 ) => Preferences.Default.Get<string?>( 項目, null );

		// null を保存すると消える
		private static void 保存( string 項目, string? 値 )
		{
			if( 値 == null ) {
				Preferences.Default.Remove( 項目 );
				return;
			}
			Preferences.Default.Set( 項目, 値 );
		}
	}
}
