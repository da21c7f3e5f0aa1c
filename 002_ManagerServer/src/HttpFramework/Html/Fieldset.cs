/*
 * The open fieldset element from HtmlWriter.Fieldset; disposing closes it.
 */
namespace HttpFramework.Html
{
    public sealed class Fieldset : Element
    {
    }
}
