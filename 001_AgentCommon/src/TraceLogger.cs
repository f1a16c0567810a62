/*
 * Implements the logging contract by writing each message to a System.Diagnostics TraceSource,
 * mapping Debug, Info, Warn and Error to Verbose, Information, Warning and Error events with event
 * id zero. Format methods build the text with string.Format, then pass it to the matching plain
 * method.
 */
using System.Diagnostics;

namespace AgentCommon
{
	/// <summary>
	/// The component in AgentCommon that uses this must setup a TraceSource for this class to log to.
	/// </summary>
	public class TraceLogger : ILog
	{
		private readonly TraceSource traceSource;

		public TraceLogger()
		{
			// A source created by name alone picks up any listeners and switch configured under
			// that name.
			traceSource = new TraceSource("TraceLogger");
		}

		public TraceLogger(TraceSource traceSource)
		{
			this.traceSource = traceSource;
		}

		private void Log(string str, TraceEventType eventType)
		{
			traceSource.TraceEvent(eventType, 0, str);
		}

		public void Debug(string str)
		{
			Log(str, TraceEventType.Verbose);
		}

		public void DebugFormat(string str, params string[] args)
		{
			Debug(string.Format(str, args));
		}

		public void Info(string str)
		{
			Log(str, TraceEventType.Information);
		}

		public void InfoFormat(string str, params string[] args)
		{
			Info(string.Format(str, args));
		}

		public void Warn(string str)
		{
			Log(str, TraceEventType.Warning);
		}

		public void WarnFormat(string str, params string[] args)
		{
			Warn(string.Format(str, args));
		}

		public void Error(string str)
		{
			Log(str, TraceEventType.Error);
		}

		public void ErrorFormat(string str, params string[] args)
		{
			Error(string.Format(str, args));
		}
	}
}
