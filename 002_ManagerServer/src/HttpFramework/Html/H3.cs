/*
 * The open h3 element from HtmlWriter.H3; disposing writes </h3>.
 */
namespace HttpFramework.Html
{
    public sealed class H3 : Element
    {
    }
}
