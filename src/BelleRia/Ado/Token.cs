/*
 * Plain holder for the fields read back from a login security token.
 */
namespace BelleRia.Ado
{
    public class Token
    {
        public string Account;
        public string UserID;
        public string Browser;
        public string CreateTime;
        public string CompanyID;
    }
}
