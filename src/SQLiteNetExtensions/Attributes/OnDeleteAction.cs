/*
 * Four delete behaviours that relationship attributes such as OneToOne take as an argument.
 */
namespace SQLiteNetExtensions.Attributes
{
    public enum OnDeleteAction
    {
        Cascade,
        Deny,
        Nullify,
        None
    }
}
