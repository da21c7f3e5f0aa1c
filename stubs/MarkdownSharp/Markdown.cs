// Stand-in for MarkdownSharp (not served by this machine's NuGet registry): the members the pages call, handing the
// work to Markdig, which is served.
namespace MarkdownSharp
{
    using Markdig;

    public sealed class Markdown
    {
        // a single line break is a line break (<br />), not a space
        public bool AutoNewLines { get; set; }

        // bold and italic only around whole words (Markdig's CommonMark rules already ask for that)
        public bool StrictBoldItalic { get; set; }

        public string Transform(string text)
        {
            var pipeline = new MarkdownPipelineBuilder();
            if (AutoNewLines)
                pipeline.UseSoftlineBreakAsHardlineBreak();
            return Markdig.Markdown.ToHtml(text ?? string.Empty, pipeline.Build());
        }
    }
}
