// Stands in for Acr.UserDialogs: alerts, toasts and prompts on the stand-in console, and a loading flag.
using System.Threading.Tasks;
using StandIns;

namespace Acr.UserDialogs
{
    public enum MaskType { Black }

    public enum InputType { Default, Name, DecimalNumber }

    public enum AutoCorrectionConfig { Default, No }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public InputType InputType { get; set; }
        public AutoCorrectionConfig AutoCorrectionConfig { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public class UserDialogs
    {
        /// <summary>The line that answers a prompt with Cancel.</summary>
        public const string CancelLine = "!cancel";

        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>True while the loading indicator is shown; the phone host reads it to know the app is idle.</summary>
        public bool IsLoadingVisible { get; private set; }
        public string LoadingTitle { get; private set; }

        public void Alert(string message, string title = null, string okText = null)
            => StandInConsole.WriteLine($"ALERT {title}: {message}");

        public void Toast(string text) => StandInConsole.WriteLine($"TOAST {text}");

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var line = StandInConsole.Ask($"PROMPT {config.Title} [{config.Text}]");
            var result = line == null || line == CancelLine
                ? new PromptResult(false, null)
                : new PromptResult(true, line);
            return Task.FromResult(result);
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            LoadingTitle = title;
            IsLoadingVisible = true;
        }

        public void HideLoading()
        {
            LoadingTitle = null;
            IsLoadingVisible = false;
        }
    }
}
