namespace Heroes.Common.Operations
{
    /// <summary>
    /// Every request, response and event sent over the protocol. Code is the operation code the
    /// envelope carries.
    /// </summary>
    public interface IOperation
    {
        int Code { get; }
    }
}
