/*
 * Discards all donated units by replacing the donated army's container with a new ArmyReserve, and
 * returns Ok.
 */
using Newtonsoft.Json;
using Heroes.Common.Game;

namespace Heroes.Common.Operations
{
	public class DropDonatedUnitsRequest : ISharedOperation
	{
		public int Code { get { return 111; } }

		public OperationResult Execute(IGameContext context)
		{
			context.GetPrivateProfile().DonatedArmyComponent.ArmyContainer = new ArmyReserve();
			return new OperationResult{Code = ErrorCode.Ok};
		}
	}
}
