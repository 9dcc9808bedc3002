using Heroes.Common.Game;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// An operation that runs on the client's profile first and, when it returns Ok, is sent to
    /// the server, which runs the same Execute on its own copy of the profile.
    /// </summary>
    public interface ISharedOperation : IOperation
    {
        OperationResult Execute(IGameContext context);
    }
}
