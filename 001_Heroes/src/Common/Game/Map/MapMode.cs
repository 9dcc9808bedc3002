namespace Heroes.Common.Game.Map
{
	public enum MapMode
	{
		MyMap
	}
}
