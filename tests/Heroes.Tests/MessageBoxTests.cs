/*
 * Checks that MessageBoxArg1 dispatches by a message's runtime class. A message published through
 * an IQuestMessage variable reaches subscribers to its own class and to the interface. Unsubscribe
 * stops further delivery to that handler.
 */
using System.Collections.Generic;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Heroes.Common.Tools;
using Xunit;

namespace Heroes.Tests
{
    // The box behind Balance.Publish and Balance.Subscribe, which the quest conditions and the
    // game event score counters listen on.
    public class MessageBoxTests
    {
        [Fact]
        public void AMessagePublishedAsIQuestMessageReachesTheSubscribersOfItsClass()
        {
            // BattleType.ApplyBattleResults publishes a battle's messages from a List<IQuestMessage>.
            var box = new MessageBoxArg1<string>();
            var got = new List<string>();
            // The handler's first argument is the box's type argument, here a string profile.
            box.Subscribe<ExpEarned>((profile, msg) => got.Add(profile + " exp " + msg.Exp));
            box.Subscribe<IQuestMessage>((profile, msg) => got.Add(profile + " " + msg.GetType().Name));

            foreach (IQuestMessage msg in new IQuestMessage[] { new ExpEarned { Exp = 30 }, new CartCollected() })
                box.Publish("p1", msg);

            // CartCollected has no class subscriber, so it reaches only the IQuestMessage handler,
            // while ExpEarned reaches both.
            Assert.Equal(new[] { "p1 exp 30", "p1 ExpEarned", "p1 CartCollected" }, got);
        }

        [Fact]
        public void AnEndedSubscriptionGetsNoMoreMessages()
        {
            var box = new MessageBoxArg1<int>();
            int count = 0;
            var subscription = box.Subscribe<ExpEarned>((profile, msg) => count++);

            box.Publish(1, new ExpEarned());
            subscription.Unsubscribe();
            box.Publish(1, new ExpEarned());

            // Only the publish made before Unsubscribe is counted.
            Assert.Equal(1, count);
        }
    }
}
