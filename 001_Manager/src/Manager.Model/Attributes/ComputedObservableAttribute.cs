namespace Manager.Model.Attributes
{
    using System;

    // A computed observable Name of a form's knockout view model, defined by the JavaScript Function; Index orders them.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ComputedObservableAttribute : Attribute
    {
        public ComputedObservableAttribute(string name, string function, int index = 0)
        {
            Name = name;
            Function = function;
            Index = index;
        }

        public string Name { get; private set; }

        public string Function { get; private set; }

        public int Index { get; private set; }
    }
}
