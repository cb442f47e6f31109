namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// net48 does not hold this attribute; the compiler only needs it declared to run a method
    /// when the module loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
