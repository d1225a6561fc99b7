/*
 * Carries one order's progress update into ESB.doAction, which uses the same instance two ways.
 * Some of its fields are copied into the ESB client's own progress object. The whole instance is
 * also serialized by Json.NET as the Data part of the O2O request, so every public property, Score
 * included, becomes a JSON key there.
 */
namespace BelleRia.Tools
{
    public class ESBProgress
    {
        public ESBProgress()
        { 
        }

        private string _NWCode;
        public string NWCode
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
        private string _OrderID;
        public string OrderID
        {
            get
            {
                return _OrderID;
            }
            set
            {
                _OrderID = value;
            }
        }
        /// <summary>
        /// Enum values are serialized by number, so the explicit values in ESB.WorkStatus and
        /// ESB.KindID are what the O2O side receives.
        /// </summary>
        private ESB.WorkStatus _OrderStatus;
        public ESB.WorkStatus OrderStatus
        {
            get
            {
                return _OrderStatus;
            }
            set
            {
                _OrderStatus = value;
            }
        }
        private ESB.KindID _KindID;
        public ESB.KindID KindID
        {
            get
            {
                return _KindID;
            }
            set
            {
                _KindID = value;
            }
        }
        private string _Remark;
        public string Remark
        {
            get
            {
                return _Remark;
            }
            set
            {
                _Remark = value;
            }
        }
        /// <summary>
        /// When this is left empty, ESB.FormatInfo fills UserName and Phone from SystemUsers before
        /// the O2O request.
        /// </summary>
        private string _UserName;
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                _UserName = value;
            }
        }
        private string _Phone;
        public string Phone
        {
            get
            {
                return _Phone;
            }
            set
            {
                _Phone = value;
            }
        }
        private long _Score;
        public long Score
        {
            get
            {
                return _Score;
            }
            set
            {
                _Score = value;
            }
        }
    }

}
