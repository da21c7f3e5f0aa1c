/*
 * Renders a printable delivery note page for one note in the current business file. Get loads the
 * note by Key and redirects to the delivery notes list if it is missing. Otherwise it gathers the
 * customers, business details, envelope offsets, logo and delivery note email template, then
 * writes HTML. The panel heading holds the Edit, Clone and print/email buttons. The body holds the
 * document itself: logo and title, the customer address block, dates and reference numbers beside
 * the business details, a line table, notes or default instructions, and a Date/Name/Signature
 * footer. Text taken from the note, the customer and the business details is HTML-encoded before
 * it is written, and newlines in multi-line fields become <br /> tags.
 */
using System;
using System.Linq;
using System.Net;
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.DeliveryNotes
{
    /// <summary>
    /// Read-only HTML view of a single delivery note, sized for printing. FileID comes from the
    /// HtmlResource base and selects whose objects are read; Key selects the note within that file.
    /// </summary>
    sealed class DeliveryNoteView : HtmlResource
    {
        /// <summary>
        /// Matched against DeliveryNote.Key to find the note. The same value becomes the Edit
        /// form's Key and the Clone form's Source.
        /// </summary>
        public Guid Key;

        /// <summary>
        /// Everything is written inside the Template using-block, so the page is closed out even on
        /// the early redirect path.
        /// </summary>
        public override void Get()
        {
            using (new Template(this, Manager.Globalization.Strings.DeliveryNote))
            {
                // SingleOrDefault yields null when no delivery note has this Key. It throws if two
                // notes share the Key, so keys are expected to be unique within a file.
                var d = Objects.Get(FileID.Value)
                    .OfType<DeliveryNote>()
                    .SingleOrDefault(x => x.Key == Key);
                if (d == null)
                {
                    // An unknown or stale key sends the user back to the delivery notes list for
                    // the same file instead of rendering an empty page. The return leaves through
                    // the using-block, so the Template is still disposed.
                    Response.RedirectLocation = new DeliveryNotes { FileID = FileID }.ToUrl();
                    return;
                }
                // Customers are indexed by Key so the note's optional Customer reference can be
                // resolved below. ToDictionary throws on duplicate customer keys.
                var customers = Objects.Get(FileID.Value)
                    .OfType<Customer>()
                    .ToDictionary(x => x.Key);
                var bd = this.GetBusinessDetails();
                // Takes the window-faced envelope settings object stored under the fixed
                // serialization key. When none exists, a new default instance is used, and its
                // nullable padding offsets leave the base paddings unchanged.
                var fe = Objects.Get(FileID.Value).OfType<WindowFacedEnvelope>().FirstOrDefault(x => x.Key == Manager.Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope();
                // A blank business name in the business details falls back to the business's own
                // name, so the bold header cell further down is not left empty.
                if (String.IsNullOrWhiteSpace(bd.BusinessName))
                    bd.BusinessName = this.GetBusinessName();
                var customerEmail = "";
                // Stays an empty string when the note has no customer or references a customer
                // that no longer exists. It is then passed as the recipient to the print/email
                // buttons.
                if (d.Customer.HasValue && customers.ContainsKey(d.Customer.Value))
                {
                    customerEmail = customers[d.Customer.Value].Email;
                }
                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header"))
                            Write(Manager.Globalization.Strings.DeliveryNote);
                        Write("&nbsp;&nbsp;");
                        // Edit opens the form bound to this note's Key, with a referrer pointing
                        // back to this view.
                        using (A(new DeliveryNoteForm
                        {
                            FileID = FileID,
                            Key = Key,
                            Referrer = ToReferrer()
                        }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
                            Write(Manager.Globalization.Strings.Edit);
                        Write("&nbsp;");
                        // Clone gives the form no Key and passes this note's key as Source
                        // instead. Its referrer is a view with no Key, and AppendKeyToReferrer is
                        // set on the form.
                        using (A(new DeliveryNoteForm
                        {
                            FileID = FileID,
                            AppendKeyToReferrer = true,
                            Referrer = new DeliveryNoteView { FileID = FileID }.ToReferrer(),
                            Source = Key,
                        }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
                            Write(Manager.Globalization.Strings.Clone);
                        Write("&nbsp;");
                        // The subject and body come from the stored delivery note email template
                        // and are handed to the shared print/email button helper together with the
                        // customer email.
                        var etDeliveryNote = this.GetEmailTemplate(Manager.Serialization.EmailTemplateDeliveryNote);
                        this.WritePrintEmailButtons(etDeliveryNote.Subject, customerEmail, etDeliveryNote.Body);
                    }
                    using (Div(@class: "panel-body well"))
                    {
                        // Only the content inside this div makes up the document. The heading
                        // buttons sit outside it, and the width is capped at 800px.
                        using (Div(id: "printable-content", @class: "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
                        {
                            using (Style())
                            {
                                // Under print media, h3 headings inside div.frame are left-aligned
                                // at 24pt. The next two rules size the description and quantity
                                // cells of the line table.
                                Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
                                Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
                                Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: center; width: 100px }");
                            }
                            using (Div(style: "line-height: 175%"))
                            {
                                using (Div(style: "float: right"))
                                {
                                    // Only the first logo object in the file is considered. An
                                    // image is emitted only when that logo exists and has
                                    // non-empty content; the image itself is served through the
                                    // BusinessLogo resource.
                                    var logo = Objects.Get(FileID.Value).OfType<Logo>().FirstOrDefault();
                                    if (logo != null)
                                    {
                                        var content = logo.Content;
                                        if (content != null && content.Length > 0)
                                        {
                                            Img(new BusinessLogo
                                            {
                                                FileID = FileID,
                                                Key = logo.Key
                                            }.ToUrl(), style: "max-width: 300px; max-height: 150px");
                                        }
                                    }
                                }
                                using (H1(style: "float: left; margin-bottom: 20px; margin-top: 0px"))
                                    Write(Manager.Globalization.Strings.DeliveryNote);
                                // The gap above the address starts at 20px and is shifted by the
                                // envelope's vertical offset. For example, an offset of 15 gives
                                // 35px and an offset of -5 gives 15px.
                                var customerAddressVerticalPadding = 20;
                                if (fe.CustomerAddressVerticalPadding.HasValue)
                                {
                                    customerAddressVerticalPadding = customerAddressVerticalPadding + fe.CustomerAddressVerticalPadding.Value;
                                }
                                // This empty div clears the floated logo and heading and applies
                                // the computed top padding, so the address lands at the same
                                // height on every page.
                                using (Div(style: "clear: both; padding-top: " + customerAddressVerticalPadding + "px"))
                                { }
                                // The customer lookup is repeated here. A missing or dangling
                                // reference gives null for both the customer and its name.
                                var customer = d.Customer.HasValue && customers.ContainsKey(d.Customer.Value)
                                    ? customers[d.Customer.Value]
                                    : null;
                                var customerName = d.Customer.HasValue && customers.ContainsKey(d.Customer.Value)
                                    ? customers[d.Customer.Value].Name
                                    : null;
                                var customerAddress = d.DeliveryAddress;
                                // The whole "To" block is skipped when both the customer name and
                                // the delivery address are blank. A customer business identifier
                                // on its own does not make the block appear.
                                if (!String.IsNullOrWhiteSpace(customerName) || !String.IsNullOrWhiteSpace(customerAddress))
                                {
                                    // The gap between the "To" label and the address starts at
                                    // 10px and is shifted by the envelope's horizontal offset in
                                    // the same way as the vertical gap.
                                    var customerAddressHorizontalPadding = 10;
                                    if (fe.CustomerAddressHorizontalPadding.HasValue)
                                    {
                                        customerAddressHorizontalPadding = customerAddressHorizontalPadding + fe.CustomerAddressHorizontalPadding.Value;
                                    }
                                    using (Div(style: "float: left; padding-right: " + customerAddressHorizontalPadding + "px; line-height: 175%; font-size: 13px"))
                                        Write("<b>" + Manager.Globalization.Strings.To + "</b>");
                                    using (Div(style: "float: left; max-width: 250px; line-height: 175%; font-size: 13px"))
                                    {
                                        if (!String.IsNullOrWhiteSpace(customerName))
                                            Write(WebUtility.HtmlEncode(customerName));
                                        if (!String.IsNullOrWhiteSpace(customerAddress))
                                        {
                                            Br();
                                            // The delivery address comes from the note itself, not
                                            // from the customer record, so each note can be sent
                                            // to a different place.
                                            Write(WebUtility.HtmlEncode(customerAddress).Replace("\n", "<br />"));
                                        }
                                        if (customer != null && !String.IsNullOrWhiteSpace(customer.BusinessIdentifier))
                                        {
                                            Br();
                                            Write(WebUtility.HtmlEncode(customer.BusinessIdentifier));
                                        }
                                    }
                                }
                                // This right-floated table has two cells. The left cell holds the
                                // delivery date and any references, and the right cell holds the
                                // business name, contact information and identifier.
                                using (Table(style: "float: right"))
                                using (Tr())
                                {
                                    using (Td(style: "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top"))
                                    {
                                        using (Div())
                                        {
                                            Write("<b>" + Manager.Globalization.Strings.DeliveryDate + "</b>");
                                            Br();
                                            Write(d.DeliveryDate.ToLocalShortDisplayString());
                                        }
                                        // Each reference (delivery note number, order number,
                                        // invoice number) appears only when it is non-blank. It is
                                        // written with a "# " prefix and a 10px top margin.
                                        if (!String.IsNullOrWhiteSpace(d.DeliveryNoteNumber))
                                        {
                                            using (Div(style: "margin-top: 10px"))
                                            {
                                                Write("<b>" + Manager.Globalization.Strings.DeliveryNoteReference + "</b>");
                                                Br();
                                                Write("# " + WebUtility.HtmlEncode(d.DeliveryNoteNumber));
                                            }
                                        }
                                        if (!String.IsNullOrWhiteSpace(d.OrderNumber))
                                        {
                                            using (Div(style: "margin-top: 10px"))
                                            {
                                                Write("<b>" + Manager.Globalization.Strings.OrderNumber + "</b>");
                                                Br();
                                                Write("# " + WebUtility.HtmlEncode(d.OrderNumber));
                                            }
                                        }
                                        if (!String.IsNullOrWhiteSpace(d.InvoiceNumber))
                                        {
                                            using (Div(style: "margin-top: 10px"))
                                            {
                                                Write("<b>" + Manager.Globalization.Strings.InvoiceNumber + "</b>");
                                                Br();
                                                Write("# " + WebUtility.HtmlEncode(d.InvoiceNumber));
                                            }
                                        }
                                    }
                                    using (Td(style: "padding-left: 20px; vertical-align: top"))
                                    {
                                        // The business name is always written, even if it is still
                                        // blank after the fallback. The contact information and
                                        // identifier lines are added only when present.
                                        Write("<b>" + WebUtility.HtmlEncode(bd.BusinessName) + "</b>");
                                        if (!String.IsNullOrWhiteSpace(bd.BusinessContactInformation))
                                        {
                                            Br();
                                            Write(WebUtility.HtmlEncode(bd.BusinessContactInformation).Replace("\n", "<br />"));
                                        }
                                        if (!String.IsNullOrWhiteSpace(bd.BusinessIdentifier))
                                        {
                                            Br();
                                            Write(WebUtility.HtmlEncode(bd.BusinessIdentifier));
                                        }
                                    }
                                }
                            }
                            // Clears the floated address block and header table so that the
                            // summary and line table start below both.
                            using (Div(style: "clear: both"))
                            { }
                            if (!String.IsNullOrWhiteSpace(d.DeliveryNoteSummary))
                            {
                                using (Div(style: "font-weight: bold; font-size: 14px; margin-top: 20px"))
                                    Write(WebUtility.HtmlEncode(d.DeliveryNoteSummary));
                            }
                            // The Qty column is shown only if at least one line has a quantity. In
                            // that case, lines without one print 1. For example, quantities null
                            // and 3 print as 1 and 3, while all-null quantities drop the column
                            // entirely.
                            var hasQuantity = d.Lines.Any(x => x.Qty.HasValue);
                            using (Table("invoice-lines", style: "width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000"))
                            {
                                using (THead())
                                using (Tr())
                                {
                                    using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; text-align: left"))
                                        Write("<b>" + Manager.Globalization.Strings.Description + "</b>");
                                    if (hasQuantity)
                                    {
                                        using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 40px; text-align: center"))
                                            Write("<b>" + Manager.Globalization.Strings.Qty + "</b>");
                                    }
                                }
                                using (TBody())
                                {
                                    foreach (var line in d.Lines)
                                    {
                                        using (Tr())
                                        {
                                            using (Td("description", style: "border-left: 1px solid #000"))
                                                Write(WebUtility.HtmlEncode(line.Description).IfEmptyReplaceWith("&nbsp;").Replace("\n", "<br />"));
                                            if (hasQuantity)
                                            {
                                                using (Td("amount", style: "border-left: 1px solid #000; vertical-align: top; text-align: center"))
                                                    Write((line.Qty ?? 1M).ToString());
                                            }
                                        }
                                    }
                                    // A trailing row of non-breaking spaces adds a blank line
                                    // beneath the last item, with cells that match the column
                                    // layout above.
                                    using (Tr())
                                    {
                                        using (Td("description", style: "border-left: 1px solid #000"))
                                            Write("&nbsp;");
                                        if (hasQuantity)
                                        {
                                            using (Td("amount", style: "border-left: 1px solid #000; vertical-align: top; text-align: center"))
                                                Write("&nbsp;");
                                        }
                                    }
                                }
                            }
                            using (Div(style: "line-height: 175%; max-width: 600px; margin-top: 20px"))
                            {
                                // The note's own notes replace the default localized delivery
                                // instructions; the defaults are shown only when the notes are
                                // blank.
                                if (!String.IsNullOrWhiteSpace(d.Notes))
                                {
                                    Write(WebUtility.HtmlEncode(d.Notes).Replace("\n", "<br />"));
                                }
                                else
                                {
                                    Write(Manager.Globalization.Strings.DeliveryNoteInstructions);
                                }
                            }
                            // The sign-off row is split 25%/40%/35%, which adds up to the full
                            // width. Each part pairs a bold label with an empty bordered cell left
                            // for handwriting.
                            using (Table(style: "width: 100%; margin-top: 20px"))
                            using (Tr())
                            {
                                using (Td(style: "width: 25%"))
                                using (Table(style: "width: 100%"))
                                using (Tr())
                                {
                                    using (Td(style: "text-align: right; padding: 10px; font-weight: bold"))
                                        Write(Manager.Globalization.Strings.Date);
                                    using (Td(style: "border: 1px solid #000; padding: 10px; text-align: center; width: 100%"))
                                    { }
                                }
                                using (Td(style: "width: 40%"))
                                using (Table(style: "width: 100%"))
                                using (Tr())
                                {
                                    using (Td(style: "text-align: right; padding: 10px; font-weight: bold"))
                                        Write(Manager.Globalization.Strings.Name);
                                    using (Td(style: "border: 1px solid #000; padding: 10px; text-align: center; width: 100%"))
                                    { }
                                }
                                using (Td(style: "width: 35%"))
                                using (Table(style: "width: 100%"))
                                using (Tr())
                                {
                                    using (Td(style: "text-align: right; padding: 10px; font-weight: bold"))
                                        Write(Manager.Globalization.Strings.Signature);
                                    using (Td(style: "border: 1px solid #000; padding: 10px; text-align: center; width: 100%"))
                                    { }
                                }
                            }
                        }
                        // Clears any floats left inside the well so the panel body encloses the
                        // whole printable area.
                        using (Div(style: "clear: both"))
                        { }
                    }
                }
            }
        }
    }
}
