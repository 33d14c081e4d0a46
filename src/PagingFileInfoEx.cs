/*
 * Pairs one paging-file reading with the item identifier and UTC time of its collection.
 */
using Torritix.TechHub.Sdk.Common.Identifiers;
using System;

namespace Torritix.TechHub.Plugins
{
    public class PagingFileInfoEx
    {
        public ItemId ItemId { get; set; } = null!;

        public DateTimeOffset CollectionTime { get; set; }

        public Datatypes.PagingFileInfo Data { get; set; } = null!;
    }
}
