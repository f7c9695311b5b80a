using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrireRa.Collections
{
	/// <summary>
	/// Enumerable 集合对象的扩展方法。
	/// </summary>
	public static class EnumerableExtensions
	{
		/// <summary>
		/// 对集合的每个元素 执行指定的具有副作用的操作<see cref="Action{T}"/>。
		/// </summary>
		/// <typeparam name="T">集合元素的类型。</typeparam>
		/// <param name="items">要被操作的集合。</param>
		/// <param name="action">每个元素要执行的操作<see cref="Action{T}"/>。</param>
		public static void ForEach<T>(this IEnumerable items, Action<T> action)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			// The cast to T happens for each element, so an element of another type throws
			// InvalidCastException only after the earlier elements have been handled.
			foreach (T item in items)
			{
				action(item);
			}
		}
		/// <summary>
		/// 对集合的每个元素 执行指定的具有副作用的操作<see cref="Action{T}"/>。
		/// </summary>
		/// <typeparam name="T">集合元素的类型。</typeparam>
		/// <param name="items">要被操作的集合。</param>
		/// <param name="action">每个元素要执行的操作<see cref="Action{T}"/>。</param>
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}
			// The sequence is enumerated right away, exactly once; an action that changes the
			// source collection may make the enumerator throw.
			foreach (var item in items)
			{
				action(item);
			}
		}

		/// <summary>
		/// 將集合中的所有元素組合成一個字串。每個元素字串之間可以插入指定的分隔符。
		/// </summary>
		/// <param name="items">要被組合的集合。</param>
		/// <param name="separator">分隔符。</param>
		/// <returns>有插入分隔符的元素組合字串。</returns>
		public static string JoinToString(this IEnumerable<string> items, string separator)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}
			// Null elements become empty strings, and an empty sequence gives an empty string.
			return string.Join(separator, items);
		}

		/// <summary>
		/// 將集合中的所有元素組合成一個字串。每個元素字串之間可以插入指定的分隔符。
		/// </summary>
		/// <typeparam name="T">元素的类型。</typeparam>
		/// <param name="items">要被組合的集合。</param>
		/// <param name="separator">分隔符。</param>
		/// <returns>有插入分隔符的元素組合字串。</returns>
		public static string JoinToString<T>(this IEnumerable<T> items, string separator)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}
			// Each element is turned into text with ToString; this overload handles sequences that
			// are not strings.
			return string.Join(separator, items);
		}
	}
}
