/*
 * A document's posting and closed dates, both nullable so they can stay unset.
 */
using System;

namespace FenneNix
{
    public interface IPostingDoc
    {
        DateTime? PostingDate { get; set; }
        DateTime? ClosedDate { get; set; }
    }
}
