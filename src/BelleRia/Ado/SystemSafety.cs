/*
 * Reads and writes the security settings in System_Safety: password status, picture pass and an IP
 * range bounded by fromIP and endIP. Each method stages values on the inherited Parameters and
 * then calls submit, which performs the query, insert or update.
 */
using BelleRia.Base;
namespace BelleRia.Ado
{
    public class SystemSafety : BusinessBase
    {
        public SystemSafety() : base("System_Safety") { }
        public override int findAll()
        {
            // No SQL text is given, so the query runs against the table named in the constructor.
            return submit(OperatorType.Query);
        }

        public int add(string passwdStatus, string picPass, string fromIP, string endIP)
        {
            Parameters.addParameter("@passwdStatus", passwdStatus);
            Parameters.addParameter("@picPass", picPass);
            Parameters.addParameter("@fromIP", fromIP);
            Parameters.addParameter("@endIP", endIP);
            return submit(OperatorType.Insert);
        }
        public int update(string passwdStatus, string picPass, string fromIP, string endIP, string id)
        {
            // A null argument is left out, so that column keeps its current value.
            if (passwdStatus != null)
            {
                Parameters.addParameter("@passwdStatus", passwdStatus);
            }
            if (picPass != null)
            {
                Parameters.addParameter("@picPass", picPass);
            }
            if (fromIP != null)
            {
                Parameters.addParameter("@fromIP", fromIP);
            }
            if (endIP != null)
            {
                Parameters.addParameter("@endIP", endIP);
            }

            long idValue;
            // An id that does not parse becomes "id=NULL", so the update matches no row.
            Parameters.addConditions("AND", "id=" + (long.TryParse(id, out idValue) ? idValue.ToString() : "NULL"));
            return submit(OperatorType.Update, LoggerType.GENERAL);
        }
    }
}
