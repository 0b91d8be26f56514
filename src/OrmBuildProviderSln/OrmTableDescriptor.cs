/*
 * Holds one table's settings: connection string, table, class and key field names, select command,
 * database type, and two flags plus a collection class name. Each setting sits in a private field
 * behind a property, and no setter checks or changes its value.
 */
namespace OrmBuildProviderSln
{
    public class OrmTableDescriptor
    {
        //to store a table descriptor...
        string connectionString;
        /// <summary>
        /// The string fields stay null until assigned.
        /// </summary>
        string tableName;
        string className;
        string selectCommand;
        /// <summary>
        /// Both flags are false until set.
        /// </summary>
        bool allowPartialClass;
        bool allowCollectionClass;
        string collectionClassName;
        string databaseType;
        string keyFieldName;

        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }
        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }
        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }
        public string SelectCommand
        {
            get { return selectCommand; }
            set { selectCommand = value; }
        }
        public bool AllowPartialClass
        {
            get { return allowPartialClass; }
            set { allowPartialClass = value; }
        }
        public bool AllowCollectionClass
        {
            get { return allowCollectionClass; }
            set { allowCollectionClass = value; }
        }
        /// <summary>
        /// This name is stored whether or not AllowCollectionClass is true; nothing here links the
        /// two.
        /// </summary>
        public string CollectionClassName
        {
            get { return collectionClassName; }
            set { collectionClassName = value; }
        }

        public string DatabaseType
        {
            get { return databaseType; }
            set { databaseType = value; }
        }
        /// <summary>
        /// Stored as given; nothing here checks it against TableName or SelectCommand.
        /// </summary>
        public string KeyFieldName
        {
            get { return keyFieldName; }
            set { keyFieldName = value; }
        }
    }
}
