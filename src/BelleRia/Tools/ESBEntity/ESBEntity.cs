/*
 * Plain data types for the O2O request and reply. ESB.RequestO2OServer fills a Head with version,
 * numeric code, a GUID and a timestamp text, and puts an ESBProgress in Data. It then serializes
 * the RequestPackage with Json.NET, which uses these property names as JSON keys.
 */
using System;
using System.Collections.Generic;

namespace BelleRia.Tools.ESBEntity
{
    public class RequestPackage
    {
        private Head _Head;
        /// <summary>
        /// Typed as object, so Json.NET writes the properties of the runtime type, here those of
        /// ESBProgress.
        /// </summary>
        private object _Data;

        public Head Head
        {
            get { return _Head; }
            set { _Head = value; }
        }
        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
    }
    public class Head
    {
        private string _NWVersion;
        /// <summary>
        /// An int here, while the reply's head type in Results.cs holds NWCode as text.
        /// </summary>
        private int _NWCode;
        private string _NWGUID;
        private string _NWExID;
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
    public class RequestData<T>
    {
        public T Data;
    }

    public class RsponsePackage
    {
        private Head _Head;
        private ResponseData _Data;

        public Head Head
        {
            get { return _Head; }
            set { _Head = value; }
        }

        public ResponseData Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
    }
    public class ResponseData
    {
        /// <summary>
        /// This constructor leaves Record null; the two-argument one starts it as an empty list.
        /// </summary>
        public ResponseData()
        {

        }
        public ResponseData(string cd, string msg)
        {
            this._code = cd;
            this._msg = msg;
            this._Record = new List<object>();
        }

        string _code;

        public string NWRespCode
        {
            get { return _code; }
            set { _code = value; }
        }
        string _msg;

        public string NWErrMsg
        {
            get { return _msg; }
            set { _msg = value; }
        }
        int _recordCount;

        public int RecordCount
        {
            get { return _recordCount; }
            set { _recordCount = value; }
        }

        List<object> _Record;

        public List<object> Record
        {
            get { return _Record; }
            set
            {
                // RecordCount follows the list only when Record is assigned. Items added to the
                // list later are not counted, and assigning null throws because Count is read
                // first.
                this.RecordCount = value.Count;
                _Record = value;
            }
        }
    }
    public class TokenKey
    {
        private string _NWExID;
        private DateTime _KeyTime;
        private DateTime _DBKeyTime;

        public string NWExID
        {
            get { return _NWExID; }
            set { _NWExID = value; }
        }
        public DateTime KeyTime
        {
            get { return _KeyTime; }
            set { _KeyTime = value; }
        }
        public DateTime DBKeyTime
        {
            get { return _DBKeyTime; }
            set { _DBKeyTime = value; }
        }
    }
}
