/*
 * Shows the confirmation page that ResetPassword's Post redirects to after a successful reset. It
 * tells the user to check their email for the new password and gives a support contact link and a
 * button back to the Login page, all inside the shared Template frame.
 */
using Manager.Globalization;
using Manager.Model;
using MyManager;

namespace ManagerServer.HttpHandlers
{
    sealed class ResetPasswordSuccess : HtmlResource
    {
        // ============================================
        // Overrides
        // ============================================

        /// <summary>
        /// Process GET request.
        /// </summary>
        public override void Get()
        {
            using (new Template(this, "Reset Password"))
            using (Div(style: "padding: 50px; margin-left: auto; margin-right: auto; max-width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc; line-height: 200%"))
            {
                // Written as raw markup, so the bold tags render instead of showing as text.
                Write("<b>Success</b>");
                Br();
                Write("Your password has been changed. Please check your email for new password.");
                Br();
                Write("If you require further assistence, please contact us at ");
                using (A("mailto:support@vendor.example"))
                    Write("support@vendor.example");
                Br();Br();
                using (A(new Login().ToUrl(), null, "btn btn-primary", "font-weight: bold"))
                    Write(Strings.Login);
            }
        }
    }
}
