// スタンドイン: BarcodeScanning.Native.Maui（ここでは提供されていない）。カメラは端末なので、
// このホストが見せたコード（Detect）を、CameraEnabled の間だけ OnDetectionFinished で知らせる。
namespace BarcodeScanning;

[Flags]
public enum BarcodeFormats
{
	None = 0,
	QRCode = 1,
}

public class BarcodeResult
{
	public string DisplayValue { get; init; } = "";
	public RectF PreviewBoundingBox { get; init; }
}

public class OnDetectionFinishedEventArg : EventArgs
{
	public BarcodeResult[] BarcodeResults { get; init; } = [];
}

public class CameraView : View
{
	public bool CameraEnabled { get; set; }
	public BarcodeFormats BarcodeSymbologies { get; set; }
	public bool TapToFocusEnabled { get; set; }
	public bool AimMode { get; set; }
	public bool TorchOn { get; set; }

	public event EventHandler<OnDetectionFinishedEventArg>? OnDetectionFinished;

	/// <summary>カメラにコードを見せる。カメラが切られていれば何も起きない</summary>
	public bool Detect( string text )
	{
		if( !CameraEnabled ) return false;
		// Every detection gets this fixed box; the library's camera reports where the code
		// actually sits in the preview.
		var 枠 = new RectF( 200, 400, 680, 680 );
		OnDetectionFinished?.Invoke( this, new() { BarcodeResults = [ new() { DisplayValue = text, PreviewBoundingBox = 枠 } ] } );
		return true;
	}
}

public static class Methods
{
	public static MauiAppBuilder UseBarcodeScanning( this MauiAppBuilder builder ) => builder;
}
