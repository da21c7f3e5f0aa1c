/*
 * Lists the three top-level sections, each a display name paired with the Type of its handler.
 * GetAll returns them in a new array on every call, in the order Businesses, Users, Preferences.
 */
using ManagerServer.HttpHandlers.Businesses;
using ManagerServer.HttpHandlers.Preferences;
using ManagerServer.HttpHandlers.Users;
using System;

namespace ManagerServer.Navigation
{
    public static class Sections
    {
        public static Sections.Item[] GetAll()
        {
            return new Item[]
            {
                Businesses,
                Users,
                Preferences,
            };
        }

        public sealed class Item
        {
            public string DisplayName;
            /// <summary>
            /// Holds a Type rather than an instance, unlike Reports.Item, so the caller gets a type
            /// to construct or resolve, not a ready handler.
            /// </summary>
            public Type HttpHandler;
        }

        public static Item Businesses = new Item
        {
            DisplayName = Manager.Globalization.Strings.Businesses,
            HttpHandler = typeof(HttpHandlers.Businesses.Businesses)
        };

        public static Item Users = new Item
        {
            DisplayName = Manager.Globalization.Strings.Users,
            HttpHandler = typeof(HttpHandlers.Users.Users),
        };

        public static Item Preferences = new Item
        {
            DisplayName = Manager.Globalization.Strings.Preferences,
            HttpHandler = typeof(HttpHandlers.Preferences.Preferences),
        };
    }
}
