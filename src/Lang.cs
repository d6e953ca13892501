/*
 * Looks up UI phrases in English or Spanish by key. Each key maps to an array indexed by
 * PhrasesIndex, with English at 0 and Spanish at 1.
 */
using Microsoft.Maui.Devices;

namespace EduSystemViewer;

internal static class Lang
{
    public enum PhrasesIndex { English,Spanish}
    static Dictionary<string, string[]> _phrases = new Dictionary<string, string[]>()
    {
        { "yes", new string[]{ "Yes", "Si" }},
        { "confirm_delete_download", new string[]{ "Are you sure you want to delete this lesson and all of it notes and bookmarks?", "¿Está seguro que desea borrar esta lección con sus notas y marcadores?" }},
        { "is_offline", new string[]{ "You are currently offline. Only the downloads section will be available.", "No hay conexión al Internet. Solo el contenido descargado estará disponible." }},
        { "cancel", new string[]{ "Cancel", "Cancelar" }},
        { "confirm_delete_profile", new string[]{ "Are you sure you want to delete this profile and all of the downloaded content?", "¿Está seguro que desea borrar este perfil y todas las lecciones descargadas?" }},
        { "memory_is_full", new string[]{ "The memory is full.", "La memoria esta llena." }},
        { "network_persmission", new string[]{ "Network Permission", "Permisos" }},
        { "need_network_permissions", new string[]{ "Network permission is necessary in order to access de catalog.", "Los permisos son necesarios para acceder el catalogo." }},
        { "save", new string[]{ "Save", "Guardar" }},
        { "close", new string[]{ "Close", "Cerrar" }},
        { "", new string[]{ }}
    };

    /// <summary>
    /// Needs currentUser with a language set. The value english in any case picks English, and
    /// every other value picks Spanish, so p("close") gives Close or Cerrar. An unknown key throws
    /// KeyNotFoundException.
    /// </summary>
    public static string p(string phrase)
    {
        var language = EduSystemUser.currentUser.language.ToLower();
        return _phrases[phrase][(language == "english" ? (int)PhrasesIndex.English : (int)PhrasesIndex.Spanish)];
    }
}
