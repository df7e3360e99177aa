// Stands for System.Runtime.CompilerServices.OverloadResolutionPriorityAttribute (.NET 9), which
// .NET Framework 4.8 lacks; the C# compiler reads it by name to choose among equally good overloads.
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class OverloadResolutionPriorityAttribute : Attribute
    {
        public OverloadResolutionPriorityAttribute(int priority) { Priority = priority; }
        public int Priority { get; }
    }
}
