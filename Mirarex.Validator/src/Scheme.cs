/*
 * Each setter stores its value and raises PropertyChanged with the property's name, even when the
 * value is unchanged. IsEmpty looks only at the game path.
 */
using System.ComponentModel;

namespace Mirarex.Validator
{
	/// <summary>
	/// One remembered validation: the game, the mod and the game's folder.
	/// </summary>
	public sealed class Scheme : INotifyPropertyChanged
	{
		private string gamePath;
		private string modName;
		private string gameKey;

		public event PropertyChangedEventHandler PropertyChanged;

		public string GamePath
		{
			get { return gamePath; }
			set { gamePath = value; RaisePropertyChanged("GamePath"); }
		}

		public string ModName
		{
			get { return modName; }
			set { modName = value; RaisePropertyChanged("ModName"); }
		}

		public string GameKey
		{
			get { return gameKey; }
			set { gameKey = value; RaisePropertyChanged("GameKey"); }
		}

		/// <summary>
		/// True for a null or empty game path, whatever the game key and mod name hold.
		/// </summary>
		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(GamePath); }
		}

		private void RaisePropertyChanged(string propertyName)
		{
			// The handler is copied first, so a listener removed between the null check and the
			// call can't leave a null to invoke.
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
