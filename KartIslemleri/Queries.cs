/*
 * Runs fixed lookup queries through one SqlDb, whose database is chosen by the constructor flag
 * and whose server is Util.Server as it stood at construction time.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace KartIslemleri
{
    public class Queries
    {
        //sql alanı
        private string sql;
        private SqlDb sd;
        //Çeşitli Giriş Formlarında Bilgilerin Doldurulması için yardımcı sınıf
        private Util u = new Util();
        public Queries(bool isRfyV10)
        {
             sd = new SqlDb(isRfyV10);
        }
        //En Son Kart Numarasını Dönderiyor
        public int getMaxCardNoInt()
        {
            // Rows[0] expects generaldata to hold a row, so an empty table throws; a NULL value
            // becomes 0 through Util.GetInt.
            sql = "select maxcardno from generaldata";
            return u.GetInt(sd.ExecuteDataTable(sql).Rows[0][0]);
        }
        //En Son Kart Numarasını Dönderiyor
        public string getMaxCardNoStr()
        {
            sql = "select maxcardno from generaldata";
            return u.GetString(sd.ExecuteDataTable(sql).Rows[0][0]);
        }
        //Hotel Adresini Dönderiyor
        public string getHotelAddress()
        {
            sql = "select hno from hotel";
            return u.GetString(sd.ExecuteDataTable(sql).Rows[0][0]);
        }
        //Oda Bilgilerini Dönderiyor
        public DataTable getRoomValues(string roomNumber)
        {
            sql = "select rmm,rno,fno,bno from room where rname=@rname";
            // A null room number is sent as an empty string, which matches only a room whose rname
            // is empty.
            DataTable dt = sd.ExecuteDataTable(sql, new SqlParameter("@rname", roomNumber ?? ""));
            // The parameterized ExecuteDataTable overload does not close the connection, so it is
            // closed here.
            sd.CloseConnection();
            return dt;
        }

        //Kart Bilgilerini Dönderiyor
        public DataTable getCardInfo(int cardNo)
        {
            // Returns zero or more rows; KartOku reads only the first.
            sql=@"  SELECT     kind, customername, btime, etime, rooms
                    FROM         dbo.cardinfo
                    WHERE     (cardno =" + cardNo + ")";
            return sd.ExecuteDataTable(sql);
        }
    }
}
