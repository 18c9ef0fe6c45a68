using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DesignServiceApplication.HttpServices.Models;

namespace LanlaZa.DesignServiceApplication.HttpServices.Abstract
{
    /// <summary>
    /// Moves archives to and from the addresses the design service gives, without authentication.
    /// </summary>
    public interface IHttpFileLoader
    {
        /// <summary>
        /// Download the file at the uri into the stream
        /// </summary>
        Task LoadFile(string orderId, Uri uri, DownloadProgressSettings progressSettings, Stream stream, CancellationToken token = default);

        /// <summary>
        /// Upload the file to the signed link
        /// </summary>
        Task UploadFile(Uri signedLink, string filePath, CancellationToken token = default);
    }
}
