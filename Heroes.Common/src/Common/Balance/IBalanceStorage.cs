using System;

namespace Heroes.Common.Balance
{
	/// <summary>
	/// abstract balance storage/balance XML file/network storage
	/// </summary>
	public interface IBalanceStorage
	{
		/// <summary>
		/// save balance data
		/// </summary>
		/// <param name="name">file path or other name</param>
		/// <param name="data">data object to save</param>
		void Save(string name, IBalanceDataContainer data);

		/// <summary>
		/// load balance data
		/// </summary>
		/// <param name="name">file path or other name</param>
		/// <param name="type">data balance object type</param>
		/// <returns></returns>
		IBalanceDataContainer Load(string name, Type type);
	}

	/// <summary>
	/// balance object with ids
	/// </summary>
	public interface IBalanceData
	{
		/// <summary>
		/// get object textual id
		/// </summary>
		string GetEdid();

		/// <summary>
		/// get object int id
		/// </summary>
		int GetId();

		/// <summary>
		/// set object int id
		/// </summary>
		/// <param name="id">balance object internal numeric id</param>
		void SetId(int id);
	}

	/// <summary>
	/// balance object that can be edited in data editor
	/// </summary>
	public interface IGenericBalanceData : IBalanceData
	{
		/// <summary>
		/// The new modifiers re-declare the IBalanceData members. One public method in a class
		/// satisfies both interfaces, as in GameEventData.
		/// </summary>
		new string GetEdid();

		new int GetId();

		new void SetId(int id);

		/// <summary>
		/// Counterpart to SetId for the textual id.
		/// </summary>
		void SetEdid(string edid);

		/// <summary>
		/// disabled objects considered that they are not in balance - cannot be built, dont have types or unit hierarchy etc
		/// </summary>
		bool Disabled { get; set; }
	}

	/// <summary>
	/// balance object with type and level
	/// </summary>
	public interface IGenericBalanceDataWithLevel : IGenericBalanceData, IBalanceData
	{
		/// <summary>
		/// balance object type
		/// </summary>
		string Type { get; set; }

		/// <summary>
		/// balance object level
		/// </summary>
		int Level { get; set; }
	} 

	/// <summary>
	/// application side excess methods for balance object holder
	/// </summary>
	public interface IBalanceDataContainer
	{
		/// <summary>
		/// Called on the container before it is saved.
		/// </summary>
		void BeforeSave();

		/// <summary>
		/// Called after loading, with the shared data index.
		/// </summary>
		void AfterLoad(BalanceDataIndex dataIndex);

		/// <summary>
		/// Builds this container's own lookups. GameEventsBalance overrides it to also activate
		/// score counters.
		/// </summary>
		void BuildSelfIndex();
	}
}
