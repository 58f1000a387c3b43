/*
 * Base for templates read from a database row: the row constructor copies the id, name and desc
 * columns and remembers the source Database, while the empty constructor leaves all unset.
 */
using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates {
    public abstract class DataTemplate {
        public int Id {
            get;
            internal set;
        }

        public string Name {
            get;
            internal set;
        }

        public string Desc { get; set; }

        public Database BackingDb { get; private set; }

        protected DataTemplate( DataRow r, Database db ) {
            Id = r.GetInt32( "id" );
            Name = r.GetString( "name" );
            Desc = r.GetString( "desc" );
            BackingDb = db;
        }

        // USED IN UNSERIALIZATION ONLY
        protected DataTemplate() { }
    }
}
