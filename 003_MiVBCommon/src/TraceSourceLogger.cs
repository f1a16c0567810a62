using System;
using System.Diagnostics;

using AgentCommon;

namespace MiVBCommon {
	/// <summary>A "TraceSource" variant of "AgentCommon.Logger"
	///indented for plugins with a "TraceSource".</summary>
	public sealed class TraceSourceLogger: ILog, IDisposable {
		/// <summary>
		/// Not owned in the usual sense: Dispose only flushes it, so the source and its listeners
		/// stay usable afterwards.
		/// </summary>
		private readonly TraceSource traceSource;
		
		/// <summary>Given a "TraceSource", record its logging ability and
		///switches.</summary>
		/// <param name="traceSource">The "TraceSource" whose logging "Writer"
		///to use and switches to compare against if requested.</param>
		public TraceSourceLogger(TraceSource traceSource) { this.traceSource = traceSource; }
		


		/// <summary>Send a debug-level log event with given message.</summary>
		/// <param name="str">Debug message body.</param>
		public void Debug(string str) { WriteLog(TraceEventType.Verbose, str, 0); }

		/// <summary>Send a debug-level log event with a formatted message.</summary>
		/// <param name="str">Message template with "{x}" tokens for values.</param>
		/// <param name="args">"object"s to format into a debug message.</param>
		public void DebugFormat(string str, params string[] args) { Debug(string.Format(str, args)); }

		/// <summary>Send an error-level log event with given message.</summary>
		/// <param name="str">Error message body.</param>
		public void Error(string str) { WriteLog(TraceEventType.Error, str, 0); }

		/// <summary>Send an error-level log event with a formatted message.</summary>
		/// <param name="str">Message template with "{x}" tokens for values.</param>
		/// <param name="args">"object"s to format into an error message.</param>
		public void ErrorFormat(string str, params string[] args) { Error(string.Format(str, args)); }

		/// <summary>Send an information-level log event with given message.</summary>
		/// <param name="str">Error message body.</param>
		public void Info(string str) { WriteLog(TraceEventType.Information, str, 0); }

		/// <summary>Send an information-level log event with a formatted
		///message.</summary>
		/// <param name="str">Message template with "{x}" tokens for values.</param>
		/// <param name="args">"object"s to format into an error message.</param>
		public void InfoFormat(string str, params string[] args) { Info(string.Format(str, args)); }

		/// <summary>Send a warning-level log event with given message.</summary>
		/// <param name="str">Warning message body.</param>
		public void Warn(string str) { WriteLog(TraceEventType.Warning, str, 0); }

		/// <summary>Send a warning-level log event with a formatted
		///message.</summary>
		/// <param name="str">Message template with "{x}" tokens for values.</param>
		/// <param name="args">"object"s to format into a warning message.</param>
		public void WarnFormat(string str, params string[] args) { Warn(string.Format(str, args)); }

		/// <summary>Enable debug-level logging and all trace levels.</summary>
		public void DebugAllTraceSources() {
			// The console listener writes to standard output and replaces every existing listener
			// on this source.
			var consoleTraceListener = new ConsoleTraceListener();
			SetTraceListeners(this.traceSource, SourceLevels.Verbose, consoleTraceListener);
		}
		
		/// <summary>A simple, but permanent way of setting "TraceSource"
		///"TraceListener"(s) for ourself.</summary>
		/// <param name="traceLevel">A level of events that determines which
		///"TraceListener"(s) to send log events.</param>
		/// <param name="tls">"TraceSource"'s "TraceListener"(s) to set for
		///logging.</param>
		public void SetTraceListeners(SourceLevels traceLevel, params TraceListener[] tls) {
			// Only this instance's source is changed; other sources keep their listeners and
			// levels.
			SetTraceListeners(this.traceSource, traceLevel, tls);
		}

		/// <summary>A simple, but permanent way of setting "TraceSource"
		///"TraceListener"(s) for the given "TraceSource".
		///"TraceListener"(s).</summary>
		///<param name="src">The "TraceSource" whose "TraceListener"(s) to
		///"Clear()" and replace with the given "TraceListener".</param>
		/// <param name="traceLevel">A level of events that determines which
		///"TraceListener"(s) to send log events.</param>
		/// <param name="tls">"TraceSource"'s "TraceListener"(s) to set for
		///logging.</param>
		public static void SetTraceListeners(TraceSource src, SourceLevels traceLevel, params TraceListener[] tls) {
			// Clearing first means any listener from configuration, including the default one,
			// stops receiving events; passing no listeners leaves the source silent.
			src.Listeners.Clear();
			src.Listeners.AddRange(tls);
			// The switch level is shared by every logger using this source, so the change outlasts
			// this instance; Verbose lets all event types through.
			src.Switch.Level = traceLevel;
		}

		/// <summary>Write an event to the trace sources.</summary>
		/// <param name="type">The logging event's type and additional
		///instructions for the trace listener.</param>
		/// <param name="msg">Event message.</param>
		/// <param name="childPid">Process ID of the process the event pertains
		///to. This process need not exist and may be used to group logically
		///connected or otherwise concurrent information.</param>
		private void WriteLog(TraceEventType type, string msg, int childPid) {
			// Every entry uses event ID 0 and is prefixed with the child process ID in
			// parentheses, e.g. "(0) - message"; all current callers pass 0.
			this.traceSource.TraceEvent(type, 0, "({0}) - {1}", childPid, msg);
		}

		/// <summary>Flush all of the <see cref="TraceSource"/>
		///<see cref="TraceListener"/>'s.
		/// </summary>
		public void Dispose() { this.traceSource.Flush(); }



		///<summary>参考：https://msdn.microsoft.com/ja-jp/library/system.diagnostics.eventlog.source.aspx</summary>
		public void EventLog(string source, string msg) {
			// Entries written through this overload are always logged as errors.
			EventLog(source, EventLogEntryType.Error, msg);
		 }
		 
		///<param name="type">e.g. EventLogEntryType.Information</param>
		///<param name="msg">e.g. "Source successfully created: " +
		///eventLog1.Source</param>
		///<remarks>参考：https://msdn.microsoft.com/ja-jp/library/system.diagnostics.eventlog.source.aspx</remarks>
		public void EventLog(string source, EventLogEntryType type, string msg) {
			// The source name is passed as the log name too, so the entry goes to a log named
			// after the source, and the Source property must be set before WriteEntry or the write
			// throws.
			using(EventLog log = new EventLog(source)){
				log.Source = source;
				// Event ID 0 and category 1 are fixed for every entry written here.
				log.WriteEntry(msg, type, 0, 1);
			}
		}
	}
}
