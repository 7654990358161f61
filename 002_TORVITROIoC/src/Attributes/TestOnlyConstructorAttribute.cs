using System;

namespace GG.IoC.Attributes;

/// <summary>
/// Marks a constructor to be ignored by AddGGByConventions.  The justification argument is there
/// to provide the developer a hint about why this gets ignored by dependency injection.
/// </summary>
/// <param name="justification"></param>
[AttributeUsage(AttributeTargets.Constructor)]
public class TestOnlyConstructorAttribute(string justification) : Attribute;
