/*
 * Holds one page of items with the overall total, page number and page size.
 */
using System.Collections.Generic;

namespace IxvaZo.DAL
{
    public class ListResponse<T>
    {
        public List<T> List { get; set; }
        public int Total { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
