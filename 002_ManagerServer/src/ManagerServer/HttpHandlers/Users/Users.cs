namespace ManagerServer.HttpHandlers.Users
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;

    // The users of this installation.
    internal sealed class Users : HtmlResource
    {
        // keys of the built-in users
        public static readonly Guid Administrator = new Guid("5a8e6e52-2f7c-4d6b-9a51-3a0f8c7b2d10");

        public static readonly Guid Support = new Guid("c3d1f0a4-8b2e-4e57-9f6a-71b5e2d9a804");

        public override void Get()
        {
            using (new Template(this, Strings.Users))
            using (Div(style: "margin: 0 auto; width: 800px"))
            using (Table(@class: "table", style: "background-color: #fff; border: 1px solid #ccc"))
            {
                using (Tr())
                {
                    using (Th())
                        Write(Strings.Name);
                    using (Th())
                        Write(Strings.Username);
                }

                foreach (var user in Objects.Get(Guid.Empty).OfType<User>().OrderBy(x => x.Name))
                    using (Tr())
                    {
                        using (Td())
                            Write(user.Name);
                        using (Td())
                            Write(user.Username);
                    }
            }
        }
    }
}
