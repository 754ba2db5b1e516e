/*
 * Finds content that references any of a given set of ImageVault media IDs. Source items are
 * loaded through the base class. An item is kept if it has a matching media property or media list
 * property, or a block or long-string property that refers to one of the IDs, possibly nested.
 * Long-string HTML is scanned for ImageVault references, and the media service resolves each
 * reference URL to a media ID. Derived report iterators read FilteredList after choosing a
 * language branch.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using ImageVault.Client;
using ImageVault.Common.Data;
using ImageVault.Common.Data.Query;
using ImageVault.Common.Lib.Logging;
using ImageVault.Common.Services;
using ImageVault.EPiServer.Common;
using System;
using ImageVault.EPiServer.Common.Helpers;

namespace ImageVault.EPiServer.UI.Reports
{
    public class Iv4ContentIteratorBase : ContentIteratorBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Iv4ContentIteratorBase));

        /// <summary>
        /// The caller's sequence is materialized once at construction; matching uses a plain
        /// Contains on this list.
        /// </summary>
        protected readonly List<int> MediaIds;

        private readonly IMediaService _mediaService;

        public override IList<IContent> FilteredList
        {
            get
            {
                // Result reloads every source item on each read, so it is read once here and
                // reused for both logging and filtering.
                var current = Result;
                if (ExtendedLog && Log.IsDebugEnabled)
                {
                    Log.Debug("Filtering sources:");
                    current.ToList().ForEach(elm => Log.Debug($"\t{elm.Name}\t({elm.LanguageName()})\t{elm.EditUrl()}"));
                }

                var filteredList = current.Where(c => c.Property.Any(IsValidPropertyMedia) ||
                                                      c.Property.Any(IsValidPropertyMediaList) ||
                                                      FindNestedIvProperties(c)).ToList();
                if (ExtendedLog && Log.IsDebugEnabled)
                {
                    Log.Debug("Filtered result:");
                    filteredList.ForEach(elm => Log.Debug($"\t{elm.Name}\t({elm.LanguageName()})\t{elm.EditUrl()}"));
                }

                return filteredList;
            }
        }

        /// <summary>
        /// In the root-based form, Source is the root plus all of its descendants.
        /// </summary>
        public Iv4ContentIteratorBase(IEnumerable<int> mediaIds, ContentReference root) : base(root, true)
        {
            MediaIds = mediaIds.ToList();
            // Each instance opens its own media service channel from the SDK client.
            var client = ClientFactory.GetSdkClient();
            _mediaService = client.CreateChannel<IMediaService>();
        }

        public Iv4ContentIteratorBase(IEnumerable<int> mediaIds, IEnumerable<ContentReference> crefs) : base(crefs)
        {
            MediaIds = mediaIds.ToList();
            var client = ClientFactory.GetSdkClient();
            _mediaService = client.CreateChannel<IMediaService>();
        }

        private bool IsValidPropertyMedia(PropertyData propertyData)
        {
            var pdAsMedia = propertyData as PropertyMedia;
            if (pdAsMedia == null)
            {
                return false;
            }

            // A media property without a value is skipped before its MediaReference is read.
            if (propertyData.Value == null)
            {
                return false;
            }

            return MediaIds.Contains(pdAsMedia.MediaReference.Id);
        }

        private bool IsValidPropertyMediaList(PropertyData propertyData)
        {
            var pdAsMediaList = propertyData as PropertyMediaList;
            if (pdAsMediaList == null)
            {
                return false;
            }

            if (propertyData.Value == null)
            {
                return false;
            }

            // A list matches if any reference in it carries a wanted ID; for example, IDs {5} and
            // a list [3,5] match.
            return pdAsMediaList.MediaReferenceList.Any(mr => MediaIds.Contains(mr.Id));
        }

        protected bool FindNestedIvProperties(IContentData c)
        {
            var subProperties = c.Property.Where(
                p =>
                    p.Type == PropertyDataType.Block ||
                    p is PropertyLongString)
                .ToList();

            // Only block and long-string properties are searched here, because the caller's other
            // two checks already cover top-level media properties.
            return subProperties.Any() && subProperties.Any(LocateAnyIvPropertyInContentData);
        }

        private bool LocateAnyIvPropertyInContentData(PropertyData propData)
        {
            if (propData == null)
            {
                return false;
            }

            // Handle block
            if (propData.Type == PropertyDataType.Block && propData.Value is BlockData blockData)
            {
                // Block properties are searched recursively, so media inside nested blocks still
                // counts. If nothing matches, control falls through to the checks below, which
                // return false for a block.
                foreach (var property in blockData.Property)
                {
                    if (LocateAnyIvPropertyInContentData(property))
                    {
                        return true;
                    }
                }
            }

            if (IsValidPropertyMedia(propData))
            {
                return true;
            }

            if (IsValidPropertyMediaList(propData))
            {
                return true;
            }

            // Handle IV url in long string (RTE)
            if (!(propData is PropertyLongString pls))
            {
                return false;
            }

            // A null or non-string value means there is no HTML to scan.
            var html = pls.Value as string;
            if (html == null)
            {
                return false;
            }

            bool itemFound = false;

            ImageVaultReferenceUtil.IterateAllImageVaultReferencesInHtml(html, ivref =>
            {
                // Once a match is found, later references skip the media service lookup.
                if (itemFound) return false;
                
                // Each reference's attribute value is looked up as a media URL, which costs one
                // service call per reference until a match is found.
                var media = _mediaService.Find(new MediaItemQuery
                {
                    Filter = new MediaItemFilter
                    {
                        Url = new List<string> { ivref.Attribute.Value }
                    }
                });
                // Only a single hit counts. Zero or several matches for the URL, or a null
                // response, leave itemFound false; one hit with ID 5 against IDs {5} sets it.
                itemFound = media?.Count == 1 && MediaIds.Contains(media[0].Id);

                return false;
            });

            return itemFound;
        }
    }
}
