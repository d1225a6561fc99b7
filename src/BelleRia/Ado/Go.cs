/*
 * Loads the dbo.Wygl_Charge_ShortUrl row with the given ID: its Url, its CreateTime, and ddiff,
 * the day count from CreateTime to the server's current date. The table is empty if nothing
 * matches.
 */
namespace BelleRia.Ado
{
    using BelleRia;
    using BelleRia.Base;
    using System.Data;

    public class Go : BusinessBase
    {
        public System.Data.DataTable GetShortUrl(long ID)
        {
            string strSql = "SELECT Url,CreateTime,DATEDIFF(DAY,CreateTime,GETDATE()) ddiff FROM dbo.Wygl_Charge_ShortUrl with(nolock) WHERE ID=@ID ";
            ParameterList list = new ParameterList();
            list.addParameter("@ID", SqlDbType.VarChar, 0, ID);
            DataTable source = new DataTable();
            DataSource.Query(strSql, list, source);
            return source;
        }
    }

}
