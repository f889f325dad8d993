// Stand-in for the parts of SQLiteNetExtensions that src/SQLiteNetExtensions does not vendor: the
// relationship attributes. A relationship is not a column, so each one is an Ignore.
using System;

namespace SQLiteNetExtensions.Attributes
{
    public abstract class RelationshipAttribute : SQLite.Net.Attributes.IgnoreAttribute
    {
        protected RelationshipAttribute(string foreignKey, string inverseForeignKey)
        {
            ForeignKey = foreignKey;
            InverseForeignKey = inverseForeignKey;
        }

        public string ForeignKey { get; private set; }
        public string InverseForeignKey { get; private set; }
    }

    /// <summary>
    /// In this stub the foreign key is a plain attribute, so its column gets no index; in
    /// SQLiteNetExtensions it derives from the Indexed attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToOneAttribute : RelationshipAttribute
    {
        public OneToOneAttribute(string foreignKey = null, string inverseForeignKey = null, OnDeleteAction onDeleteAction = OnDeleteAction.None)
            : base(foreignKey, inverseForeignKey)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null)
            : base(null, inverseForeignKey)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class TextBlobAttribute : RelationshipAttribute
    {
        public TextBlobAttribute(string textProperty)
            : base(null, null)
        {
            TextProperty = textProperty;
        }

        public string TextProperty { get; private set; }
    }
}
