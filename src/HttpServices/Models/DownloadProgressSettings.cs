using System;

namespace LanlaZa.DesignServiceApplication.HttpServices.Models
{
    /// <summary>
    /// How a download reports its progress.
    /// </summary>
    public class DownloadProgressSettings
    {
        /// <summary>
        /// Called with the whole percent downloaded each time it changes
        /// </summary>
        public Action<byte> ProgressChangedCallback { get; set; }
    }
}
