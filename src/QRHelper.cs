/*
 * Uses ZXing to turn a string into an array of QR code pixels.
 */
using ZXing;
using ZXing.QrCode;
using UnityEngine;

public class QRHelper {
	/// <summary>
	/// Returns width-by-height pixels, and Margin 0 leaves no border around the code.
	/// </summary>
	public static Color32[] Encode(string textForEncoding, int width, int height) {
		var writer = new BarcodeWriter {
			Format = BarcodeFormat.QR_CODE,
			Options = new QrCodeEncodingOptions {
				Height = height,
				Width = width,
				Margin = 0
			}
		};
		return writer.Write(textForEncoding);
	}
}
