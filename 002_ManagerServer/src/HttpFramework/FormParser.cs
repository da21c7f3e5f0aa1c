/*
 * Parses a posted body into form fields and uploaded files, choosing the format by content-type
 * prefix; a body of any other type leaves the request untouched. A multipart body is split on its
 * boundary bytes by a plain byte search. Each part's headers are decoded as UTF-8, and its name
 * and filename are read from them.
 */
namespace HttpFramework
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Web;

    // Fills HttpRequest.Form and Files from a posted body (url-encoded or multipart).
    static class FormParser
    {
        public static void Parse(string contentType, byte[] body, HttpRequest request)
        {
            contentType = contentType ?? "";
            if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                // The body decodes as UTF-8. A value without a key is skipped, and a repeated key
                // arrives as one comma-joined value, as ParseQueryString combines them.
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                foreach (var key in form.AllKeys.Where(x => x != null))
                    request.Form[key] = form[key];
            }
            else if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                // The boundary is the text after boundary= with its quotes stripped, prefixed by
                // two dashes as it appears in the body.
                var boundary = Encoding.UTF8.GetBytes("--" + contentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"'));
                var start = IndexOf(body, boundary, 0);
                while (start >= 0)
                {
                    // Steps over the boundary and the CRLF after it to reach the part's headers.
                    var partStart = start + boundary.Length + 2;
                    var end = IndexOf(body, boundary, partStart);
                    if (end < 0)
                        break;
                    // Headers end at the first blank line; a part whose blank line lies beyond the
                    // next boundary is skipped.
                    var headerEnd = IndexOf(body, Encoding.UTF8.GetBytes("\r\n\r\n"), partStart);
                    if (headerEnd > 0 && headerEnd < end)
                    {
                        var headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
                        // The content runs from after the blank line to two bytes before the next
                        // boundary, dropping the CRLF that precedes it.
                        var content = body.Skip(headerEnd + 4).Take(end - 2 - headerEnd - 4).ToArray();
                        var name = Attribute(headers, "name");
                        var fileName = Attribute(headers, "filename");
                        // A part without a filename is a field; a file input left empty, with an
                        // empty filename and no bytes, is dropped.
                        if (fileName == null)
                            request.Form[name] = Encoding.UTF8.GetString(content);
                        else if (content.Length > 0 || fileName != "")
                            request.Files.Add(new HttpFile { Name = name, FileName = fileName, Content = content, ContentType = Header(headers, "Content-Type") });
                    }
                    // The closing boundary has no following boundary, so the next search fails and
                    // ends the loop.
                    start = end;
                }
            }
        }

        static string Attribute(string headers, string name)
        {
            // The leading space keeps name from matching inside filename; for example, from '
            // name="doc"; filename="a.pdf"', name gives doc and filename gives a.pdf.
            var key = " " + name + "=\"";
            var i = headers.IndexOf(key, StringComparison.OrdinalIgnoreCase);
            if (i < 0)
                return null;
            i += key.Length;
            return headers.Substring(i, headers.IndexOf('"', i) - i);
        }

        static string Header(string headers, string name)
        {
            // Finds the header line by its name and colon, case-insensitive, and returns the
            // trimmed rest; it is null when absent.
            var line = headers.Split(new[] { "\r\n" }, StringSplitOptions.None).FirstOrDefault(x => x.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase));
            return line == null ? null : line.Substring(name.Length + 1).Trim();
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            // Answers the first index at or after from where the whole pattern matches, or -1.
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
