namespace Manager.Model.Attributes
{
    using System;

    // JavaScript run by a form's knockout view model when the observable Target changes.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class SubscriptionAttribute : Attribute
    {
        public SubscriptionAttribute(string target, string function)
        {
            Target = target;
            Function = function;
        }

        public string Target { get; private set; }

        public string Function { get; private set; }
    }
}
