using System;

namespace PrireRa.Logging
{
	/// <summary>
	/// Logger interface. 日志接口。
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Writes the exception message to the log. 将异常信息写入日志
		/// </summary> 
		void Log(Exception ex, Priority priority = Priority.High);

		/// <summary>
		/// Writes the message to the log. 将消息写入日志
		/// </summary> 
		void Log(string message, Category category = Category.Info, Priority priority = Priority.None);
	}

	/// <summary>
	/// 级别
	/// </summary>
	public enum Category
	{
		/// <summary>
		/// Debug is 0, so an unset Category means Debug, while the Log default is Info.
		/// </summary>
		Debug = 0,
		Exception,
		Info,
		Warn
	}

	/// <summary>
	/// 记录器优先级
	/// </summary>
	public enum Priority
	{
		/// <summary>
		/// None is 0 and High is 1, so smaller non-zero numbers mean higher priority; None stands
		/// outside that order.
		/// </summary>
		None = 0,
		High,
		Medium,
		Low
	}
}
