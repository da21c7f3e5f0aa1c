/*
 * The open html element from HtmlWriter.Html; disposing writes </html>.
 */
namespace HttpFramework.Html
{
    public sealed class Html : Element
    {
    }
}
