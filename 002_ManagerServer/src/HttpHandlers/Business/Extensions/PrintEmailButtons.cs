/*
 * Renders a Print button, a Send email button and a hidden modal form into the current response,
 * then the scripts that drive them. The extension method wraps the caller's handler in a Writer
 * that copies its file, request, response and application, so the output lands in the same
 * response. The modal's fields are prefilled from stored email settings and from the caller's
 * subject, recipient and body. The inline email() function posts them, with a copy of the
 * printable page content, to the email endpoint for this file and reports the result in the modal.
 */
using System;
using System.Linq;
using Manager.Model;
using Manager.Globalization;
using System.Reflection;

namespace ManagerServer.Extensions
{
    internal static class PrintEmailButtons
    {
        internal static void WritePrintEmailButtons(this HttpHandler httpHandler, string subject, string to = null, string content = null)
        {
            var writer = new Writer(httpHandler);
            writer.Write(subject, to, content, httpHandler);
        }

        public sealed class Writer : HttpHandler
        {
            /// <summary>
            /// Copies the handler's context so the helper methods inherited from HttpHandler write
            /// to the caller's response and resolve the same file.
            /// </summary>
            public Writer(HttpHandler httpHandler)
            {
                this.FileID = httpHandler.FileID;
                this.Request = httpHandler.Request;
                this.Response = httpHandler.Response;
                this.Application = httpHandler.Application;
            }

            public void Write(string subject, string to, string content, HttpHandler httpHandler)
            {
                // Uses the single EmailSettings entity with the email-settings key.
                // SingleOrDefault throws if several match, and an empty EmailSettings is used when
                // none does.
                var s = this.GetEntityObjects().OfType<EmailSettings>().SingleOrDefault(x => x.Key == Manager.Serialization.EmailSettings) ?? new EmailSettings();

                using (Button(@class: "btn btn-default btn-sm", style: "font-weight: bold", onclick: "javascript:window.print()"))
                { 
                  Write(Strings.Print);
                }

                this.Write("&nbsp;");

                // Opens the modal below by its id instead of running a script.
                using (Button(@class: "btn btn-default btn-sm", style: "font-weight: bold", attributes: new[] { "toggle=modal", "target=#email-modal" }))
                {
                    Write(Strings.Send_email);
                }

                using (var emailModal = Div(id: "email-modal", @class: "modal"))
                using (Div(@class: "modal-dialog"))
                using (Div(@class: "modal-content"))
                {
                    using (Div(@class: "modal-header"))
                    {
                        // Close button written as raw markup with Bootstrap's data-dismiss
                        // attribute.
                        Write("<button type=\"button\" class=\"close\" data-dismiss=\"modal\" aria-hidden=\"true\">&times;</button>");
                        using (H4(@class: "modal-title"))
                        {
                            Write(Strings.EmailAsPdf);
                        }
                    }

                    using (Div(@class: "modal-body"))
                    {
                        using (Div(@class: "form-group"))
                        {
                            using (Label())
                            {
                                Write(Strings.From);
                            }
                            
                            var from = s.From;

                            // The stored sender may hold &lt; and &gt;, which are turned back into
                            // angle brackets so that a name followed by a bracketed address shows
                            // as typed. Null or blank values skip this and leave the field to its
                            // placeholder.
                            if (!string.IsNullOrWhiteSpace(from))
                            {
                                from = from.Replace("&lt;", "<").Replace("&gt;", ">");
                            }

                            this.InputText(id: "email-modal-from", @class: "form-control", style: "width: 100%", name: "From", value: from, placeholder: "no-reply@mailer.example");
                        }

                        using (Div(@class: "form-group"))
                        {
                            using (Label())
                            {
                                Write(Strings.To);
                            }

                            this.InputText(id: "email-modal-to", @class: "form-control", style: "width: 100%", name: "To", value: to);
                        }

                        using (Div(@class: "form-group"))
                        {
                            using (Label())
                            {
                                Write(Strings.Subject);
                            }

                            this.InputText(id: "email-modal-subject", @class: "form-control", style: "width: 100%", name: "Subject", value: subject, placeholder: subject);
                        }

                        using (Div(@class: "form-group"))
                        {
                            using (Label())
                            {
                                Write(Strings.Message_body);
                            }

                            // The body is read-only, so the message always carries the caller's
                            // content.
                            this.Textarea("email-modal-body", "form-control input-sm", "width: 100%; height: 100px", "Body", null, content, readOnly: true);
                        }

                        // Stays empty and hidden until the script's error handler puts the
                        // server's response text in it.
                        using (Div(id: "emailError", style: "color: red; font-weight: bold; display: none"))
                        {

                        }
                    }

                    using (Div(@class: "modal-footer"))
                    {
                        using (Button(@class: "btn btn-default", style: "font-weight: bold", attributes: new[] { "dismiss=modal" }))
                        {
                            Write(Strings.Cancel);
                        }
                        using (Button(id: "email-btn", @class: "btn btn-primary", style: "font-weight: bold", onclick: "javascript:email()"))
                        { 
                            Write(Strings.Send_email);
                        }

                        // Spinner shown while the request runs.
                        this.Write("<img src=\"resources/ajax-loader.gif\" style=\"display: none; margin-left: 10px; margin-right: 10px\" id=\"email-ajax-indicator\" />");
                    }
                }

                // jQuery must load before Bootstrap and the inline script, since both use it.
                this.Script("resources/jquery/jquery-1-8-2-min.js");
                // The assembly version in the query string changes the URL whenever the version
                // changes.
                this.Script("resources/bootstrap/js/bootstrap-min.js?v="
                	+ typeof(ManagerServer.HttpHandlers.Template).Assembly.GetName().Version.ToString()
                  );

                using (this.Script())
                {
                    // The script reads the fields, clones #printable-content and replaces each
                    // link with its plain text, then disables the send button while posting. The
                    // URL targets the Business.Email endpoint for this handler's FileID. On
                    // success it hides the modal and strips the modal-open class and the backdrop.
                    // On error it re-enables the button and shows the response text.
                    this.Write("function email() { \n    from = $('#email-modal-from').val();\n\tto = $('#email-modal-to').val();\n\tsubject = $('#email-modal-subject').val();\n    body = $('#email-modal-body').val();\n    htmlContent = $('#printable-content').clone();\n    htmlContent.find('a').each(function(){ var text = $(this).text(); $(this).before(text); $(this).remove() });\n    emailTracking = $('#email-modal-emailtracking').is(':checked') ? 'true' : 'false';\n\t$('#email-ajax-indicator').show();\n    $('#emailError').hide();\n    $('#email-btn').prop('disabled', true);\n\t$.ajax({\n\t\t\turl: '" + new ManagerServer.HttpHandlers.Businesses.Business.Email() { FileID = this.FileID.Value }.ToUrl() + "',\n\t\t\ttype: 'post',\n\t\t\tdata: { From: from, Body: body, To: to, Subject: subject, EmailTracking: emailTracking, Html: htmlContent.html() },\n\t        // callback handler that will be called on success\n\t\t\tsuccess: function(response, textStatus, jqXHR){\n                $('#email-btn').prop('disabled', false);\n\t\t\t\t$('#email-ajax-indicator').hide();\n                $('#email-modal').modal('hide');\n                $('body').removeClass('modal-open');\n                $('.modal-backdrop').remove();\n\t\t\t},\n\t\t\t// callback handler that will be called on error\n\t\t\terror: function(jqXHR, textStatus, errorThrown){\n\t\t\t\t$('#email-ajax-indicator').hide();\n\t\t\t\t$('#email-btn').prop('disabled', false);\n                $('#emailError').html(jqXHR.responseText);\n                $('#emailError').show();\n\t\t\t}\n\t\t});\n}");
                }
            }
        }
    }
}
