/*
 * Receiver for informational messages through one method taking text.
 */
namespace Mirarex.Pdox {
	public interface Logger {
		void Info(string message);
	}
}
