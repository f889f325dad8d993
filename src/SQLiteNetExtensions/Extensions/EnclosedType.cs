namespace SQLiteNetExtensions.Extensions {
    /// <summary>
    /// Type of the enclosed.
    /// </summary>
    public enum EnclosedType {
        /// <summary>
        /// The none.
        /// </summary>
        None,
        /// <summary>
        /// The array.
        /// </summary>
        Array,
        /// <summary>
        /// The list.
        /// </summary>
        List
    }
}
