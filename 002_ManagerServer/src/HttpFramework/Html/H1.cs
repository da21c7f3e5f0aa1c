/*
 * The open h1 element from HtmlWriter.H1; disposing writes </h1>.
 */
namespace HttpFramework.Html
{
    public sealed class H1 : Element
    {
    }
}
