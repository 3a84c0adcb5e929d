/*
 * Supplies a localized value for a key from markup and remembers where it was used, so the value
 * can be written again later. ProvideValue records the target property and weak references to the
 * target objects, registers itself with LocalizationManager.AddLocalization, and returns the
 * current value. UpdateTargetValue reads the value again and writes it to every target that is
 * still alive. IsAlive reports whether any target is left. The weak references mean the extension
 * never keeps its targets in memory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using Mirarex.Pdox.Scripting;

namespace Mirarex.Wpf
{
	[MarkupExtensionReturnType(typeof(object))]
	[ContentProperty("Key")]
	public class LocExtension : MarkupExtension
	{
		/// <summary>
		/// Holds either a DependencyProperty or a PropertyInfo, set in ProvideValue. For any other
		/// kind of target it stays null, and UpdateTargetValue then does nothing.
		/// </summary>
		object targetProperty;
		WeakReference targetObject;
		/// <summary>
		/// Created only when the first target is not a DependencyObject. After that, every later
		/// target is added here instead of to targetObject.
		/// </summary>
		List<WeakReference> targetObjects;

		public string Key
		{
			get; set;
		}

		public string Format
		{
			get;
			set;
		}

		internal bool IsAlive
		{
			get
			{
				if (targetObjects != null)
				{
					foreach (WeakReference wr in targetObjects)
					{
						if (wr.IsAlive)
							return true;
					}
					return false;
				}
				else return targetObject.IsAlive;
			}
		}

		public LocExtension()
		{
		}

		public LocExtension(string key)
		{
			Key = key;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			var provider = serviceProvider.GetService(typeof(IProvideValueTarget))
				as IProvideValueTarget;

			if (provider != null)
			{
				if (provider.TargetProperty is DependencyProperty)
				{ //target is a dependency property
					targetProperty = provider.TargetProperty;

					// When the target is not yet a DependencyObject, the extension creates the
					// target list and returns itself in place of a value. Later calls that bring
					// real DependencyObject targets are appended to that list.
					if (!(provider.TargetObject is DependencyObject))
					{
						targetObjects = new List<WeakReference>();
						LocalizationManager.AddLocalization(this);
						return this;
					}

					var wr = new WeakReference(provider.TargetObject);
					if (targetObjects != null)
					{ //add target to list
						targetObjects.Add(wr);
					}
					else
					{ //set single target
						targetObject = wr;
						LocalizationManager.AddLocalization(this);
					}
				}
				else if (provider.TargetProperty is PropertyInfo)
				{ //pure .net property
					targetProperty = provider.TargetProperty;
					targetObject = new WeakReference(provider.TargetObject);
					LocalizationManager.AddLocalization(this);
				}
			}

			return GetValue(Key, Format);
		}

		internal void UpdateTargetValue()
		{
			object property = targetProperty;
			if (property != null)
			{
				if (property is DependencyProperty)
				{ //dependency properties
					if (targetObject != null)
					{  //single target
						var depObj = targetObject.Target as DependencyObject;
						if (depObj != null)
							depObj.SetValue((DependencyProperty)property, GetValue(Key, Format));
					}
					else if (targetObjects != null)
					{ //multiple target
						foreach (var wr in targetObjects)
						{
							Contract.Assume(wr != null);
							var depObj = wr.Target as DependencyObject;
							if (depObj != null)
								depObj.SetValue((DependencyProperty)property, GetValue(Key, Format));
						}
					}
				}
				else if (property is PropertyInfo)
				{ //.net properties
					object targetObj = targetObject.Target;
					if (targetObj != null)
						((PropertyInfo)property).SetValue(targetObj, GetValue(Key, Format), null);
				}
			}
		}

		/// <summary>
		/// An empty key gives an empty string. With no ResourceManager, or no resource for the key,
		/// the key itself is the value: key Foo with nothing found yields Foo. If Format is set,
		/// the value is then passed through FormatCurrentCulture.
		/// </summary>
		private static object GetValue(string key, string format)
		{
			if (string.IsNullOrEmpty(key))
				return string.Empty;

			ResourceManager resourceManager = LocalizationManager.ResourceManager;
			object value;
			if (resourceManager == null)
				value = key;
			else
			{
				value = resourceManager.GetObject(key);
				if (value == null) value = key;
			}

			if (string.IsNullOrEmpty(format))
				return value;
			else
				return format.FormatCurrentCulture(value);
		}
	}
}
