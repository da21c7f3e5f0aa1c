/*
 * Runs the server as the Cloud edition on the browser's data folder and checks how a
 * subscription's state shapes the pages. Each test sets the static MyManager.Client.Paid flag when
 * it needs it and then calls Cloud. Cloud asks for the subscription status, builds the application
 * as expired or not from that answer, and logs in. Dispose clears the flag, so the next test
 * starts unpaid.
 */
namespace Manager.Tests
{
    using System;
    using ManagerServer;
    using Xunit;

    public class CloudTests : IDisposable
    {
        readonly Browser browser = new Browser();

        // the Cloud edition on the browser's data folder, expired as Program.cs finds it when the stand-in answers unpaid
        void Cloud()
        {
            // The expired flag is the negation of OK in the status answer. With Paid left false,
            // the application is built as expired.
            var expired = !new MyManager.Client().GetSubscriptionStatus(new MyManager.GetSubscriptionStatusRequest { CustomerToken = "token" }).OK;
            browser.Application = new HttpApplication(Edition.Cloud, browser.Folder, noSubscription: expired);
            browser.LogIn();
        }

        public void Dispose()
        {
            // Reset because Paid is static and outlives this instance.
            MyManager.Client.Paid = false;
            browser.Dispose();
        }

        [Fact]
        public void ExpiredSubscriptionSendsEveryPageToReactivationWhichIsRefused()
        {
            Cloud();

            // While expired, every page redirects to reactivation, and a reactivation post is
            // refused with 400 and a "not available" message.
            Assert.Equal("reactivation", browser.Get("businesses").RedirectLocation);
            Assert.Equal("reactivation", browser.Get("users").RedirectLocation);
            Assert.Contains("Your subscription to Cloud edition has expired", browser.Text(browser.Get("reactivation")));
            var refused = browser.Post("reactivation", ("CardNumber", "4242424242424242"), ("CardExpiryMonth", "12"), ("CardExpiryYear", "2030"), ("CardCVC", "123"));
            Assert.Equal(400, refused.StatusCode);
            Assert.Contains("not available", browser.Text(refused));
        }

        [Fact]
        public void BillingPagesShowTheRefusalOfEachFailedCall()
        {
            // Must be set before Cloud, because the expired flag is read once, when the
            // application is built.
            MyManager.Client.Paid = true;
            Cloud();

            Assert.Contains("Contact Email", browser.Text(browser.Get("billing")));
            // Each billing call renders the refusal text instead of failing the request.
            Assert.Contains("not available", browser.Text(browser.Post("payment-method", ("CardNumber", "4242424242424242"))));
            Assert.Contains("not available", browser.Text(browser.Post("update-email-form", ("Email", "me@example.com"))));
            Assert.Contains("not available", browser.Text(browser.Post("update-billing-address", ("BillingAddress", "1 Main St"))));
            // Cancelling redirects to the cancel page, and the businesses page still answers 200
            // afterwards.
            Assert.Equal("cancel-subscription", browser.Post("cancel-subscription").RedirectLocation);
            Assert.Equal(200, browser.Get("businesses").StatusCode);
        }
    }
}
