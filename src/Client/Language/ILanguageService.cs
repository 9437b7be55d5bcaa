/*
 * Declares a single method that maps one text to another string.
 */
namespace PELDEBEX.Client.Language
{
    public interface ILanguageService
    {
        string GetString(string text);
    }
}
