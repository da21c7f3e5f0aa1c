/*
 * The open h4 element from HtmlWriter.H4; disposing writes </h4>.
 */
namespace HttpFramework.Html
{
    public sealed class H4 : Element
    {
    }
}
