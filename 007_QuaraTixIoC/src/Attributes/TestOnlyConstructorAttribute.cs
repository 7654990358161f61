using System;

namespace QuaraTix.IoC.Attributes
{
    /// <summary>
    /// Marks a constructor as being accessible only to a testing context. Only one constructor for a class can be unmarked,
    /// otherwise Sonar's assembly scanning during DI registration will invalidate the class as not being constructable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class TestOnlyConstructorAttribute : Attribute
    {
        /// <summary>
        /// The justification is never stored; it only records in source why the constructor is kept
        /// out of DI.
        /// </summary>
        public TestOnlyConstructorAttribute(string justification)
        {
            // Empty
        }
    }
}
