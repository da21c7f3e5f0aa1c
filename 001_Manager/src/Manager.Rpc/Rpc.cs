namespace Manager.Rpc
{
    // A remote procedure the server's ~/rpc endpoint dispatches to by its RpcContract's Guid: a concrete class in this
    // namespace with nested Request and Response types and a public Process(Request) answering a Response; the endpoint
    // hands it the data it runs on.
    public abstract class Rpc
    {
        public ApplicationData Objects;
    }
}
