/*
 * Detects barcodes in the camera preview, outlines each one on a graphics overlay, and acts on the
 * first result: it stops the camera, stores a server URL taken from the text, and navigates to
 * Standby with the raw text as "qrData".
 */
using BarcodeScanning;
using Mivinia.lib;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mivinia.Views;

public partial class QRreader : ContentPage
{
    private readonly BarcodeDrawable _drawable = new();
    public QRreader()
    {
        InitializeComponent();

        new ShellItemManager(this, "QRコード読み取り");
        graphics.Drawable = _drawable;
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // 他のページに移動するときにカメラを無効にする
        cameraView.CameraEnabled = false;
    }

    private void CameraView_OnDetectionFinished(object sender, OnDetectionFinishedEventArg e)
    {
        _drawable.barcodeResults = e.BarcodeResults.ToHashSet();
        graphics.Invalidate();

        // CameraEnabled is checked so that a detection arriving after the camera was stopped
        // cannot navigate a second time.
        if (e.BarcodeResults.Length > 0 && cameraView.CameraEnabled)
        {
            // ページを離れる前の次のフレームで再び遷移しないように、読み取ったらカメラを止める
            cameraView.CameraEnabled = false;
            // When several codes are in view, only the first result is used.
            var text = e.BarcodeResults.First().DisplayValue;
            URLの保存(text);
            var navigationParameter = new Dictionary<string, object>()
            {
                { "qrData", text}
            };
            Shell.Current.GoToAsync(nameof(Standby), navigationParameter);
        }
    }


    private void TorchButton_Clicked(object sender, EventArgs e)
    {
        cameraView.TorchOn = !cameraView.TorchOn;
    }

    private void URLの保存(string txt)
    {
        // Clearing first means text without a matching SERVER tag leaves URL null rather than a
        // previous scan's value.
        保存データ.URL = null;
        // Group 1 captures from "http" up to the closing tag; the match fails unless at least one
        // character follows the tag.
        var match = Regex.Match(txt, @"<SERVER>(http.+)</SERVER>.+");
        if (match.Success)
        {
            保存データ.URL = match.Groups[1].Value;
        }
    }

    private class BarcodeDrawable : IDrawable
    {
        public IReadOnlySet<BarcodeResult> barcodeResults;
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            if (barcodeResults != null && barcodeResults.Count > 0)
            {
                canvas.StrokeSize = 10f;
                canvas.StrokeColor = Colors.White;

                // Box coordinates are drawn as physical pixels by scaling the canvas down by the
                // display density.
                float scale = 1.0f / canvas.DisplayScale;
                canvas.Scale(scale, scale);

                foreach (var barcodeResult in barcodeResults)
                {
                    canvas.DrawRectangle(barcodeResult.PreviewBoundingBox);
                }
            }
        }
    }
}
