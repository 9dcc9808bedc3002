/*
 * A point on a PvE map as loaded from JSON. It holds the army to fight, the reward and experience,
 * and the edids of the points that follow it. Flags mark a final point and turn off critical
 * strikes. PveMap turns NextPoints into a parent index that decides which points a player can
 * reach. A completed point with IsFinal set completes the whole map.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
	public class PveMapPoint : IGenericBalanceData
	{
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        [JsonProperty("army")]
		public List<ArmyElement> Army { get; set; }

        [JsonProperty("edid")]
        private string _edid;

        [JsonProperty("id")]
	    private int _id;

        /// <summary>
        /// Holds edids, not numeric ids; PveMap resolves them by edid, and names that match no
        /// point are skipped.
        /// </summary>
        [JsonProperty("nextPoints")]
        public List<string> NextPoints { get; set; }

        [JsonProperty("reward")]
        public Game.ItemStorage Reward { get; set; }

        [JsonProperty("exp")]
        public int Exp { get; set; }

	    [JsonProperty("isFinal")]
		public bool IsFinal { get; set; }

		[JsonProperty("disableCriticalStrike")]
		public bool DisableCriticalStrike { get; set; }

        public string GetEdid()
        {
            return this._edid;
        }

        public int GetId()
        {
            return this._id;
        }

        public void SetId(int id)
        {
            this._id = id;
        }

        public void SetEdid(string edid)
        {
            this._edid = edid;
        }

        /// <summary>
        /// Sample point leading to "finish" with one enemy unit; Reward stays null.
        /// </summary>
        public void FillSampleData()
        {
            NextPoints = new List<string>();
            NextPoints.Add("finish");

            Army = new List<ArmyElement>();
            Army.Add(new ArmyElement() { SlotId = 1, ItemEdid = "archer_1", Count = 1});

            _edid = "default";
        }

        
	}
}
