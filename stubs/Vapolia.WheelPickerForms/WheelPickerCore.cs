// Stands in for Vapolia.WheelPickerCore: the licence setting and the wheel definitions of the licensed wheel picker.
using System;
using Xamarin.Forms;

namespace Vapolia.WheelPickerCore
{
    public static class Config
    {
        /// <summary>The licence key the app registers before using a picker.</summary>
        public static string License { get; set; }

        internal static bool IsLicensed => LicenseCheck.IsValid(License);
    }

    /// <summary>
    /// The licence stays in force: a key is valid only if it is one the vendor issued and this library can verify.
    /// The stand-in can verify none and makes none, so every key, including a placeholder, is refused.
    /// </summary>
    internal static class LicenseCheck
    {
        private static readonly string[] VerifiableKeys = new string[0];

        internal static bool IsValid(string key)
            => !string.IsNullOrWhiteSpace(key) && Array.IndexOf(VerifiableKeys, key.Trim()) >= 0;
    }

    public enum WheelItemAlign { Center }

    public class WheelDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
        public WheelItemAlign HorizontalOptions { get; set; }
        public WheelItemAlign Alignment { get; set; }
    }
}
