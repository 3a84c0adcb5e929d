using System.Diagnostics.CodeAnalysis;

namespace Mirarex.Validator
{
	/// <summary>
	/// Temporary bridge from View to Localization.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
	[SuppressMessage("Microsoft.Maintainability", "CA1515:ConsiderMakingPublicTypesInternal", Justification = "To be used by XAML.")]
	internal class SR : global::Mirarex.Validator.Properties.Resources {}
}
