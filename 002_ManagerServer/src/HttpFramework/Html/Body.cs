/*
 * The open body element; disposing it writes the closing body tag.
 */
namespace HttpFramework.Html
{
    public sealed class Body : Element
    {
    }
}
