/*
 * Names the known search providers, from general web engines and maps to academic, media and AI
 * services; each value is its position from 0, so Google is 0.
 */
namespace GraphDB.Schema
{
    public enum KnownSearchProviders
    {
        Google,
        GoogleMaps,
        Bing,
        BingMaps,
        HereMaps,
        Yahoo,
        DuckDuckGo,
        StackOverflow,
        LinkedIn,
        Twitter,
        YouTube,
        Wikipedia,
        PubMed,
        MicrosoftAcademic,
        SemanticScholar,
        GoogleScholar,
        arXiv,
        WolframAlpha,
        Giphy,
        Unsplash,
        IconFinder,
        GrepApp,
        ChatGPT,
        Emoji,
    }
}
