namespace Mivinia.Models
{
	/// <summary>
	/// 通知がタップされたことを MainActivity から AppShell に知らせるメッセージ
	/// </summary>
	public record PushNotificationReceived( string Platform );
}
