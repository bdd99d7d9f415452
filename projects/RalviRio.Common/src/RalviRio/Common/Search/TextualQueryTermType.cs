/*
 * Kinds of textual search terms, including single terms, phrases and OR lists.
 */
namespace RalviRio.Common.Search;

public enum TextualQueryTermType
{
    SingleTerm = 0,
    SingleTermStartsWith = 1,
    SingleTermEndsWith = 2,
    SingleTermContains = 3,
    Phrase = 4,
    OrList = 5
}
#nullable restore
