/*
 * Pairs a namespace string with an array of table descriptors through plain read-write properties.
 */
namespace OrmBuildProviderSln
{
    public class OrmDescriptor
    {
        private string nameSpace;
        private OrmTableDescriptor[] descriptors;
        public string NameSpace
        {
            get { return nameSpace; }
            set { nameSpace = value; }
        }
        public OrmTableDescriptor[] Descriptors
        {
            get { return descriptors; }
            // Stores the caller's array reference, so later element changes show here.
            set { descriptors = value; }
        }
    }
}
