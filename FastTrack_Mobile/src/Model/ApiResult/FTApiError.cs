/*
 * Holds the status code and message of a failed request, and maps the code to a German sentence
 * for the user.
 */
namespace FastTrack_Mobile.Model.ApiResult
{
    /// <summary>
    /// An error answer of the server.
    /// </summary>
    public class FTApiError
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }

        public string GetGermanStatusDescription()
        {
            switch (StatusCode)
            {
                case 400: return "Die Anfrage ist ungültig";
                case 401: return "Benutzername oder Passwort ist falsch, oder die Anmeldung ist abgelaufen";
                case 403: return "Für diese Aktion fehlt die Berechtigung";
                case 404: return "Der Eintrag wurde nicht gefunden";
                case 409: return "Der Eintrag existiert bereits oder wird noch verwendet";
                case 413: return "Die Datei ist zu groß";
                case 500: return "Auf dem Server ist ein Fehler aufgetreten";
                case 503: return "Der Server ist zurzeit nicht erreichbar";
                // Codes without a sentence of their own, including 0, show the number, so 418
                // gives "Unbekannter Fehler (418)".
                default: return $"Unbekannter Fehler ({StatusCode})";
            }
        }
    }
}
