/*
 * A fixed army stored as balance data that has a type and a level. Its edid, id and army list are
 * read from JSON into private fields. Type and Level are not read from JSON, so other code must
 * set them. GenerateSquad builds an ArmySquad from the stored army list.
 */
using System.Collections.Generic;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class PredefinedArmy: IGenericBalanceDataWithLevel
    {
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        [JsonProperty("edid")]
        private string _edid;

        [JsonProperty("id")]
        private int _id;

        [JsonIgnore]
        public string Type { get; set; }

        [JsonIgnore]
        public int Level { get; set; }

        [JsonProperty("data")]
        private List<ArmyElement> _data;

        public List<ArmyElement> Data
        {
            get { return _data; }
        }

        public ArmySquad GenerateSquad()
        {
            // Passes the stored list itself to the ArmySquad constructor.
            return new ArmySquad(_data);
        }

        public string GetEdid()
        {
            return _edid;
        }

        public int GetId()
        {
            return _id;
        }

        public void SetId(int id)
        {
            _id = id;
        }

        public void SetEdid(string edid)
        {
            _edid = edid;
        }

        /// <summary>
        /// Sample army with one test element and edid "test"; Type and Level stay unset.
        /// </summary>
        public void FillSampleData()
        {
            _data = new List<ArmyElement>();
            _data.Add(new ArmyElement {ItemEdid = "testitem", SlotId = -1, Count = 1});
            _edid = "test";
        }
    }
}
