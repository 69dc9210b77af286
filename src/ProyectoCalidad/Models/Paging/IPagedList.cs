/*
 * Describes a list holding one page of items along with paging data: item and page totals, page
 * position and size, and first, last, previous and next flags.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Collections;

namespace ProyectoCalidad.Models.Paging {
	public interface IPagedList<T> : IList<T>
	{
		int PageCount { get; }
		int TotalItemCount { get; }
		int PageIndex { get; }
		int PageNumber { get; }
		int PageSize { get; }
		bool HasPreviousPage { get; }
		bool HasNextPage { get; }
		bool IsFirstPage { get; }
		bool IsLastPage { get; }
	}
}
