/*
 * Sends the host's orders to the design service one after another. For each order it exports the
 * files into a temporary folder and zips them. It then asks the service for a signed storage link,
 * uploads the archive there, and creates the order from the returned storage key. Finally it marks
 * the local order as sent for design. Every order yields one SentOrdersInfo row, so a failure in
 * one order does not stop the next; only cancellation ends the batch. All orders of a call share
 * the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DentalManager.ExtensionAPI.Orders;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Integration.Models;
using LanlaZa.DesignServiceApplication.Utils;
using ExtensionUtils = LanlaZa.DentalManager.ExtensionAPI.Framework.ExtensionUtils;

namespace LanlaZa.DesignServiceApplication.Integration
{
	/// <summary>
	/// Packs each order's files into an archive in a temporary folder, uploads it to a storage link
	/// and creates the order on the design service.
	/// </summary>
	internal class OrdersUploader : IOrdersUploader
	{
		private readonly IOrderService _orderService;
		private readonly IHttpSender _httpSender;
		private readonly IHttpFileLoader _fileLoader;
		private readonly IOrdersCommand _ordersCommand;
		private readonly IOrdersQuery _ordersQuery;

		public OrdersUploader(IOrderService orderService, IHttpSender httpSender, IHttpFileLoader fileLoader, IOrdersCommand ordersCommand, IOrdersQuery ordersQuery)
		{
			_orderService = orderService ?? throw new ArgumentNullException(nameof(orderService));
			_httpSender = httpSender ?? throw new ArgumentNullException(nameof(httpSender));
			_fileLoader = fileLoader ?? throw new ArgumentNullException(nameof(fileLoader));
			_ordersCommand = ordersCommand ?? throw new ArgumentNullException(nameof(ordersCommand));
			_ordersQuery = ordersQuery ?? throw new ArgumentNullException(nameof(ordersQuery));
		}

		public async Task<List<SentOrdersInfo>> SendOrders(string locationId, IEnumerable<string> orderIds, CancellationToken token)
		{
			// A random name gives each call its own folder, so separate calls do not share files.
			var tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(tempFolder);
			var result = new List<SentOrdersInfo>();
			try
			{
				// Orders go in sequence; each is awaited before the next starts, so only one
				// archive is uploaded at a time.
				foreach (var orderId in orderIds)
					result.Add(await SendOrder(locationId, orderId, tempFolder, token).ConfigureAwait(false));
			}
			finally
			{
				// The finally block removes the folder even when cancellation ends the loop early.
				// The KeepTempFolder switch leaves the archives in place.
				if (!InternalProperties.GetInstance().KeepTempFolder)
					Directory.Delete(tempFolder, true);
			}
			return result;
		}

		private async Task<SentOrdersInfo> SendOrder(string locationId, string orderId, string tempFolder, CancellationToken token)
		{
			// Starts as the id so that a failure before the order is read still has a name for its
			// row; PackOrder replaces it with the host's name.
			var orderName = orderId;
			try
			{
				var archivePath = PackOrder(orderId, tempFolder, ref orderName);
				// An order with no exported files is reported with code 204 and is neither
				// uploaded nor created.
				if (archivePath == null)
					return new SentOrdersInfo(204, orderName, string.Empty, ResourceStrings.NoDataToSend);

				var storageKey = await UploadArchive(archivePath, token).ConfigureAwait(false);
				await _ordersCommand.CreateOrder(locationId, storageKey, token).ConfigureAwait(false);
				// The local status changes only after the service has accepted the order.
				_orderService.SetStatus(orderId, DesignServiceStatus.sent_for_design);
				Logger.Log.Info($"Order {orderId} was sent");
				return new SentOrdersInfo(200, orderName, ResourceStrings.DsOrderStatusSentForDesign, ResourceStrings.ReadyToSubmit);
			}
			catch (SendingException e)
			{
				Logger.Log.Error($"Order {orderId} was not sent: code {e.ExceptionCode}, {e.Message}");
				switch (e.ExceptionCode)
				{
					case Consts.ResponseCodeCantSendCheckoutOrder:
						return new SentOrdersInfo(e.ExceptionCode, orderName, ResourceStrings.DsOrderStatusPending, string.Format(ResourceStrings.CouldntSendOrderFmt, orderName));
					case Consts.ResponseCodeCantSendOrderInStatus:
						// For an order refused because of its state, the service is asked for that
						// state. If the state can't be read, the exception message is shown
						// instead.
						var serviceStatus = await GetServiceStatus(locationId, orderId, token).ConfigureAwait(false) ?? e.Message;
						return new SentOrdersInfo(e.ExceptionCode, orderName, serviceStatus, string.Format(ResourceStrings.CouldntSendOrderInStateFmt, orderName, serviceStatus));
					default:
						return new SentOrdersInfo(e.ExceptionCode, orderName, string.Empty, e.Message);
				}
			}
			catch (Exception e) when (!(e is OperationCanceledException))
			{
				Logger.Log.Error($"Order {orderId} was not sent", e);
				return new SentOrdersInfo(500, orderName, string.Empty, e.Message);
			}
		}

		/// <summary>
		/// The description of the order's status on the design service; null when it can't be had
		/// </summary>
		private async Task<string> GetServiceStatus(string locationId, string orderId, CancellationToken token)
		{
			try
			{
				return Utilities.DsStatusDescription((await _ordersQuery.GetOrder(locationId, orderId, token).ConfigureAwait(false)).Status);
			}
			catch (SendingException e)
			{
				Logger.Log.Error($"Can't get the status of order {orderId}: {e.Message}");
				return null;
			}
		}

		/// <summary>
		/// Export the order's files and pack them into one archive named after the order
		/// </summary>
		/// <returns>The archive's path, or null when the order has no files</returns>
		private string PackOrder(string orderId, string tempFolder, ref string orderName)
		{
			IDentalOrder order = null;
			try
			{
				order = _orderService.GetOrder(orderId);
				if (order == null)
					throw new SendingException(ResourceStrings.InternalStatusOrderDoesntExist, 404);
				orderName = order.GetName();

				// Each order exports into its own subfolder, and the archive is written next to
				// that subfolder, not inside it, so it is never packed into itself.
				var exportFolder = Path.Combine(tempFolder, orderId);
				Directory.CreateDirectory(exportFolder);
				var files = order.ExportFiles(exportFolder);
				if (files == null || files.Length == 0)
					return null;

				var archivePath = Path.Combine(tempFolder, orderId + Consts.ZipExt);
				// If the archive already exists, as with an id repeated in the same call, this
				// throws an IOException and the order gets a 500 row.
				ZipFile.CreateFromDirectory(exportFolder, archivePath);
				return archivePath;
			}
			finally
			{
				// The host object is released whether the export succeeded or threw.
				ExtensionUtils.ReleaseObject(order);
			}
		}

		/// <summary>
		/// Get a storage link for the archive and upload it there
		/// </summary>
		/// <returns>The storage key of the uploaded archive</returns>
		private async Task<string> UploadArchive(string archivePath, CancellationToken token)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, Consts.DesignServiceOrderStorageUrl)
			{
				Headers = { { Consts.DsHeaderKeyFilename, Path.GetFileName(archivePath) } }
			};
			Dictionary<string, string> storage;
			try
			{
				storage = await _httpSender.SendRequestAndParseResponse(request, "Getting signed link", token).ConfigureAwait(false);
			}
			catch (SendingException e)
			{
				// The failed call's code is kept, but the message becomes the generic one about
				// the signed link.
				throw new SendingException(ResourceStrings.CantGetSignedlink, e.ExceptionCode);
			}
			// Both the link and the key must be present; the key is what CreateOrder needs
			// afterwards.
			if (!storage.TryGetValue(Consts.DsResponseKeyStorageSignedLink, out var signedLink)
			    || !storage.TryGetValue(Consts.DsResponseKeyStorageKey, out var storageKey))
				throw new SendingException(ResourceStrings.CantGetSignedlink, 500);

			try
			{
				// The Uri is built inside the try, so a malformed link is also reported as an
				// upload failure.
				await _fileLoader.UploadFile(new Uri(signedLink), archivePath, token).ConfigureAwait(false);
			}
			catch (Exception e) when (!(e is OperationCanceledException))
			{
				Logger.Log.Error("Upload failed", e);
				throw new SendingException(ResourceStrings.CantUploadOrder, 500);
			}
			return storageKey;
		}
	}
}
