#nullable enable

using System.CodeDom.Compiler;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls.Generated
{
    [GeneratedCode("Microsoft.Maui.Controls.BindingSourceGen, Version=10.0.0.0, Culture=neutral, PublicKeyToken=null", "10.0.0.0")]
    internal static class GeneratedBindingInterceptors
    {
        /// <summary>
        /// Determines if property value setter should be used based on BindingMode.
        /// </summary>
        /// <param name="mode">The binding mode.</param>
        /// <param name="bindableProperty">The bindable property to check.</param>
        /// <returns>True if setter should be used; otherwise, false.</returns>
        private static bool ShouldUseSetter(BindingMode mode, BindableProperty bindableProperty)
        {
            return mode == BindingMode.TwoWay ||
                   mode == BindingMode.OneWayToSource ||
                   (mode == BindingMode.Default && (bindableProperty.DefaultBindingMode == BindingMode.TwoWay || bindableProperty.DefaultBindingMode == BindingMode.OneWayToSource));
        }

        /// <summary>
        /// Determines if setter should be used based only on BindingMode (default property binding mode is implicitly TwoWay).
        /// </summary>
        /// <param name="mode">The binding mode.</param>
        /// <returns>True if setter should be used; otherwise, false.</returns>
        private static bool ShouldUseSetter(BindingMode mode)
        {
            return mode == BindingMode.TwoWay ||
                   mode == BindingMode.OneWayToSource ||
                   mode == BindingMode.Default;
        }
    }
}
