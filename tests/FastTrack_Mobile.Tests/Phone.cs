/*
 * Sets Forms up on the calling thread in a fresh folder, runs the app until a condition holds, and
 * walks the visual tree to find buttons. The assembly attribute turns off parallel tests, since
 * the tests share singletons and static settings such as ApiConfig.BaseUrl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FormsPlatform;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FastTrack_Mobile.Tests
{
    /// <summary>
    /// Sets Forms up through the platform stand-in on the calling thread and finds views in the
    /// visual tree, as the phone host does.
    /// </summary>
    public static class Phone
    {
        public static string Init()
        {
            // A new GUID folder per call keeps each session's properties.json apart.
            var folder = Path.Combine(Path.GetTempPath(), "fasttrack-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            PhonePlatform.Init(Path.Combine(folder, "properties.json"));
            return folder;
        }

        public static void Run(Func<bool> condition)
        {
            // Throws a TimeoutException if the condition is not met within ten seconds.
            if (!PhonePlatform.RunUntil(condition, TimeSpan.FromSeconds(10)))
                throw new TimeoutException("the app did not reach the expected state");
        }

        public static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            // Children are copied with ToList, so a tree that changes during the walk does not
            // break enumeration. The order is pre-order, root first.
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
                foreach (var element in Descendants(child))
                    yield return element;
        }

        /// <summary>
        /// Returns null when no visible button has exactly this text, which some tests assert; Tap
        /// then throws on the null.
        /// </summary>
        public static Button Button(Element root, string text) =>
            Descendants(root).OfType<Button>().FirstOrDefault(x => x.IsVisible && x.Text == text);

        public static void Tap(Element root, string text) => Button(root, text).SendClicked();
    }
}
