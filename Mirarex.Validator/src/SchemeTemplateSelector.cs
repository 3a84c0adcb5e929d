/*
 * Picks the collapsed scheme template when the presenter's templated parent is a ComboBox, as in
 * its selected-item box, and the expanded template for every other presenter, such as dropdown
 * items.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;

namespace Mirarex.Validator
{
	public sealed class SchemeTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(Object item, DependencyObject container)
		{
			Contract.Assume(container != null);
			var element = (ContentPresenter)container;
			if (element.TemplatedParent is ComboBox) return (DataTemplate)element.FindResource("SchemeTemplateCollapsed");
			return (DataTemplate)element.FindResource("SchemeTemplateExpanded");
		}
	}
}
