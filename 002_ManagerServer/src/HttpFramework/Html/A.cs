/*
 * The open a element from HtmlWriter.A; disposing it writes </a>.
 */
namespace HttpFramework.Html
{
    public sealed class A : Element
    {
    }
}
