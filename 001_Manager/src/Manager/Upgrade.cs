namespace Manager
{
    using System;

    // Brings the objects of a file that ApplicationData has just loaded up to the current model.
    // The store's present format is the first one that this library writes: there is nothing to convert yet.
    public sealed class Upgrade
    {
        public Guid FileID;

        public ApplicationData Objects;

        public void Process()
        {
        }
    }
}
