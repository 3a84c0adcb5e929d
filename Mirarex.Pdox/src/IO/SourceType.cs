/*
 * Ranks where a resolved path came from; Highest equals CurrentMod.
 */
namespace Mirarex.Pdox.IO {
	public enum SourceType {
		Vanilla = 0,
		Dlc = 1,
		BaseMod = 2,
		CurrentMod = 3,

		Highest = CurrentMod,
	}
}
