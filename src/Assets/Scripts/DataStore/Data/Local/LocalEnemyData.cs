/*
 * Wraps an EnemyData record as an IEnemyData struct. name reaches through the nested
 * CharacterData, while position, health, state and champion map to fields of the same names. Every
 * copy shares the one wrapped record.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalEnemyData : IEnemyData
    {
        public readonly EnemyData _data;
        /// <summary>
        /// Null creates a record at 0, 0 with health 0, state 0 and a CharacterData whose name is
        /// null. default(LocalEnemyData) has no record and throws.
        /// </summary>
        public LocalEnemyData(EnemyData data = null)
        {
            if (data == null)
                _data = new EnemyData();
            else
                _data = data;
        }

        /// <summary>
        /// Returns the wrapped record, which LocalDungeonData.addEnemy stores as it is.
        /// </summary>
        public static implicit operator EnemyData(LocalEnemyData d)
        {
            return d._data;
        }

        public string name
        {
            get
            {
                return _data.character.name;
            }
            set
            {
                _data.character.name = value;
            }
        }

        public int x
        {
            get
            {
                return _data.x;
            }
            set
            {
                _data.x = value;
            }
        }

        public int y
        {
            get
            {
                return _data.y;
            }
            set
            {
                _data.y = value;
            }
        }

        public int health
        {
            get
            {
                return _data.health;
            }
            set
            {
                _data.health = value;
            }
        }

        public int state
        {
            get
            {
                return _data.state;
            }
            set
            {
                _data.state = value;
            }
        }

        public bool champion
        {
            get
            {
                return _data.champion;
            }
            set
            {
                _data.champion = value;
            }
        }
    }
}
