/*
 * After the base load, links every skill so that the parent and child lists cover the whole loaded
 * set.
 */
namespace Heroes.Common.Balance.Skills
{
    public class SkillManager : GenericBalanceHolder<Skill>
    {
        public override void AfterLoad(BalanceDataIndex dataIndex)
        {
            base.AfterLoad(dataIndex);

            foreach (var x in this.Data)
            {
                x.Link(this);
            }
        }
    }
}
