/*
 * The open head element from HtmlWriter.Head; disposing writes </head>.
 */
namespace HttpFramework.Html
{
    public sealed class Head : Element
    {
    }
}
