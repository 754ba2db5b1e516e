/*
 * Parses an items=start-end Range header into nullable inclusive bounds and writes bounds and
 * total back as a Content-Range header, the pair the REST stores use for paging.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;

namespace ImageVault.EPiServer.UI.Stores
{
    public class IvItemRange
    {
        public int? Start { get; set; }
        public int? End { get; set; }
        public int? Total { get; set; }

        public static IvItemRange ReadHeaderFrom(HttpRequestBase httpRequest)
        {
            if (httpRequest == null)
            {
                throw new ArgumentNullException("httpRequest");
            }

            var range = httpRequest.Headers["Range"];

            // No header yields null rather than a default range.
            if (string.IsNullOrEmpty(range))
            {
                return null;
            }

            // The pattern is unanchored and case-insensitive; items=5- gives Start 5 and End null,
            // a header without items= and digits throws FormatException, and digits too large for
            // int make int.Parse throw OverflowException.
            var match = new Regex(@"items=(?<start>\d+)-(?<end>\d*)", RegexOptions.IgnoreCase).Match(range);
            if (match == null || !match.Success)
            {
                throw new FormatException("Invalid range header. Should be in the format items=0- or items=0-18.");
            }

            var startGroup = match.Groups["start"];
            var endGroup = match.Groups["end"];

            var ivItemRange = new IvItemRange
                {
                    Start = int.Parse(startGroup.Value, CultureInfo.InvariantCulture),
                    End = string.IsNullOrEmpty(endGroup.Value)
                              ? default(int?)
                              : int.Parse(endGroup.Value, CultureInfo.InvariantCulture)
                };

            return ivItemRange;
        }

        public void AddHeaderTo(HttpResponseBase httpResponse)
        {
            if (httpResponse == null)
            {
                throw new ArgumentNullException("httpResponse");
            }
            var total = Total ?? (object)"*";

            httpResponse.Headers["Content-Range"] = string.Format(CultureInfo.InvariantCulture, "items {0}-{1}/{2}", Start ?? 0, End ?? 0, total);
        }
    }
}
