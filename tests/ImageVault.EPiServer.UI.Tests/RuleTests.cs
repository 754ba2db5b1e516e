/*
 * Tests the report content iterators and the item range header against the fixture started by
 * Host.Start. Each iterator test builds iterators for a set of media ids and compares the sorted
 * name/language pairs of their FilteredList with the expected content. The constructor resets the
 * static SelectedLanguages to all languages, because xUnit runs it before every test and one test
 * narrows that shared setting to Swedish. The last test checks how IvItemRange reads the Range
 * header and writes Content-Range, using minimal request and response stubs.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using EPiServer.Core;
using ImageVault.EPiServer.UI.Reports;
using ImageVault.EPiServer.UI.Stores;
using Xunit;

namespace ImageVault.EPiServer.UI.Tests
{
	public class RuleTests
	{
		public RuleTests()
		{
			Host.Start();
			ContentIteratorBase.SelectedLanguages = ContentIteratorBase.AllLanguages;
		}

		/// <summary>
		/// Turns each content item into "Name/language" and sorts the results, so the assertions do
		/// not depend on the order the iterators return content in.
		/// </summary>
		private static string[] Names(System.Collections.Generic.IEnumerable<IContent> content)
		{
			return content.Select(c => c.Name + "/" + c.LanguageName()).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void ReportIteratorsFindTheContentThatUsesTheMedia()
		{
			var ids = new[] { 3 };

			Assert.Equal(new[] { "Start (sv)/sv", "Start/en" }, Names(new PublishedContentIterator(ids).FilteredList));
			Assert.Equal(new[] { "News/en" }, Names(new UnpublishedContentIterator(ids).FilteredList));
			Assert.Equal(new[] { "Shared teaser/en" }, Names(new BlockContentIterator(ids).FilteredList));
			Assert.Equal(new[] { "Removed/en" }, Names(new RemovedContentIterator(ids).FilteredList));
			// The versioned iterator is kept in a variable because it is checked twice: once by
			// name and once for a specific version link.
			var versions = new VersionedContentIterator(ids).FilteredList;
			Assert.Equal(new[] { "About/en", "News/en" }, Names(versions));
			// Version 71 of content 7 must appear among the links, so this iterator yields
			// individual versions and not only the published one.
			Assert.Contains(new ContentReference(7, 71), versions.Select(v => v.ContentLink));
		}

		[Fact]
		public void IteratorsKeepToTheirRootAndPublishingStatus()
		{
			var ids = new[] { 5 };

			Assert.Equal(new[] { "About/en", "Start/en" }, Names(new PublishedContentIterator(ids).FilteredList));
			Assert.Equal(new[] { "News/en" }, Names(new UnpublishedContentIterator(ids).FilteredList));
			Assert.Empty(new BlockContentIterator(ids).FilteredList);
			Assert.Empty(new RemovedContentIterator(ids).FilteredList);
		}

		[Fact]
		public void IteratorsSearchEachSelectedLanguage()
		{
			// With only Swedish selected, the unpublished iterator finds nothing for media 3,
			// because its only match, News, exists only in English.
			ContentIteratorBase.SelectedLanguages = ContentIteratorBase.AllLanguages.Where(l => l.LanguageID == "sv").ToList();

			Assert.Equal(new[] { "Start (sv)/sv" }, Names(new PublishedContentIterator(new[] { 3 }).FilteredList));
			Assert.Empty(new UnpublishedContentIterator(new[] { 3 }).FilteredList);
		}

		[Fact]
		public void IteratorsMatchMediaInNestedBlocksAndInLongStrings()
		{
			Assert.Equal(new[] { "Start/en" }, Names(new PublishedContentIterator(new[] { 9 }).FilteredList));
			Assert.Equal(new[] { "Contact/en" }, Names(new PublishedContentIterator(new[] { 7 }).FilteredList));
			// An id that no content uses gives an empty list rather than an error.
			Assert.Empty(new PublishedContentIterator(new[] { 99 }).FilteredList);
		}

		/// <summary>
		/// Stub with a writable header collection, the only thing these tests set or read on a
		/// request.
		/// </summary>
		private class Request : HttpRequestBase
		{
			public override NameValueCollection Headers { get; } = new NameValueCollection();
		}

		private class Response : HttpResponseBase
		{
			public override NameValueCollection Headers { get; } = new NameValueCollection();
		}

		[Fact]
		public void RangeHeaderIsReadInItsFormsAndWrittenBack()
		{
			var request = new Request();
			Assert.Null(IvItemRange.ReadHeaderFrom(request));
			request.Headers["Range"] = "items=0-";
			var open = IvItemRange.ReadHeaderFrom(request);
			// An open range such as "items=0-" leaves End null.
			Assert.Equal((0, (int?)null), (open.Start.Value, open.End));
			request.Headers["Range"] = "items=25-49";
			var range = IvItemRange.ReadHeaderFrom(request);
			Assert.Equal((25, 49), (range.Start.Value, range.End.Value));
			// A unit other than "items" is rejected with FormatException, not ignored.
			request.Headers["Range"] = "bytes=0-10";
			Assert.Throws<FormatException>(() => IvItemRange.ReadHeaderFrom(request));

			var response = new Response();
			// While Total is unset, the total part of the header is written as "*".
			range.AddHeaderTo(response);
			Assert.Equal("items 25-49/*", response.Headers["Content-Range"]);
			range.Total = 75;
			// Writing again replaces the header, so it ends as "items 25-49/75" and not a combined
			// value.
			range.AddHeaderTo(response);
			Assert.Equal("items 25-49/75", response.Headers["Content-Range"]);
		}
	}
}
