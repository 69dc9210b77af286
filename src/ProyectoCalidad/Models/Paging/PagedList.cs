/*
 * Materializes a sequence, keeps one zero-based page of it as the list contents, and exposes the
 * page count and position flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProyectoCalidad.Models.Paging
{
	public class PagedList<T> : List<T>, IPagedList<T>
	{
		public PagedList(IEnumerable<T> source, int pageIndex, int pageSize)
		{
			var lista = source.ToList();
			TotalItemCount = lista.Count;
			PageSize = pageSize;
			// Example: 25 items at page size 10 gives ceil(2.5) = 3 pages, and pageIndex 2 skips
			// 20 items and keeps items 21 to 25.
			PageCount = TotalItemCount > 0 ? (int)Math.Ceiling(TotalItemCount / (double)pageSize) : 0;
			PageIndex = pageIndex;
			AddRange(lista.Skip(PageIndex * pageSize).Take(pageSize));
		}

		public int PageCount { get; private set; }
		public int TotalItemCount { get; private set; }
		public int PageIndex { get; private set; }
		public int PageNumber { get { return PageIndex + 1; } }
		public int PageSize { get; private set; }
		public bool HasPreviousPage { get { return PageIndex > 0; } }
		public bool HasNextPage { get { return PageIndex < PageCount - 1; } }
		public bool IsFirstPage { get { return PageIndex <= 0; } }
		/// <summary>
		/// With no items PageCount is 0, so index 0 is both the first and the last page. An index
		/// past the end gives an empty page.
		/// </summary>
		public bool IsLastPage { get { return PageIndex >= PageCount - 1; } }
	}

	public static class PagingExtensions
	{
		public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> source, int pageIndex, int pageSize)
		{
			return new PagedList<T>(source, pageIndex, pageSize);
		}
	}
}
