/*
 * Reads a property's Binding and a Binding's private expression object from Xamarin.Forms
 * internals by reflection, and each step yields null if the member or its owner is missing.
 */
using Xamarin.Forms;
using System.Reflection;

namespace CalneZa.View
{
    public static class BindingObjectExtensions
    {
        public static Binding GetBinding(this BindableObject self, BindableProperty property)
        {
            var context = typeof(BindableObject).GetTypeInfo().GetDeclaredMethod("GetContext")?.Invoke(self, new[] { property });
            var bindingField = context?.GetType().GetTypeInfo().GetDeclaredField("Binding");
            return bindingField?.GetValue(context) as Binding;
        }

        public static object GetBindingExpression(this Binding self)
        {
            // GetDeclaredField searches only the runtime type itself, so an instance of a Binding
            // subclass returns null here.
            var bindingExpressionField = self?.GetType().GetTypeInfo().GetDeclaredField("_expression");
            return bindingExpressionField?.GetValue(self);

        }
    }
}
