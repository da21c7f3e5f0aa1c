/*
 * Reads the name and printed details of the business picked by the handler's FileID, which must
 * have a value.
 */
namespace ManagerServer.Extensions
{
    using System.Linq;

    public static class BusinessName
    {
        public static string GetBusinessName(this HttpHandler httpHandler)
        {
            return httpHandler.Objects.GetBusinessName(httpHandler.FileID.Value);
        }

        // What documents print at their top: the Business Details settings, the business's own name where they name none.
        public sealed class BusinessDetails
        {
            public string BusinessName;
            public string BusinessContactInformation;
            public string BusinessIdentifier;
        }

        public static BusinessDetails GetBusinessDetails(this HttpHandler httpHandler)
        {
            // The details are found by their fixed key. When none are stored, an empty object is
            // used, so contact information and identifier come back null.
            var details = httpHandler.Objects.Get(httpHandler.FileID.Value).OfType<Manager.Model.BusinessDetails>().SingleOrDefault(x => x.Key == Manager.Serialization.BusinessDetails) ?? new Manager.Model.BusinessDetails();
            return new BusinessDetails
            {
                BusinessName = string.IsNullOrWhiteSpace(details.BusinessName) ? httpHandler.GetBusinessName() : details.BusinessName,
                BusinessContactInformation = details.BusinessContactInformation,
                BusinessIdentifier = details.BusinessIdentifier,
            };
        }
    }
}
