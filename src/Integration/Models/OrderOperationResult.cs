namespace LanlaZa.DesignServiceApplication.Integration.Models
{
    /// <summary>
    /// Result of an operation on a local order.
    /// </summary>
    public enum OrderOperationResult
    {
        Success,
        OrderDoesntExist,
        ImportError
    }
}
