/*
 * Carries the outcome of reading or writing missions: a result type, optional error text and the
 * missions read. The static factories build each combination, so only the failed result sets Info
 * and only the reading result sets Missions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PrireRa.Copters
{
    /// <summary>
    /// 航线写入结果
    /// </summary>
    [DebuggerDisplay("{Type} {Info}")]
    public class MissionReadWriteResult
    {
        /// <summary>
        /// Only Type is set here, so Info stays null and Missions reads as empty until assigned.
        /// </summary>
        public MissionReadWriteResult(MissionReadWriteResultType type)
        {
            Type = type;
        }
        
        /// <summary>
        /// Null here means no missions were supplied; the getter hides this from callers.
        /// </summary>
        private IEnumerable<IMission> _Missions = null;
        
        /// <summary>
        /// 返回读取或写入的航线
        /// </summary>
        public IEnumerable<IMission> Missions
        {
            get
            {
                // Callers always get a sequence to enumerate; assigning null reads back as an
                // empty sequence rather than null.
                return _Missions ?? Enumerable.Empty<IMission>();
            }
            set
            {
                _Missions = value;
            }
        }
        
        /// <summary>
        /// 错误信息，当Type为Failed或Timeout时有效
        /// </summary>
        public string Info
        {
            get;
            set;
        }
        
        /// <summary>
        /// 结果类型
        /// </summary>
        public MissionReadWriteResultType Type
        {
            get;
            set;
        }
        
        /// <summary>
        /// 创建一个已取消的结果
        /// </summary>
        /// <returns>已取消的结果</returns>
        public static MissionReadWriteResult CreateCanceledResult()
        {
            return new MissionReadWriteResult(MissionReadWriteResultType.Canceled);
        }
        
        /// <summary>
        /// 创建一个已失败的结果
        /// </summary>
        /// <returns>已失败的结果</returns>
        public static MissionReadWriteResult CreateFailedResult(string errorInfo)
        {
            // The only factory that sets Info; every other factory leaves it null.
            return new MissionReadWriteResult(MissionReadWriteResultType.Failed)
            {
                Info = errorInfo
            };
        }
        
        /// <summary>
        /// 创建一个成功写入的结果
        /// </summary>
        /// <returns>成功写入的结果</returns>
        public static MissionReadWriteResult CreateSucceededResult()
        {
            // Shares the Succeeded type with the reading result, so Type alone cannot tell a write
            // from a read; here Missions stays empty.
            return new MissionReadWriteResult(MissionReadWriteResultType.Succeeded);
        }
        
        /// <summary>
        /// 创建一个成功读出的结果
        /// </summary>
        /// <returns>成功读出的结果</returns>
        public static MissionReadWriteResult CreateSucceededReadingResult(IEnumerable<IMission> missions)
        {
            return new MissionReadWriteResult(MissionReadWriteResultType.Succeeded)
            {
                Missions = missions
            };
        }
        
        /// <summary>
        /// 创建一个超时的结果
        /// </summary>
        /// <returns>超时的结果</returns>
        public static MissionReadWriteResult CreateTimeoutResult()
        {
            return new MissionReadWriteResult(MissionReadWriteResultType.Timeout);
        }

        /// <summary>
        /// 返回用于展示的字符串
        /// </summary>
        /// <returns>用于展示的字符串</returns>
        public override string ToString()
        {
            // Doubled braces print literal braces and Count() enumerates the missions; a failed
            // result with Info "busy" and no missions prints {Failed, busy, 0}.
            return string.Format("{{{0}, {1}, {2}}}", Type, Info, Missions?.Count() ?? 0);
        }
    }
}
