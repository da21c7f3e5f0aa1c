/*
 * Declares Li as a sealed Element that adds no members of its own.
 */
namespace HttpFramework.Html
{
    public sealed class Li : Element
    {
    }
}
