/*
 * The settings of the registry, one entry a key. Numbers and flags are read in the invariant
 * culture; a value that does not parse gives the default.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Mirarex.Validator
{
	public sealed class Hive : ObservableCollection<RegistryEntry>
	{
		public string GetString(string key, string defaultValue)
		{
			var entry = this.FirstOrDefault(e => e.Key == key);
			return entry == null ? defaultValue : entry.Value;
		}

		public void SetString(string key, string value)
		{
			var entry = this.FirstOrDefault(e => e.Key == key);
			if (entry == null) Add(new RegistryEntry(key, value));
			else this[IndexOf(entry)] = new RegistryEntry(key, value);
		}

		public double GetDouble(string key, double defaultValue)
		{
			double value;
			return double.TryParse(GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public bool GetBool(string key, bool defaultValue)
		{
			bool value;
			return bool.TryParse(GetString(key, null), out value) ? value : defaultValue;
		}

		public void Remove(string key)
		{
			var entry = this.FirstOrDefault(e => e.Key == key);
			if (entry != null) Remove(entry);
		}
	}
}
