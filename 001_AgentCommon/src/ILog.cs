/*
 * Logging contract with four severity levels, each offered as a plain message and as a format
 * string with arguments.
 */
namespace AgentCommon {
	public interface ILog {
		void Debug(string str);
		void DebugFormat(string str, params string[] args);

		void Info(string str);
		void InfoFormat(string str, params string[] args);

		void Warn(string str);
		void WarnFormat(string str, params string[] args);

		void Error(string str);
		void ErrorFormat(string str, params string[] args);
	}
}
