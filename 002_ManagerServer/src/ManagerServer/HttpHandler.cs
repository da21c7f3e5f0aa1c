namespace ManagerServer
{
    using System;
    using Manager;

    // The server's page base: the framework's handler, with the application typed and the business it works on.
    public abstract class HttpHandler : HttpFramework.HttpHandler
    {
        public Guid? FileID { get; set; }

        public new HttpApplication Application
        {
            get { return (HttpApplication)base.Application; }
            set { base.Application = value; }
        }

        public ApplicationData Objects
        {
            get { return Application.Objects; }
        }
    }
}
