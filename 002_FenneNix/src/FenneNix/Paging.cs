/*
 * Holds paging state for a result list (page number, page size, total count, a visibility flag)
 * and derives the page count from them.
 */
using System;

namespace FenneNix
{
  /// <summary>
  /// Summary description for Paging
  /// </summary>
  public class Paging
  {
    public Paging()
    {
      MaxRecordsPerPage = 500;
      PageNumber = 1;
      IsVisible = true; 
    }

    public int PageNumber { get; set; }
    public int RecordsPerPage { get; set; }
    public int TotalRecords { get; set; }

    public int MaxRecordsPerPage { get; set; }

    public int NumberOfPages 
    {
      get
      {
        if (RecordsPerPage == 0)
          return 0;

        // Rounds up so a partial page counts, e.g. 1001 records at 500 per page give 3 pages.
        return Convert.ToInt32( Math.Ceiling(TotalRecords / (double)RecordsPerPage));
      }
    }

    public bool IsVisible { get; set; }
  }

}
