/*
 * Immutable result of sending one order, holding its response code, name, status and description
 * along with a status category derived from the code.
 */
namespace LanlaZa.DesignServiceApplication.Utils
{
    public class SentOrdersInfo
    {
        public int ResponseCode { get; }
        public string OrderName { get; }
        public string OrderStatus { get; }
        public string Description { get; }
        public int OrderStatusId { get; }
        
        public SentOrdersInfo(int responseCode, string orderName, string orderStatus, string description)
        {
            ResponseCode = responseCode;
            OrderName = orderName;
            OrderStatus = orderStatus;
            Description = description;

            // Codes 0 and 200 map to 0, the two Consts "can't send" codes map to 1, and any other
            // code maps to 2; for example, 404 gives 2.
            OrderStatusId = ResponseCode switch
            {
                // Success
                0 => 0,
                200 => 0,
                Consts.ResponseCodeCantSendCheckoutOrder => 1,
                Consts.ResponseCodeCantSendOrderInStatus => 1,
                _ => 2,
            };
        }
    }
}
