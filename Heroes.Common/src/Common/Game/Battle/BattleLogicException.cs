/*
 * Exception for battle logic errors, carrying a message and optionally the exception that caused
 * it.
 */
using System;

namespace Heroes.Common.Game.Battle
{
    public class BattleLogicException : System.Exception
    {
        public BattleLogicException(string message) : base(message)
        {
        }

        public BattleLogicException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
