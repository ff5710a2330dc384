// Stands in for Plugin.NFC: the phone's NFC reader. While listening, the phone host presents a tag with PresentTag.
using System;

namespace Plugin.NFC
{
    public interface ITagInfo
    {
        string SerialNumber { get; }
    }

    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);
    public delegate void NdefMessagePublishedEventHandler(ITagInfo tagInfo);
    public delegate void TagDiscoveredEventHandler(ITagInfo tagInfo, bool format);
    public delegate void OnNfcStatusChangedEventHandler(bool isEnabled);

    public static class CrossNFC
    {
        public static bool IsSupported => true;
        public static NfcReader Current { get; } = new NfcReader();
    }

    public class NfcReader
    {
        private sealed class TagInfo : ITagInfo
        {
            public TagInfo(string serialNumber) => SerialNumber = serialNumber;
            public string SerialNumber { get; }
        }

        private bool isEnabled = true;

        public event NdefMessageReceivedEventHandler OnMessageReceived;
        public event OnNfcStatusChangedEventHandler OnNfcStatusChanged;
#pragma warning disable CS0067 // raised only when writing tags or by the iOS reading sheet; this phone has neither
        public event NdefMessagePublishedEventHandler OnMessagePublished;
        public event TagDiscoveredEventHandler OnTagDiscovered;
        public event EventHandler OniOSReadingSessionCancelled;
#pragma warning restore CS0067

        public bool IsAvailable => true;

        /// <summary>Whether NFC is switched on; the host may switch it, which raises OnNfcStatusChanged.</summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                OnNfcStatusChanged?.Invoke(value);
            }
        }

        public bool IsListening { get; private set; }

        public void StartListening() => IsListening = true;

        public void StopListening() => IsListening = false;

        /// <summary>Holds a tag with this serial to the phone: read only while listening and enabled.</summary>
        public bool PresentTag(string serialNumber)
        {
            if (!IsListening || !IsEnabled)
                return false;
            OnMessageReceived?.Invoke(new TagInfo(serialNumber));
            return true;
        }
    }
}
