/*
 * Holds the text and page breaks for printing a message window, and checks them against a page
 * size. Each page is a start and end line, identified by a fresh GUID.
 */
using System;
using PelteMex.Atom;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Printing
{
    public class MessageWindowPrintData
    {
        public PrintSize PrintSize { get; }
        public TextContent TextContent { get; }
        public List<MessageWindowPage> Pages { get; }
        public PageMargins RequestedMargins { get; }
        public MessageWindowPrintData(PrintSize printSize, TextContent textContent, List<MessageWindowPage> pages, PageMargins requestedMargins)
        {
            RequestedMargins = requestedMargins;
            PrintSize = printSize;
            TextContent = textContent;
            Pages = pages;
        }

        /// <summary>
        /// Whether this print data matches the page size.
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public bool IsValid(PrintSize pageSize)
        {
            // The page is valid if it fits in either orientation. Example: data sized 850x1100
            // fits a 1100x850 page through the second clause. A null on either side makes the
            // lifted comparisons false, so the result is false.
            return (pageSize?.Width >= PrintSize?.Width && pageSize?.Height >= PrintSize?.Height) ||
                   (pageSize?.Width >= PrintSize?.Height && pageSize?.Height >= PrintSize?.Width);
        }
    }

    public class MessageWindowPage
    {
        public MessageWindowPage(TextLine start, TextLine end)
        {
            // A new GUID per construction gives two pages with the same lines distinct ids.
            Id = Guid.NewGuid().ToString();
            Start = start;
            End = end;
        }

        public string Id { get;  }

        public TextLine Start { get; }
        public TextLine End { get; }
    }

}
