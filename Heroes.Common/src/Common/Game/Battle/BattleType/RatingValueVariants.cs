/*
 * Computes how much rating each side wins or loses, scaled by where the enemy's power falls within
 * a given range.
 */
namespace Heroes.Common.Game.Battle.BattleType {
    using Newtonsoft.Json;

    using MathLib;

    public class RatingValueVariants {
        [JsonProperty]
        public int AttackerRatingIfWin {
			get;
			set;
		}

        [JsonProperty]
        public int DefenderRatingIfWin {
			get;
			set;
		}

        /// <summary>
        /// The loser's change is the negation of what the winner would have gained, so an attacker
        /// who loses gives up DefenderRatingIfWin.
        /// </summary>
        public int GetFinalRating(bool attacker, bool win) {
			if (attacker) {
                if (!win) {
					return -this.DefenderRatingIfWin;
				} else {
					return this.AttackerRatingIfWin;
				}
			} else {
                if (!win) {
					return -this.AttackerRatingIfWin;
				} else {
					return this.DefenderRatingIfWin;
				}
			}
		}

        /// <summary>
        /// Enemy power maps to an alpha in 0..1, and the attacker's win reward rises with it.
        /// Example: range 100..300, enemy 250 and ratings 10..30 give alpha 0.75, attacker 25 and
        /// defender 15.
        /// </summary>
        public RatingValueVariants(int playerPower, int enemyPower, int minEnemyPower, int maxEnemyPower, int minRating, int maxRating) {
			float alpha = (float)(enemyPower - minEnemyPower) / (float)(maxEnemyPower - minEnemyPower);
			alpha = MathLib.Math.Clamp(alpha, 0.0f, 1.0f);
			AttackerRatingIfWin = MathLib.Math.Lerp(minRating, maxRating, alpha);
			DefenderRatingIfWin = MathLib.Math.Lerp(minRating, maxRating, 1.0f - alpha);
		}
	}
}
