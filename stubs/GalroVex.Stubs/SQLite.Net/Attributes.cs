// Stand-in for SQLite.Net-PCL's attributes, handing on to sqlite-net's own.
// sqlite-net honours a derived Ignore but only its own PrimaryKey type, so the connection
// maps every table with CreateFlags.ImplicitPK, which makes a property named Id the key.
namespace SQLite.Net.Attributes
{
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class PrimaryKeyAttribute : SQLite.PrimaryKeyAttribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class IgnoreAttribute : SQLite.IgnoreAttribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TableAttribute : SQLite.TableAttribute
    {
        public TableAttribute(string name) : base(name)
        {
        }
    }
}
