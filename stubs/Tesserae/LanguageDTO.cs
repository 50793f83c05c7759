// Stand-in for the Tesserae UI library: a language as passed in settings; a Language converts to it.
namespace Tesserae
{
    public sealed record LanguageDTO(Language Language)
    {
        public static implicit operator LanguageDTO(Language language) => new LanguageDTO(language);
    }
}
