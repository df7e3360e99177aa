using System.ComponentModel;
using System.Reflection;

namespace st
{
	/// <summary>Turns a property's ReadOnly attribute on or off at run time (for the property grids).</summary>
	public static class PropertyDescriptorExtensions
	{
		public static void SetReadOnlyAttribute(this PropertyDescriptor descriptor, bool bReadOnly)
		{
			ReadOnlyAttribute attribute = descriptor.Attributes[typeof(ReadOnlyAttribute)] as ReadOnlyAttribute;
			if (attribute == null)
				return;
			// the attribute keeps its value in its one bool field (isReadOnly on .NET, read_only on Mono)
			foreach (FieldInfo field in typeof(ReadOnlyAttribute).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
				if (field.FieldType == typeof(bool))
					field.SetValue(attribute, bReadOnly);
		}
	}
}
