/*
 * Deserialization targets for the decrypted O2O reply, shaped as
 * {"Response":{"data":{...}},"head":{...}}. ESB.RequestO2OServer reads only
 * Response.data.NWRespCode and NWErrMsg. Json.NET matches these lowercase names to JSON keys
 * case-insensitively by default.
 */
using System;

namespace BelleRia.Tools
{
    public class Results
    {
        private Response _Response;
        private head _head;

        public Response Response
        {
            get { return _Response; }
            set { _Response = value; }
        }
        public head head
        {
            get { return _head; }
            set { _head = value; }
        }
    }
    public class Response
    {
        private data _data;

        public data data
        {
            get { return _data; }
            set { _data = value; }
        }
    }

    public class data
    {
        private string _NWRespCode;
        private Array[] _Record;
        /// <summary>
        /// Text here, unlike the int RecordCount of ResponseData in ESBEntity.cs.
        /// </summary>
        private string _RecordCount;
        private string _NWErrMsg;

        public string NWRespCode
        {
            get { return _NWRespCode; }
            set { _NWRespCode = value; }
        }
        public Array[] Record
        {
            get { return _Record; }
            set { _Record = value; }
        }
        public string RecordCount
        {
            get { return _RecordCount; }
            set { _RecordCount = value; }
        }
        public string NWErrMsg
        {
            get { return _NWErrMsg; }
            set { _NWErrMsg = value; }
        }

    }

    public class head
    {
        /// <summary>
        /// All head fields are text, though the request's Head sends NWCode as a number; Json.NET
        /// converts a JSON number into a string property.
        /// </summary>
        private string _NWCode;
        private string _NWExID;
        private string _NWGUID;
        private string _NWVersion;

        public string NWCode
        {
            get { return _NWCode; }
            set { _NWCode = value; }
        }
        public string NWExID
        {
            get { return _NWExID; }
            set { _NWExID = value; }
        }
        public string NWGUID
        {
            get { return _NWGUID; }
            set { _NWGUID = value; }
        }
        public string NWVersion
        {
            get { return _NWVersion; }
            set { _NWVersion = value; }
        }

    }
}
