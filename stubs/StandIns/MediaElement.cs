// Stands in for Xamarin.CommunityToolkit's MediaElement (video view); nothing else of the toolkit.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(MediaElement));
        public static readonly BindableProperty ShowsPlaybackControlsProperty =
            BindableProperty.Create(nameof(ShowsPlaybackControls), typeof(bool), typeof(MediaElement), false);
        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(MediaElement), Aspect.AspectFit);

        /// <summary>Path or URL of the video.</summary>
        public string Source
        {
            // Source is a plain string here, while the toolkit's Source is a MediaSource; nothing
            // is ever played.
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool ShowsPlaybackControls
        {
            get => (bool)GetValue(ShowsPlaybackControlsProperty);
            set => SetValue(ShowsPlaybackControlsProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }
    }
}
