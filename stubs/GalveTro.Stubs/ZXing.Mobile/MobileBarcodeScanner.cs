// Stand-in for ZXing.Net.Mobile's camera scanner, which no registry here serves. The camera is a
// device: the scanner shows its TopText and takes the decoded text from DeviceInput; an empty
// answer means that no code was read. BarcodeFormat and Result are the real ZXing.Net types.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalveTro.Stubs;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public bool UseCustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }

        public async Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            Console.WriteLine($"Camera: {TopText}");
            var text = await DeviceInput.AskAsync();
            return string.IsNullOrEmpty(text) ? null : new Result(text, null, null, BarcodeFormat.QR_CODE);
        }
    }
}
