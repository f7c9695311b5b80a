namespace PrireRa.Logging
{
	/// <summary>
	/// Logger that writes nothing itself; messages are only passed on to the decorated logger.
	/// </summary>
	public class DebugLogger : Logger
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DebugLogger"/> class.
		/// </summary>
		public DebugLogger ()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DebugLogger"/> class.
		/// </summary>
		/// <param name="loggerToDecorate">The logger to decorate.</param>
		public DebugLogger (ILogger loggerToDecorate) : base(loggerToDecorate)
		{
		}

		/// <summary> 
		/// Implements the log method.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="category">The category.</param>
		/// <param name="priority">The priority.</param>
		protected override void LogCore (string message, Category category, Priority priority)
		{
		}
	}
}
