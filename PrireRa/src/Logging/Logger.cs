using System;

namespace PrireRa.Logging
{
	/// <summary>
	/// Base Logger
	/// </summary>
	public abstract class Logger : ILogger
	{
		private ILogger _loggerToDecorate;

		/// <summary>
		/// Initializes a new instance of the <see cref="Logger"/> class.
		/// </summary>
		public Logger ()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Logger"/> class.
		/// </summary>
		/// <param name="loggerToDecorate">The log to decorate.</param>
		public Logger (ILogger loggerToDecorate)
		{
			this._loggerToDecorate = loggerToDecorate;
		}

		/// <summary>
		/// Exceptions are logged in full through ToString, under the Exception category.
		/// </summary>
		public void Log (Exception ex, Priority priority = Priority.High)
		{
			Log (ex.ToString (), Category.Exception, priority);
		}

		public void Log (string message, Category category = Category.Info, Priority priority = Priority.None)
		{
			// The decorated logger writes first and this logger second, so in a chain the
			// innermost logger writes before the outer ones.
			if (this._loggerToDecorate != null)
			{
				this._loggerToDecorate.Log (message, category, priority);
			}

			// LogCore runs on every call, whether or not a decorated logger is set.
			LogCore (message, category, priority);
		}

		/// <summary> 
		/// Implements the log method.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="category">The category.</param> 
		/// <param name="priority">The priority.</param> 
		protected abstract void LogCore (string message, Category category, Priority priority);

		protected static string BuildStandardLogEntry (string message, Category category, Priority priority)
		{
			// The header holds category, priority and local time to the millisecond; the message
			// comes after a blank line and is closed by an END marker and a blank line.
			return string.Format ("--{0}-{1}-{2}" 
				+ "--------------------{3}{4}" 
				+ "{5}{6}{7}"
				+ "--<END>--{8}{9}", 
				category, priority,
				DateTime.Now.ToString ("yyyyMMdd HH:mm:ss.fff"), 
				Environment.NewLine, 
				Environment.NewLine, 
				message, 
				Environment.NewLine, 
				Environment.NewLine,
				Environment.NewLine,
				Environment.NewLine);
		}
	}
}
