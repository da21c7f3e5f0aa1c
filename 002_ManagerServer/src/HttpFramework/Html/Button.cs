/*
 * The open button element from HtmlWriter.Button; disposing closes it.
 */
namespace HttpFramework.Html
{
    public sealed class Button : Element
    {
    }
}
