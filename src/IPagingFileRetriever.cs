using System.Collections.Generic;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    ///     Retrieves the paging files of the system.
    /// </summary>
    public interface IPagingFileRetriever
    {
        /// <summary>
        ///     Gets one row per paging file and a summary row last, or null on failure.
        /// </summary>
        List<PagingFileInfoEx>? GetPagingFileInformation();
    }
}
