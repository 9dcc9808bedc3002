/*
 * Tests two things the battle code relies on. The first is that Coroutine runs a nested
 * IEnumerator in place and hands control back to the caller only on other yielded values. The
 * second is that every battle command type shares one Code and comes back from a BSON round trip
 * through BattleCmdBase as its own type, with its fields and any nested command.
 */
using System.Collections;
using System.Collections.Generic;
using Heroes.Common;
using Heroes.Common.Operations;
using Heroes.Common.Tools;
using Xunit;

namespace Heroes.Tests
{
    /// <summary>
    /// What the battle code rests on besides the rules: the coroutine that steps BattleController
    /// commands, and the single event code under which every battle command travels.
    /// </summary>
    public class BattleSupportTests
    {
        public BattleSupportTests()
        {
            // xUnit makes a new instance for each test, so types are registered before every test;
            // FromBson needs this to rebuild the concrete command types.
            BsonHelper.RegisterTypes(false);
        }

        /// <summary>
        /// Records when it is entered, yields each step in order, and records when it is left after
        /// its last step, so the trace shows where each Process call stopped.
        /// </summary>
        static IEnumerator Routine(List<string> trace, string name, params object[] steps)
        {
            trace.Add(name + " starts");
            foreach (var step in steps)
            {
                yield return step;
            }
            trace.Add(name + " ends");
        }

        [Fact]
        public void ACoroutineRunsNestedRoutinesInPlaceAndPausesOnOtherValues()
        {
            var trace = new List<string>();
            var waitFor = new object();
            // The outer routine yields an inner routine that yields one null, then waitFor, then a
            // routine with no steps.
            var coroutine = new Coroutine(Routine(trace, "outer", Routine(trace, "inner", new object[] { null }), waitFor, Routine(trace, "last")));

            Assert.Null(coroutine.Process());       // the inner routine's null ends the first step
            Assert.Equal(new[] { "outer starts", "inner starts" }, trace);
            // Resuming past the null ends the inner routine, and the outer routine's next value,
            // waitFor, is returned as it is.
            Assert.Same(waitFor, coroutine.Process());
            Assert.False(coroutine.IsFinished);
            // The last routine runs from start to end with nothing to yield, then the outer
            // routine ends, all in this call.
            Assert.Null(coroutine.Process());
            Assert.True(coroutine.IsFinished);
            Assert.Equal(new[] { "outer starts", "inner starts", "inner ends", "last starts", "last ends", "outer ends" }, trace);
        }

        [Fact]
        public void EveryBattleCommandTravelsUnderOneCodeAndArrivesAsItself()
        {
            // BattleLogic subscribes once, to BattleCmdBase, and reads every command as one.
            var sent = new BattleCmdBase[]
            {
                new BattleCmdServerSideCmd { Cmd = new BattleCmdPrimaryAction { SrcCell = 3, DestPlayerId = 7, DestCell = 9 } },
                new BattleCmdAbilityUsage { SrcCell = 1, DestPlayerId = 7, DestCell = 2, AbilityId = 1 },
                BattleCmdNetworkState.CreateConnectedState(7, 0.5m),
                new BattleCmdHoldTurn()
            };
            foreach (var cmd in sent)
            {
                // A single code means one subscription to BattleCmdBase receives every command.
                Assert.Equal(new BattleCmdBase().Code, cmd.Code);
                // The round trip reads through the base type, so the assertion checks that the
                // concrete type is restored.
                var received = BsonHelper.FromBson<BattleCmdBase>(BsonHelper.ToBson(cmd));
                Assert.IsType(cmd.GetType(), received);
            }

            // The command nested inside the server-side wrapper keeps its own type and fields too.
            var serverCmd = (BattleCmdServerSideCmd)BsonHelper.FromBson<BattleCmdBase>(BsonHelper.ToBson(sent[0]));
            var attack = Assert.IsType<BattleCmdPrimaryAction>(serverCmd.Cmd);
            Assert.Equal(9, attack.DestCell);
            var state = (BattleCmdNetworkState)BsonHelper.FromBson<BattleCmdBase>(BsonHelper.ToBson(sent[2]));
            Assert.Equal(BattleCmdNetworkState.State.Connected, state.PlayerState);
            Assert.Equal(0.5m, state.LoadingProgress);
        }
    }
}
