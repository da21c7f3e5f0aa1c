/*
 * The open form element from HtmlWriter.Form; disposing writes </form>.
 */
namespace HttpFramework.Html
{
    public sealed class Form : Element
    {
    }
}
