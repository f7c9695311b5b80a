using System.Collections.Generic;

namespace PrireRa.Collections
{
	/// <summary>
	/// Collection 集合对象的扩展方法
	/// </summary>
	public static class CollectionExtensions
	{
		/// <summary>
		/// Adds the item to the <see cref="ICollection{T}"/>, and returns the collection itself.
		/// 增加元素，并回传原始的集合。
		/// </summary>
		/// <typeparam name="T"> The type of item added to the <see cref="ICollection{T}"/>.</typeparam>
		/// <param name="origin">The origin <see cref="ICollection{T}"/>.</param>
		/// <param name="itemToAdd">
		/// The object to add to the <see cref="ICollection{T}"/>. 
		/// The value can be null for reference types.
		/// </param>
		/// <returns>The <see cref="ICollection{T}"/>.</returns>
		public static ICollection<T> AddEx<T>(this ICollection<T> origin, T itemToAdd)
		{
			// Any rule of the collection about duplicates or read-only state applies here, because
			// the call goes straight to its Add.
			origin.Add(itemToAdd);

			return origin;
		}

		/// <summary>
		/// Adds the item to the <see cref="ICollection{T}"/>, and returns the collection itself.
		/// 增加元素，并回传原始的集合。
		/// </summary>
		/// <typeparam name="T">The type of item added to the ICollection. 新增至 ICollection 的对象类型。</typeparam>
		/// <param name="origin">The origin <see cref="ICollection{T}"/>.</param>
		/// <param name="itemsToAdd">The objects to add to the <see cref="ICollection{T}"/>.</param>
		/// <returns>The <see cref="ICollection{T}"/>.</returns>
		public static ICollection<T> AddEx<T>(this ICollection<T> origin, IEnumerable<T> itemsToAdd)
		{
			// Items are added one by one, so if an Add throws partway through, the items added
			// before it stay in the collection.
			foreach (var item in itemsToAdd)
			{
				origin.Add(item);
			}

			return origin;
		}

		/// <summary>
		/// Removes all items from the <see cref="ICollection{T}"/>, and returns the collection itself.
		/// 移除全部元素，并回传原始的集合。
		/// </summary>
		/// <typeparam name="T">The type of elements in the <see cref="ICollection{T}"/>.</typeparam>
		/// <param name="origin">The origin <see cref="ICollection{T}"/>.</param>
		/// <returns>The <see cref="ICollection{T}"/>.</returns>
		public static ICollection<T> ClearEx<T>(this ICollection<T> origin)
		{
			// Returning the same instance lets a call chain clear the collection and then refill
			// it with AddEx.
			origin.Clear();

			return origin;
		}
	}
}
