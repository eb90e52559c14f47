namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Marks a type as it declaring that is should support the TypeScript proxy. Typically this attribute
    /// placed on a class or interface that contains entry points that require use from TypeScript .
    /// 
    /// With the attribute in place a build step produces a TypeScript file with an importable class to 
    /// allow the type to be proxied.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Interface | System.AttributeTargets.Class)]
    public class RubiconObjectProxyableAttribute : System.Attribute
    {
    }

}
