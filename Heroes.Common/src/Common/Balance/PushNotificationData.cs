/*
 * Describes one push notification entry, with an edid, a numeric id and a disabled flag. The
 * balance holder keeps these entries through GenericBalanceHolder, and its BuildSelfIndex override
 * only calls the base.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class PushNotificationData : IGenericBalanceData
    {
        [JsonProperty("edid")]  public string Edid { get; set; }
        [JsonProperty("id")]  public int Id { get; set; }
        
        [JsonProperty("disabled")]  public bool Disabled { get; set; }

		public string GetEdid()	 				{ return Edid; }
       	public int GetId()      				{ return Id;   }

	    public void SetId(int id)				{ Id = id;     }
        public void SetEdid(string edid)		{ Edid = edid; }

        public void FillSampleData()
        {
            // Only the edid gets a sample value; Id stays 0 and Disabled stays false.
            Edid = "default";
        }
    }

	public class PushNotificationsBalance : GenericBalanceHolder<PushNotificationData>
    {
        public override void BuildSelfIndex()
		{
			base.BuildSelfIndex();
		}
    }
}
