/*
 * Renders an update-only form for the business's lock date, made of one date input and a help
 * paragraph describing the setting.
 */
using Manager.Globalization;
using Manager.Model;
using System;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.LockDate
{
    internal sealed class LockDateForm : Form<Manager.Model.LockDate>
    {
        public Guid? Type;

        protected override string Text
        {
            get
            {
                return Strings.LockDate;
            }
        }

        protected override bool IsUpdateOnly
        {
            get
            {
                return true;
            }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.LockDate);
                }

                using (Div(@class: "controls"))
                {
                    // The input is named "Date". The second argument is passed as null.
                    InputDate("Date", null);
                }

                // The help block sits inside the same form-group, after the controls div, so the
                // description appears under the date field.
                using (P(@class: "help-block"))
                {
                    Write(Strings.LockDateDescription);
                }
            }
        }
    }
}
