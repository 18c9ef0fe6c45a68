using System;
using LanlaZa.DentalManager.ExtensionAPI.Enums;
using LanlaZa.DentalManager.ExtensionAPI.Orders;

namespace LanlaZa.DesignServiceApplication.Utils.Extensions
{
    internal static class DentalOrderExtensions
    {
        /// <summary>
        /// Locks the order; a failure is logged, not thrown.
        /// </summary>
        /// <returns>true if the order was locked</returns>
        public static bool TryLockOrder(this IDentalOrder order)
        {
            try
            {
                order.Lock();
                return true;
            }
            catch (Exception e)
            {
                Logger.Log.Error("Can't lock the order", e);
                return false;
            }
        }

        /// <summary>
        /// Unlocks the order, leaving it in the given status; a failure is logged, not thrown.
        /// </summary>
        /// <returns>true if the order was unlocked</returns>
        public static bool TryUnlockOrder(this IDentalOrder order, OrderStatus status)
        {
            try
            {
                order.Unlock(status);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log.Error("Can't unlock the order", e);
                return false;
            }
        }
    }
}
