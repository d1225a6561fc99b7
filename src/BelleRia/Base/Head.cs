/*
 * Defines the header object of a request as four properties. Each property is a plain get/set over
 * its private field, with no validation and no defaults beyond the language's.
 */
namespace BelleRia.Base
{
    /// <summary>
    /// 请求Head实体对象
    /// </summary>
    public class Head
    {
        //版本号     
        private string _NWVersion;
        /// <summary>
        /// Like the other string properties, this stays null until assigned, so readers must handle
        /// a missing value.
        /// </summary>
        public string NWVersion
        {
            get
            {
                return _NWVersion;
            }
            set
            {
                _NWVersion = value;
            }
        }
        //接口状态码
        private int _NWCode;
        /// <summary>
        /// As an int, an unset code reads as 0 rather than null, unlike the three string
        /// properties.
        /// </summary>
        public int NWCode
        {
            get
            {
                return _NWCode;
            }
            set
            {
                _NWCode = value;
            }
        }
        //接口全局唯一标识
        private string _NWGUID;
        public string NWGUID
        {
            get
            {
                return _NWGUID;
            }
            set
            {
                _NWGUID = value;
            }
        }
        //ERP唯一编码
        private string _NWExID;
        public string NWExID
        {
            get
            {
                return _NWExID;
            }
            set
            {
                _NWExID = value;
            }
        }
    }
}
