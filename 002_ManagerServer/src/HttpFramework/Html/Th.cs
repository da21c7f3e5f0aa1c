/*
 * Declares Th as a sealed Element subtype with an empty body.
 */
namespace HttpFramework.Html
{
    public sealed class Th : Element
    {
    }
}
