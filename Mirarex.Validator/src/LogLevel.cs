/*
 * Log levels, lowest first; Log writes messages at or above the chosen level.
 */
namespace Mirarex.Validator
{
	public enum LogLevel
	{
		D,
		I,
		W,
		E,
	}
}
