/*
 * One SQL command bound to a target database: the text, its parameter list and the DbId it should
 * run against, as built per database by SegmentCommandRule.
 */
namespace BelleRia.Base
{
    public class SegmentCommand
    {
        private string _commandText;

        public string CommandText
        {
            get { return _commandText; }
            set { _commandText = value; }
        }

        private ParameterList _parameterList;

        public ParameterList ParameterList
        {
            get { return _parameterList; }
            set { _parameterList = value; }
        }

        private long _dbId;

        public long DbId
        {
            get { return _dbId; }
            set { _dbId = value; }
        }
    }
}
