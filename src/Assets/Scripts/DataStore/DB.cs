/*
 * Lazily creates one DB on first access and hands out its storage object, a LocalDS built in the
 * constructor, rather than the DB itself.
 */
namespace DataStore
{
    public class DB
    {
        private IDataStorage dataDS;
        private static DB _instance;
        public DB()
        {
            dataDS = new DataStore2.LocalDS();
        }

        public static IDataStorage Instance
        {
            get
            {                
                if (_instance ==null)
                {
                    _instance = new DB();
                }
                return _instance.dataDS;
            }
        }
    }
}
