/*
 * The open div element from HtmlWriter.Div; disposing writes </div>.
 */
namespace HttpFramework.Html
{
    public sealed class Div : Element
    {
    }
}
