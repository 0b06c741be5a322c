/*
 * Fills the time and GUID placeholders of a parameter text without any bill data; null or empty
 * text is returned as given.
 */
using System;

namespace Kingdee.BOS.IBPM.Utils
{
    /// <summary>
    /// 动态参数解析工具
    /// </summary>
    public static class DynamicParsingUtils
    {
        /// <summary>
        /// 解析参数文本中不依赖单据的占位符，其它文本不变
        /// </summary>
        /// <param name="text">参数文本</param>
        /// <returns>解析后的文本</returns>
        public static string ResolveParameterText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // 占位符（不区分大小写）：{NOW} 当前时间 yyyy-MM-dd HH:mm:ss，{TIMESTAMP} Unix时间戳（毫秒），{GUID} 新GUID
            DateTimeOffset now = DateTimeOffset.Now;
            // The clock is read once, so {NOW} and {TIMESTAMP} give the same instant. NewGuid also
            // runs once per call, so every {GUID} in one text gets the same value.
            return text.Replace("{NOW}", now.ToString("yyyy-MM-dd HH:mm:ss"), StringComparison.OrdinalIgnoreCase)
                .Replace("{TIMESTAMP}", now.ToUnixTimeMilliseconds().ToString(), StringComparison.OrdinalIgnoreCase)
                .Replace("{GUID}", Guid.NewGuid().ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
