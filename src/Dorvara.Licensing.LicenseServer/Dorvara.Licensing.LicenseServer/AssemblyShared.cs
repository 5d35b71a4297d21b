/*
 * Declares two log severity levels and a callback signature for reporting messages.
 */
namespace Dorvara.Licensing
{
	internal enum LogLevel
	{
		Info,
		Error,
	}

	internal delegate void LogMessage(LogLevel logLevel, string message);
}
