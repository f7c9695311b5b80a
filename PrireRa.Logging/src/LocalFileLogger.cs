/*
 * Appends formatted entries to one text file per local calendar day, under the local application
 * data folder in a subfolder named by the LogEntry app setting, or by the app domain's friendly
 * name when that setting is absent. LogCore, the override the Logger base calls, gets the file
 * path through LogFilePath, which goes through LogDirPath and so makes sure the folder exists.
 * Writes on one instance are serialized by its lock.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace PrireRa.Logging
{
    /// <summary>
    /// 本地文件日志
    /// </summary>
    public class LocalFileLogger : Logger
    {
        // 用于LocalFileLogger的类，负责将日志消息存储到本地文件中
        private string _logDirPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PrireRa", ConfigurationManager.AppSettings["LogEntry"] ?? AppDomain.CurrentDomain.FriendlyName, "Logs");
        // _logDirPath 是一个私有字段，表示日志文件的存储目录路径。它通过组合特定文件夹路径和配置项中定义的日志名称来构建
        private object _logLock = new object();

        /// <summary>
        /// 构造函数
        /// </summary>
        public LocalFileLogger()
        {

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="loggerToDecorate"></param>
        public LocalFileLogger(ILogger loggerToDecorate)
            : base(loggerToDecorate)
        {
        }
        // 这两个构造函数用于创建LocalFileLogger实例。第一个构造函数是默认构造函数，
        // 第二个构造函数允许你传入另一个ILogger对象，这样LocalFileLogger可以作为装饰器模式的一部分来使用，增强或修改其他日志记录器的行为。

        private string LogDirPath
        {
            get
            {
                // The check runs on every access, so a folder deleted while the program runs is
                // recreated on the next write.
                if (!Directory.Exists(_logDirPath))
                {
                    Directory.CreateDirectory(_logDirPath);
                }
                return _logDirPath;
            }
        }
        // 这是一个只读属性，用于获取日志目录的路径。如果日志目录不存在，它会自动创建该目录

        private string LogFilePath
        {
            get
            {
                // DateTime.Today is the local date, so the first entry after local midnight starts
                // a new file.
                return Path.Combine(LogDirPath, DateTime.Today.ToString("yyyyMMdd") + ".log");
            }
        }
        // 这也是一个只读属性，用于生成日志文件的完整路径。日志文件名包含了当前日期，格式为 "yyyyMMdd.log"

        /// <summary>
        /// 真正的日志逻辑
        /// </summary>
        /// <param name="message"></param>
        protected override void LogCore(string message, Category category,Priority priority)
        {
            // The lock belongs to this instance, so only writes through the same logger are
            // serialized.
            lock (_logLock)
            {
                for (int t = 0; t < 5; t++)
                {
                    try
                    {
                        // The path is rebuilt on each attempt, so a retry that crosses midnight
                        // writes to the new day's file.
                        File.AppendAllText(LogFilePath,
                            Logger.BuildStandardLogEntry(message, category, priority));
                        // Returning here skips the remaining attempts and their sleeps.
                        return;
                    }
                    catch (IOException)
                    {
                        // The sleep holds the lock, so other callers on this instance can wait
                        // about 500 ms in total. If all attempts fail, the entry is dropped
                        // without an exception, while exceptions other than IOException propagate.
                        Thread.Sleep(100);
                    }
                }
            }                     
        }
        // 这个受保护的方法是实际执行日志记录的逻辑。它通过调用File.AppendAllText方法将格式化后的日志条目追加到日志文件中。
        // 如果发生文件访问冲突（例如文件被其他进程占用），它会尝试最多5次，每次间隔100毫秒后重试。
    }
}
