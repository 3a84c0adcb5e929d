/*
 * A Hive's key and value, fixed once made; Hive replaces an entry to change it.
 */
namespace Mirarex.Validator
{
	public sealed class RegistryEntry
	{
		public RegistryEntry(string key, string value)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; private set; }

		public string Value { get; private set; }
	}
}
