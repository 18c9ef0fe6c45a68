/*
 * Thin adapter over the dental orders service: it looks up single orders and the current
 * selection, sets an order's custom status, and imports a zip archive into an existing order.
 * SetStatus and ImportOrder release the order objects they fetch through
 * ExtensionUtils.ReleaseObject before returning. GetOrder instead hands the object to its caller,
 * who then owns its release.
 */
using LanlaZa.DentalManager.ExtensionAPI.Enums;
using LanlaZa.DentalManager.ExtensionAPI.Orders;
using LanlaZa.DentalManager.ExtensionAPI.Services;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Integration.Models;
using LanlaZa.DesignServiceApplication.Utils;
using LanlaZa.DesignServiceApplication.Utils.Extensions;
using ExtensionUtils = LanlaZa.DentalManager.ExtensionAPI.Framework.ExtensionUtils;
using File = System.IO.File;

namespace LanlaZa.DesignServiceApplication.Integration
{
	internal class OrderService : IOrderService
	{
		private readonly IDentalOrdersService _dentalOrdersService;

		public OrderService(IDentalOrdersService dentalOrdersService)
		{
			_dentalOrdersService = dentalOrdersService;
		}

		public IDentalOrder GetOrder(string orderId) => _dentalOrdersService.GetOrder(orderId);

		public string[] GetSelectedOrders() => _dentalOrdersService.GetSelectedOrders();

		/// <summary>
		/// Maps the design-service status to the internal form before writing it, and returns
		/// OrderDoesntExist when the lookup yields null.
		/// </summary>
		public OrderOperationResult SetStatus(string orderId, DesignServiceStatus status)
		{
			IDentalOrder order = null;
			try
			{
				order = GetOrder(orderId);
				if (order != null)
				{
					order.SetCustomStatus(Utilities.DsStatusToInternal(status));
					return OrderOperationResult.Success;
				}

				return OrderOperationResult.OrderDoesntExist;
			}
			finally
			{
				// Runs on both returns, so the fetched order is released whether it was found or
				// not.
				ExtensionUtils.ReleaseObject(order);
			}
		}

		/// <summary>
		/// Import order to Dental System
		/// </summary>
		/// <param name="orderId">Order number</param>
		/// <param name="zipArchivePath">Path to zip archive with order files</param>
		/// <returns>Result of the import</returns>
		public OrderOperationResult ImportOrder(string orderId, string zipArchivePath)
		{
			var order = GetOrder(orderId);

			if (order == null)
			{
				Logger.Log.Error($"There is no order. Order - {orderId}");
				return OrderOperationResult.OrderDoesntExist;
			}

			// The order is already held here and the try/finally below does not cover this exit,
			// so it releases the order itself.
			if (!File.Exists(zipArchivePath))
			{
				Logger.Log.Error($"The import file {zipArchivePath} doesn't exist. Order - {orderId}");
				ExtensionUtils.ReleaseObject(order);
				return OrderOperationResult.ImportError;
			}

			IDentalOrderUpdater dentalUpdater = null;

			try
			{
				dentalUpdater = _dentalOrdersService.GetUpdater();

				if (dentalUpdater == null)
				{
					Logger.Log.Error($"DentalUpdater is null. Order - {orderId}");
					return OrderOperationResult.ImportError;
				}

				order.TryLockOrder();
				dentalUpdater.UpdateOrderFiles(order, new[] { zipArchivePath }, UpdateOrderOperationKind.Import);

				Logger.Log.Debug($"Order was imported successfully. Id - {orderId}");
				return OrderOperationResult.Success;
			}
			finally
			{
				// Runs on every exit from the try, including the null-updater return before any
				// lock was attempted, and unlocks with the order's current status.
				order.TryUnlockOrder(order.GetStatus());
				ExtensionUtils.ReleaseObject(order);
				ExtensionUtils.ReleaseObject(dentalUpdater);
			}
		}
	}
}
