using System.Collections.Generic;

namespace PrireRa.Collections
{
	/// <summary>
	/// 提供 Dictionary 集合一些额外的方法。
	/// </summary>
	public static class DictionaryExtensions
	{
		/// <summary>
		/// 获取内部项目集合中，具有指定键的值。
		/// </summary>
		/// <typeparam name="TKey">内部项目集合中键的类型。</typeparam>
		/// <typeparam name="TValue">内部项目集合中值的类型。</typeparam>
		/// <param name="dictionary">内部项目集合。</param>
		/// <param name="key">要获取的键。</param>
		/// <param name="defaultValue">获取键的值失败时，此方法会回传的值。</param>
		/// <returns>具有指定键的值; 如果获取失败时，则为<paramref name="defaultValue">默认值</paramref>。</returns>
		public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
			TKey key,
			TValue defaultValue = default(TValue))
		{
			TValue value;

			if (!dictionary.TryGetValue(key, out value))
			{
				// The fallback applies only when the key is missing; a stored null or default
				// value is returned as it is.
				value = defaultValue;
			}

			return value;
		}

	}
}
