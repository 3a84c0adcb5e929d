/*
 * The remembered validations, read from the context's Saver and handed back to it by Save.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Mirarex.Validator
{
	public sealed class SchemeCollection
	{
		private readonly ValidationContext context;

		public SchemeCollection(ValidationContext context)
		{
			this.context = context;
			Schemes = new ObservableCollection<Scheme>(context.Saver.Schemes);
		}

		public ObservableCollection<Scheme> Schemes { get; private set; }

		/// <summary>
		/// The scheme with the same game key and mod name takes the new game path; with none, a new
		/// scheme is added.
		/// </summary>
		public void Remember(string gameKey, string modName, string gamePath)
		{
			modName = modName ?? string.Empty;
			var scheme = Schemes.FirstOrDefault(s => s.GameKey == gameKey && s.ModName == modName);
			if (scheme != null) scheme.GamePath = gamePath;
			else Schemes.Add(new Scheme { GameKey = gameKey, ModName = modName, GamePath = gamePath });
		}

		public void Save()
		{
			context.Saver.Schemes = Schemes.ToList();
		}
	}
}
