/*
 * Holds one database access record as public fields with no properties or validation: an ID, name,
 * connection string, integer flags and codes, department IDs and a layer number.
 */
namespace BelleRia.Base
{
    public class DBAccess
    {
        //DBAccessID
        public long DBAccessID;
        //DBAccessName
        public string DBAccessName;
        //ConnStr
        public string ConnStr;
        //IsChecked
        public int IsChecked;
        //DBType
        public int DBType;
        //DepartmentName
        public string DepartmentName;
        //DepartmentID
        public string DepartmentID;
        //FatherDepartmentID
        public string FatherDepartmentID;
        //Layer
        public int Layer;
    }
}
