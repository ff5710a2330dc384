/*
 * Shows a full-page preview of an image, a video or other web content, chosen in the constructor
 * from the type hint and the source string. Images go into a pinch-to-zoom container, and local
 * videos go into a media element on iOS or an HTML video tag elsewhere. Remote videos are first
 * downloaded to a temp file and then shown the same way once the download finishes. LayoutSubviews
 * resizes the inserted view whenever the page size changes, and OnDetach deletes any downloaded
 * file recorded in CachedPath.
 */
using CalneZa.Model;
using CalneZa.View;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace FastTrack_Mobile.View.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaPreviewView : DSNavigationView
    {
        /// <summary>
        /// Set only after a remote video has been downloaded and moved into place; OnDetach deletes
        /// the file at this path.
        /// </summary>
        public string CachedPath { get; set; }

        public MediaPreviewView(string previewSource, MediaPreviewTypeHint typeHint = MediaPreviewTypeHint.Image, string description = null)
        {
            InitializeComponent();
            SizeChanged += MediaPreviewView_SizeChanged;
            this.DescriptionLabel.Text = description;

            // The image branch wins whenever the source contains ".jpg" or ".png", even when the
            // hint says Video.
            if (typeHint == MediaPreviewTypeHint.Image || previewSource.Contains(".jpg") || previewSource.Contains(".png"))
            {
                var imageContainer = new PinchToZoomContainer()
                {
                    Content = new Image() { Source = previewSource },
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Index 0 puts the media above the existing stack children, which is where
                // LayoutSubviews expects to find it.
                this.Stack.Children.Insert(0, imageContainer);
                this.LayoutSubviews();
            }
            else if (typeHint == MediaPreviewTypeHint.Video)
            {
                if (previewSource.StartsWith("http"))
                {
                    // The constructor cannot await, so the download runs detached and this branch
                    // returns before any layout; the download code inserts the player and calls
                    // LayoutSubviews itself.
                    TaskUtilities.FireAndForgetAsync(this.DownloadVideoFileAndPlay(previewSource));
                    return;
                }

                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    var mediaView = new MediaElement()
                    {
                        Source = previewSource,
                        ShowsPlaybackControls = true,
                        Aspect = Aspect.AspectFit
                    };

                    this.Stack.Children.Insert(0, mediaView);
                }
                else
                {
                    var webView = new Xamarin.Forms.WebView();
                    webView.BackgroundColor = Xamarin.Forms.Color.Black;
                    var html = "<!doctype html><html><head><meta charset=\"utf-8\" /><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, user-scalable=no\" /></head><body style=\"margin: 0; padding: 0; width: 100%; height: 100%; background-color: black\">";
                    html += "<video src=\"" + previewSource + "\" controls loop preload=\"auto\" style=\"width: 100%; max-height: 100%; position: absolute; margin: auto; top: 0; left: 0; right: 0; bottom: 0;\"/>";
                    html += "</body></html>";

                    webView.Source = new HtmlWebViewSource() { Html = html };
                    this.Stack.Children.Insert(0, webView);
                }
                this.LayoutSubviews();
            }
            else
            {
                // Any other hint replaces the whole page content with a web view, so the stack,
                // the description label and LayoutSubviews no longer affect what is shown.
                var webView = new Xamarin.Forms.WebView();
                webView.BackgroundColor = Xamarin.Forms.Color.Black;

                // Pinch zoom is enabled on Android while the on-screen zoom buttons stay hidden.
                webView.On<Xamarin.Forms.PlatformConfiguration.Android>().EnableZoomControls(true);
                webView.On<Xamarin.Forms.PlatformConfiguration.Android>().DisplayZoomControls(false);

                webView.Source = previewSource;
                this.Content = webView;
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Unhooks the handler added in the constructor so the detached page is no longer laid
            // out on resize.
            this.SizeChanged -= MediaPreviewView_SizeChanged;
            this.Content = null;
            if (this.CachedPath != null)
            {
                File.Delete(this.CachedPath);
            }
        }

        private async Task DownloadVideoFileAndPlay(string uriString)
        {
            var client = new WebClient();
            var downloadPath = Path.GetTempFileName();
            string movePath = null;
            bool success = true;

            // The progress view's cancel action calls CancelAsync, which ends the awaited download
            // with a cancelled or failed result.
            var progressView = await DSProgressView.ShowProgress("Bitte Warten", "Datei wird geladen", null);
            progressView.CancelButtonTitle = "Abbrechen";
            progressView.CancelAction = () => client.CancelAsync();

            // GetTempFileName creates an empty file, and it is removed before the download writes
            // to the same path.
            if (File.Exists(downloadPath))
            {
                File.Delete(downloadPath);
            }

            try
            {
                client.Proxy = null;
                client.DownloadProgressChanged += (sender, e) =>
                {
                    double progressValue = e.ProgressPercentage / 100.0;
                    // Below 5 percent, progress is taken from the byte count instead, for example
                    // 25,000,000 bytes reports 0.25.
                    if (e.ProgressPercentage < 5)
                    {
                        progressValue = e.BytesReceived / 1e8;
                    }
                    progressView?.ProgressHandler.Report(progressValue);
                };
                client.DownloadFileCompleted += (sender, e) =>
                {
                    // A cancelled or failed download clears success here; the same outcome may
                    // also arrive as an exception from the awaited task, which the catch handles.
                    if (e.Cancelled || e.Error != null)
                    {
                        success = false;
                    }
                };
                await client.DownloadFileTaskAsync(new Uri(uriString), downloadPath);

                string filename = null;
                // A filename from the Content-Disposition header is preferred, and GetFileName
                // strips any directory part it contains.
                if (Array.IndexOf(client.ResponseHeaders.AllKeys, "Content-Disposition") >= 0)
                {
                    var disposition = new System.Net.Mime.ContentDisposition(client.ResponseHeaders["Content-Disposition"]);
                    if (disposition != null)
                    {
                        filename = Path.GetFileName(disposition.FileName);
                    }
                }

                if (string.IsNullOrEmpty(filename))
                {
                    // Falls back to the last URL path segment, for example "/a/clip.mp4" in the
                    // URL gives "clip.mp4".
                    filename = Path.GetFileName(new Uri(uriString).LocalPath);
                }

                // Empty, "." and ".." are rejected so that the combined path always names a file
                // inside the temp directory.
                if (!string.IsNullOrEmpty(filename) && filename != "." && filename != "..")
                {
                    movePath = Path.Combine(Path.GetDirectoryName(downloadPath), filename);
                }
                else
                {
                    success = false;
                    // Returning here still runs the finally block, which deletes the downloaded
                    // file because success is false.
                    return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                success = false;
            }
            finally
            {
                // UI changes are queued to the main thread, and the client is disposed straight
                // after queuing because the queued code does not use it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    progressView?.Dismiss(true);
                    if (success && File.Exists(downloadPath))
                    {
                        // File.Move throws if the target already exists, so an earlier copy with
                        // the same name is deleted first.
                        if (File.Exists(movePath))
                        {
                            File.Delete(movePath);
                        }
                        File.Move(downloadPath, movePath);

                        if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        {
                            var mediaView = new MediaElement()
                            {
                                Source = movePath,
                                ShowsPlaybackControls = true,
                                Aspect = Aspect.AspectFit
                            };
                            this.Stack.Children.Insert(0, mediaView);
                        }
                        else
                        {
                            var webView = new Xamarin.Forms.WebView();
                            webView.BackgroundColor = Xamarin.Forms.Color.Black;
                            var html = "<!doctype html><html><head><meta charset=\"utf-8\" /><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, user-scalable=no\" /></head><body style=\"margin: 0; padding: 0; width: 100%; height: 100%; background-color: black\">";
                            // The local path is HTML-encoded before it is placed in the src
                            // attribute.
                            html += "<video src=\"" + WebUtility.HtmlEncode(movePath) + "\" controls loop preload=\"auto\" style=\"width: 100%; max-height: 100%; position: absolute; margin: auto; top: 0; left: 0; right: 0; bottom: 0;\"/>";
                            html += "</body></html>";

                            webView.Source = new HtmlWebViewSource() { Html = html };
                            this.Stack.Children.Insert(0, webView);
                        }
                        this.LayoutSubviews();

                        // Recording the path here lets OnDetach delete the moved file; a failed
                        // download is cleaned up in the else branch instead.
                        this.CachedPath = movePath;
                    }
                    else
                    {
                        if (File.Exists(downloadPath))
                        {
                            File.Delete(downloadPath);
                        }
                    }
                });

                client.Dispose();
            }
        }

        private void MediaPreviewView_SizeChanged(object sender, EventArgs e)
        {
            this.LayoutSubviews();
        }

        private void LayoutSubviews()
        {
            // Resizing runs only when the stack holds exactly two children, that is once a media
            // view has been inserted next to the one other child.
            if (this.Stack.Children.Count == 2)
            {
                double descriptionHeight = this.DescriptionLabel.HeightRequest;

                if (string.IsNullOrEmpty(DescriptionLabel.Text))
                {
                    // With no description the label is hidden and takes no space.
                    descriptionHeight = 0;
                    DescriptionLabel.IsVisible = false;
                }

                // Media height is the page height minus the label height and a 20-unit margin, for
                // example 800 - 60 - 20 = 720, or 780 with no description.
                this.Stack.Children[0].HeightRequest = this.Height - descriptionHeight - 20;
            }
        }
    }
}
