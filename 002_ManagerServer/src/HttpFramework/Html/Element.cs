namespace HttpFramework.Html
{
    using System;

    // An open HTML element: writes through the writer that opened it, and closes its tag when disposed.
    public abstract class Element : HtmlWriter, IDisposable
    {
        HtmlWriter writer;

        string tag;

        internal void Open(HtmlWriter writer, string tag)
        {
            this.writer = writer;
            this.tag = tag;
        }

        public override void Write(string text)
        {
            writer.Write(text);
        }

        public void Dispose()
        {
            if (tag != null)
                writer.Write("</" + tag + ">");
            tag = null;
        }
    }
}
