/*
 * Pulls finished orders for a location from the design service, downloads each order's zip
 * archive, imports it into the local dental system and reports it as completed. LoadOrders or
 * LoadOrder build the row view models that carry the download link and status. DownloadOrders then
 * downloads all rows in parallel into temporary files, imports them one by one and deletes each
 * file afterwards. One semaphore, sized by maximumDegreeOfParallelism, is shared by LoadOrder, the
 * download step and the import step, so it caps how many of these run at once. Most failures are
 * written to the row as error text rather than thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.DentalManager.ExtensionAPI.Orders;
using LanlaZa.DesignServiceApplication.Forms.ViewModels;
using LanlaZa.DesignServiceApplication.HttpServices.Abstract;
using LanlaZa.DesignServiceApplication.HttpServices.Models;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Integration.Models;
using LanlaZa.DesignServiceApplication.Utils;
using LanlaZa.DesignServiceApplication.Utils.Extensions;
using ExtensionUtils = LanlaZa.DentalManager.ExtensionAPI.Framework.ExtensionUtils;
using File = System.IO.File;
using Path = System.IO.Path;
using Assembly = System.Reflection.Assembly;

namespace LanlaZa.DesignServiceApplication.Integration
{
	internal class OrdersDownloader : IOrdersDownloader
	{
		private readonly IOrderService _orderService;
		private readonly IOrdersQuery _ordersQuery;
		private readonly IOrdersCommand _ordersCommand;
		private readonly IHttpFileLoader _fileLoader;
		private readonly SemaphoreSlim _semaphore;

		public OrdersDownloader(
			IOrderService orderService,
			IOrdersQuery ordersQuery,
			IOrdersCommand ordersCommand,
			IHttpFileLoader fileLoader,
			uint maximumDegreeOfParallelism)
		{
			_orderService = orderService ?? throw new System.ArgumentNullException(nameof(orderService));
			_ordersQuery = ordersQuery ?? throw new System.ArgumentNullException(nameof(ordersQuery));
			_ordersCommand = ordersCommand ?? throw new System.ArgumentNullException(nameof(ordersCommand));
			_fileLoader = fileLoader ?? throw new System.ArgumentNullException(nameof(fileLoader));
			// The uint is cast unchecked, so values above int.MaxValue turn negative and the
			// constructor throws. With 0, no slot is ever free and every wait lasts until its
			// token is cancelled.
			_semaphore = new SemaphoreSlim((int) maximumDegreeOfParallelism);
		}

		public async Task<DownloadOrderRowViewModel[]> LoadOrders(string locationId, CancellationToken token)
		{
			Logger.Log.Debug($"Getting all orders by locationId. Id - {locationId}");
			var loadOrdersDto = await _ordersQuery.GetLinksForOrders(locationId, token);
			Logger.Log.Debug($"Successfully got all orders all by locationId. Id - {locationId}");

			var result = new List<DownloadOrderRowViewModel>();
			foreach (var orderDto in loadOrdersDto)
			{
				// Rows are made only for orders that also exist locally. The fetched order serves
				// just as an existence check, and the finally releases it even on the continue
				// path.
				IDentalOrder dmOrder = null;
				try
				{
					dmOrder = _orderService.GetOrder(orderDto.OrderId);
					if (dmOrder == null) continue;
					var order = new DownloadOrderRowViewModel(orderDto.OrderId)
					{
						Status = DesignServiceStatus.ready_for_download,
						DownloadLinkResult = orderDto
					};
					result.Add(order);
				}
				finally
				{
					ExtensionUtils.ReleaseObject(dmOrder);
				}
			}

			return result.ToArray();
		}

		public async Task<DownloadOrderRowViewModel> LoadOrder(string locationId, string orderId, CancellationToken token)
		{
			Logger.Log.Debug($"Getting order information. Id - {orderId}, locationId - {locationId}");
			var result = new DownloadOrderRowViewModel(orderId);
			var isSlotTaken = false;

			try
			{
				// A cancelled wait throws out of this method, since only SendingException is
				// caught.
				await _semaphore.WaitAsync(token);
				isSlotTaken = true;
				var downloadOrderInfo = await _ordersQuery.GetDownloadInfo(locationId, orderId, token);

				Logger.Log.Debug($"Successfully got order information. Id - {orderId}, locationId - {locationId}");
				result.Status = downloadOrderInfo.Status;
				result.DownloadLinkResult = downloadOrderInfo;
			}
			catch (SendingException e)
			{
				result.DesignServiceError = e.Message;
				// If the download info request fails, the order's status is requested separately
				// while the slot is still held. If that also fails, GetStatus overwrites the error
				// text and the status falls back to the enum's default value.
				result.Status = await GetStatus(result, locationId, token) ?? default;
			}
			finally
			{
				// A wait that was cancelled took no slot, so there is none to give back.
				if (isSlotTaken) _semaphore.Release();
			}

			return result;
		}

		/// <summary>
		/// Returns null instead of throwing, so the caller can tell a failed lookup apart from a
		/// real status.
		/// </summary>
		private async Task<DesignServiceStatus?> GetStatus(
			DownloadOrderRowViewModel viewModel,
			string locationId,
			CancellationToken token = default)
		{
			try
			{
				var result = await _ordersQuery.GetOrder(locationId, viewModel.OrderId, token);
				return result.Status;
			}
			catch (SendingException e)
			{
				viewModel.DesignServiceError = e.Message;
				return null;
			}
		}

		public async Task<DownloadOrderRowViewModel[]> DownloadOrders(
			string locationId,
			DownloadOrderRowViewModel[] orders,
			CancellationToken token)
		{
			var tasks = new List<Task<(string, DownloadOrderRowViewModel)>>();

			foreach (var selectedOrder in orders)
			{
				selectedOrder.SetInternalStatus(ResourceStrings.InternalStatusDownloading);
				// Creates one task per row. Each task waits on the shared semaphore inside
				// DownloadFinishedScans, so at most maximumDegreeOfParallelism downloads run
				// together. That method catches every exception, so a failed download still ends
				// its task normally, with (null, null).
				var downloadingTask = Task.Run(async () =>
				{
					var zipArchivePath = await DownloadFinishedScans(selectedOrder, locationId, token);

					if (zipArchivePath != null)
					{
						selectedOrder.SetInternalStatus(ResourceStrings.InternalStatusWaitingForImport);
						return (zipArchivePath, selectedOrder);
					}

					return (null, null);
				});
				tasks.Add(downloadingTask);
			}

			await Task.WhenAll(tasks);

			// Keeps only successful downloads, comparing each tuple element-wise with (null,
			// null). For example, three rows with one failed download leave two pairs here.
			var downloadedOrders = tasks
				.Where(t => t.Status == TaskStatus.RanToCompletion && t.Result != (null, null))
				.Select(t => t.Result)
				.ToArray();

			foreach (var task in tasks)
			{
				task.Dispose();
			}

			var results = new List<DownloadOrderRowViewModel>();

			// Imports run one after another. The temporary archive is deleted in the finally
			// whether import and completion succeed or not, and only rows that pass both end up in
			// the result.
			foreach (var (zipArchivePath, orderViewModel) in downloadedOrders)
			{
				try
				{
					var importResult = await TryImportAndCompleteOrder(orderViewModel, locationId, zipArchivePath, token);

					if (importResult)
					{
						results.Add(orderViewModel);
					}
				}
				finally
				{
					File.Delete(zipArchivePath);
				}
			}

			return results.ToArray();
		}

		private async Task<string> DownloadFinishedScans(
			DownloadOrderRowViewModel viewModel,
			string locationId,
			CancellationToken token)
		{
			var isSlotTaken = false;
			try
			{
				await _semaphore.WaitAsync(token);
				isSlotTaken = true;

				// Forwards each progress value from the loader straight onto the row.
				void progressHandler(byte progressValue)
				{
					viewModel.DownloadProgressPercentage = progressValue;
				}

				return await LoadFinishedScans(locationId, viewModel, progressHandler, token);
			}
			catch (System.OperationCanceledException)
			{
				viewModel.SetInternalError(ResourceStrings.DsOrderStatusCancelled);
				return null;
			}
			catch (SendingException e)
			{
				viewModel.DesignServiceError = e.Message;
				return null;
			}
			catch (System.Exception e)
			{
				Logger.Log.Error($"Unhandled error during downloading. Order - {viewModel.OrderId}", e);
				viewModel.SetInternalError(ResourceStrings.InternalStatusImportOrderError);
				return null;
			}
			finally
			{
				if (isSlotTaken) _semaphore.Release();
			}
		}

		private async Task<bool> TryImportAndCompleteOrder(
			DownloadOrderRowViewModel viewModel,
			string locationId,
			string zipArchivePath,
			CancellationToken token)
		{
			var isSlotTaken = false;
			try
			{
				await _semaphore.WaitAsync(token);
				isSlotTaken = true;
				viewModel.SetInternalStatus(ResourceStrings.InternalStatusImporting);

				var isImportSuccessful = ImportOrder(viewModel, zipArchivePath);

				if (!isImportSuccessful)
				{
					return false;
				}

				// Completion is reported only for rows still ready_for_download. Rows whose status
				// came back otherwise from LoadOrder are imported but not completed.
				if (viewModel.Status == DesignServiceStatus.ready_for_download)
				{
					// If this throws, the archive is already imported, yet the method returns
					// false, so the row is left out of the results.
					await CompleteOrder(locationId, viewModel, token).ConfigureAwait(false);
				}
				else
				{
					Logger.Log.Debug(
						$"Skipped sending 'completed' status because {viewModel.OrderId} has {viewModel.Status}");
				}

				viewModel.SetInternalStatus(ResourceStrings.InternalStatusImported);

				return true;
			}
			catch (System.OperationCanceledException)
			{
				viewModel.SetInternalError(ResourceStrings.DsOrderStatusCancelled);
				return false;
			}
			catch (SendingException e)
			{
				viewModel.DesignServiceError = e.Message;
				return false;
			}
			catch (System.Exception e)
			{
				Logger.Log.Error($"Unhandled error during downloading or importing. Order - {viewModel.OrderId}", e);
				viewModel.SetInternalError(ResourceStrings.InternalStatusImportOrderError);
				return false;
			}
			finally
			{
				if (isSlotTaken) _semaphore.Release();
			}
		}

		private async Task<string> LoadFinishedScans(
			string locationId,
			DownloadOrderRowViewModel selectedOrder,
			System.Action<byte> progressHandler,
			CancellationToken token)
		{
			Logger.Log.Debug($"Start loading order {selectedOrder.OrderId}");

			var tempZipFilePath = CreateTemporaryImportFilePath(selectedOrder.OrderId);

			try
			{
				// FileMode.Create overwrites any earlier archive for the same order id.
				using (var streamWriter = new System.IO.FileStream(tempZipFilePath, System.IO.FileMode.Create))
				{
					await _fileLoader.LoadFile(
						selectedOrder.OrderId,
						selectedOrder.DownloadLinkResult.Uri,
						new DownloadProgressSettings
						{
							ProgressChangedCallback = progressHandler
						},
						streamWriter,
						token).ConfigureAwait(false);

					Logger.Log.Debug($"Successfully finished data loading for order {selectedOrder.OrderId}");
				}
			}
			catch (System.Exception)
			{
				File.Delete(tempZipFilePath);
				throw;
			}

			return tempZipFilePath;
		}

		private string CreateTemporaryImportFilePath(string orderId)
		{
			// Archives go in a subfolder beside the executing assembly, named by order id plus
			// Consts.ZipExt.
			var location = Assembly.GetExecutingAssembly().Location;
			var fullFilePath = Path.GetDirectoryName(location);
			var exportPath = Path.Combine(fullFilePath, Consts.DownloadFolderName);

			if (!System.IO.Directory.Exists(exportPath))
			{
				System.IO.Directory.CreateDirectory(exportPath);
			}

			return Path.Combine(exportPath, orderId + Consts.ZipExt);
		}

		/// <summary>
		/// Import zip archive to Dental Desktop
		/// </summary>
		/// <returns>true if success</returns>
		private bool ImportOrder(DownloadOrderRowViewModel viewModel, string zipArchivePath)
		{
			var importResult = _orderService.ImportOrder(viewModel.OrderId, zipArchivePath);

			// Success, and any other result not listed, maps to null, so no error text is set.
			var internalStatus = importResult switch
			{
				OrderOperationResult.OrderDoesntExist => ResourceStrings.InternalStatusOrderDoesntExist,
				OrderOperationResult.ImportError => ResourceStrings.InternalStatusImportOrderError,
				_ => null,
			};

			if (internalStatus != null)
			{
				viewModel.SetInternalError(internalStatus);
			}

			return importResult == OrderOperationResult.Success;
		}

		private async Task CompleteOrder(string locationId, DownloadOrderRowViewModel viewModel, CancellationToken token)
		{
			Logger.Log.Debug($"Starting completing the order. Id - {viewModel.OrderId}");
			await _ordersCommand.CompleteOrder(locationId, viewModel.OrderId, token).ConfigureAwait(false);
			// Set only after the command returns without throwing.
			viewModel.Status = DesignServiceStatus.complete;
			Logger.Log.Debug($"Order was completed successfully. Id - {viewModel.OrderId}");
		}
	}
}
