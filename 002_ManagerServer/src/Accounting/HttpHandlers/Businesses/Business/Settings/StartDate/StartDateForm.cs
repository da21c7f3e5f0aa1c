/*
 * Renders an update-only form for the business start date: one form group with a label, a date
 * input bound to the Date field, and help text.
 */
using Manager.Globalization;
using Manager.Model;
using System;
using ManagerServer.Extensions;
using DateExtensions = ManagerServer.Extensions.DateExtensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.StartDate
{
    sealed class StartDateForm : Form<Manager.Model.StartDate>
    {
        public Guid? Type;

        protected override string Text => Strings.StartDate;
        protected override bool IsUpdateOnly => true;

        protected override void InnerGet()
        {
            // The Bootstrap-style classes form-group, controls and help-block lay out the label,
            // input and description as one field.
            using(Div      (null, "form-group"))
            {
                using(Label    (null                                      )) Write(Strings.StartDate);
                using(Div      (null, "controls"   ))
                { InputDate("Date", null); }
                using(P(null, "help-block")) Write(Strings.StartDateDescription);
            }
        }
    }
}
