// スタンドイン: Android の API（Mono.Android と AndroidX のうちアプリが使うメンバーだけ）。
// ここには Android も端末もないので、プレーンな net10.0 で同じ名前を用意する。実行時の動きは Platform.cs。

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.OS
{
	public class Bundle
	{
		private readonly Dictionary<string, string?> 値 = new();

		public void PutString( string key, string? value ) => 値[ key ] = value;
		public string? GetString( string key ) => 値.GetValueOrDefault( key );
		public ICollection<string> KeySet() => 値.Keys;
	}
}

namespace Android.Content
{
	using Android.OS;

	public class Intent
	{
		public Bundle? Extras { get; private set; }

		public Intent PutExtra( string name, string? value )
		{
			( Extras ??= new Bundle() ).PutString( name, value );
			return this;
		}
	}

	public class Context
	{
		public const string NotificationService = "notification";

		/// <summary>
		/// Only "notification" yields an object, a new NotificationManager on each call, and every
		/// other name gives null. Android also returns its other system services.
		/// </summary>
		public virtual object? GetSystemService( string name ) =>
			name == NotificationService ? new Android.App.NotificationManager() : null;
	}
}

namespace Android.Content.PM
{
	public enum Permission { Denied = -1, Granted = 0 }

	public enum ScreenOrientation { Unspecified = -1, FullUser = 13 }

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000,
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string Camera = "android.permission.CAMERA";
			public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
		}
	}
}

namespace Android.App
{
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;

	[AttributeUsage( AttributeTargets.Class )]
	public sealed class ActivityAttribute : Attribute
	{
		public string? Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage( AttributeTargets.Class )]
	public sealed class ApplicationAttribute : Attribute { }

	public class Application : Context
	{
		public virtual void OnCreate() { }
	}

	public partial class Activity : Context
	{
		public Intent Intent { get; set; } = new();
		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

		protected virtual void OnCreate( Bundle? savedInstanceState ) { }
		protected virtual void OnNewIntent( Intent? intent ) { }
	}

	public enum NotificationImportance { Default = 3 }

	public class NotificationChannel( string id, string name, NotificationImportance importance )
	{
		public string Id { get; } = id;
		public string Name { get; } = name;
		public NotificationImportance Importance { get; } = importance;
	}

	public class NotificationManager
	{
		/// <summary>
		/// Does nothing here; Android registers the channel with the system so that notifications
		/// can be posted to it.
		/// </summary>
		public void CreateNotificationChannel( NotificationChannel channel ) { }
	}
}

namespace AndroidX.Core.Content
{
	using Android.Content.PM;

	public static class ContextCompat
	{
		// この端末は実行時の許可をひとつも与えない
		public static Permission CheckSelfPermission( Android.Content.Context context, string permission ) => Permission.Denied;
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		/// <summary>
		/// Only prints: no dialog appears and no result reaches the activity, unlike Android, which
		/// calls OnRequestPermissionsResult.
		/// </summary>
		public static void RequestPermissions( Android.App.Activity activity, string[] permissions, int requestCode ) =>
			Console.WriteLine( $"[許可] この端末は {string.Join( ", ", permissions )} に答えられない" );
	}
}

namespace Android.Graphics
{
	public class Bitmap { }

	public readonly record struct Color( int Argb )
	{
		public static Color Transparent => new( 0 );
		public static Color White => new( unchecked( (int)0xFFFFFFFF ) );
	}
}

namespace Android.Net
{
	public class Uri( string text )
	{
		/// <summary>スキームの後ろ、フラグメントの前（"http://a/b" なら "//a/b"）</summary>
		public string EncodedSchemeSpecificPart => text[ ( text.IndexOf( ':' ) + 1 ).. ].Split( '#' )[ 0 ];

		public override string ToString() => text;
	}
}

namespace _Microsoft.Android.Resource.Designer
{
	public class ResourceConstant { }
}
