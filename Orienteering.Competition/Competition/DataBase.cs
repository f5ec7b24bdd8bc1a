/*
 * Holds the data-layer database handle that every wrapper's Save, lookup and list method passes
 * through; Close closes it.
 */
namespace Orienteering.Competition
{
	public class DataBase
	{
		internal Orienteering.Data.DataBase data;

		public DataBase()
		{
			data = new Orienteering.Data.DataBase();
		}

		public void Close()
		{
			data.Close();
		}
	}
}
