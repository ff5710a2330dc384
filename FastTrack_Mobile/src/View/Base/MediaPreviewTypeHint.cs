namespace FastTrack_Mobile.View.Base
{
    /// <summary>
    /// What MediaPreviewView should show a source as, when its name does not tell.
    /// </summary>
    public enum MediaPreviewTypeHint
    {
        Image,
        Video,
        Document
    }
}
