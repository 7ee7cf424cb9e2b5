/*
 * Writes and reads hotel key cards through the cppControlLib1 encoder control and records each
 * card in the database. KartYap and KartEkYap follow the same path. Each points Util.Server at the
 * given server, reads the hotel address and the room's rno, fno, bno and rmm, and takes maxcardno
 * plus one as the card number. It then encodes the card, inserts a cardinfo row into triaLog and
 * raises maxcardno in rfyV10. KartYap also derives a new room code and stores it in room.rmm,
 * while KartEkYap reuses the stored one. KartOku reads a card back, and KartBicimlendir resets a
 * card on the port listed for a workstation.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;

namespace KartIslemleri
{
    public partial class SelrariaOtelKart : UserControl
    {
        private string HotelAdress;
        /// <summary>
        /// One encoder control serves the whole control's lifetime; each operation sets the baud
        /// rate and port again before using it.
        /// </summary>
        cppControlLib1.cppControlLib1Control cpp = new cppControlLib1.cppControlLib1Control();
        private Queries qt = new Queries(true);
        Util u = new Util();
        public SelrariaOtelKart()
        {
            InitializeComponent();
        }

        public bool KartYap(int comPort, string server, string OdaNo, string MisafirAd, string KartTipi, DateTime GelisTarihi, DateTime CikisTarihi)
        {
            //Kart Ekleme
            ////1.Madde Server Ayarlarını yapıyor.
            Util.Server = server;
            // Recreated after Util.Server is set because SqlDb copies the server into its
            // connection string in its constructor; the instance built with the field would still
            // use the old server.
            qt = new Queries(true);
            ////2.Madde Hotel Tablosundan Otelin Adres Bilgisini çekiyor.
            HotelAdress = qt.getHotelAddress();
            ////3.Gelen Oda Bilgilerini Tablodan Çekiyor.
            DataTable roomInfo = qt.getRoomValues(OdaNo);
            // An unknown room name ends the operation before the encoder is touched.
            if (roomInfo.Rows.Count == 0) return false;
            string roomvalue = roomInfo.Rows[0]["rno"].ToString();
            string floorValue = roomInfo.Rows[0]["fno"].ToString();
            string buildingValue = roomInfo.Rows[0]["bno"].ToString();
            // rmm is stored as hexadecimal text, e.g. "30A" parses to 778; empty or non-hex text
            // throws out of this method because the parse is outside any try.
            int roomPassword = int.Parse(roomInfo.Rows[0]["rmm"].ToString(), System.Globalization.NumberStyles.HexNumber);
            ////4.Yeni Oda Password Bilgisini Otomatik olarak oluşturuyor.
            string NewRoomCipher = generateNewPassword(roomPassword);
            ////5.En Son Kart Bilgisini Alıyor. Tablodan Çekiyor.
            string kartNumarasi = Convert.ToString(qt.getMaxCardNoInt() + 1);

            ////4.Madde Yeni Kart Bilgilerini Oluşturuyor.
            bool result = MakeKey(kartNumarasi, 0, "0", floorValue, roomvalue, buildingValue, 1, NewRoomCipher, 2, 3, false, "15", HotelAdress, comPort, GelisTarihi, CikisTarihi);
            // The card is already encoded when the database steps run, so false from here on can
            // follow a card that was written.
            if (result)
            {

                ////5.Madde Oda Bilgisenin kart Numarasını kart Tablosuna Setler
                try
                {
                    // cardinfo lives in triaLog (SqlDb(false)), while generaldata and room are in
                    // rfyV10 (SqlDb(true)).
                    string mySql = "insert into cardinfo (cardno,kind,customername,btime,etime,rooms,password) values (" 
                        + kartNumarasi + ",@kind,@customername,@btime,@etime,@rooms,@password)";
                    SqlDb cardDb = new SqlDb(false);
                    cardDb.ExecuteNoneQuery(mySql, new SqlParameter("@kind", KartTipi ?? ""), new SqlParameter("@customername", MisafirAd ?? ""),
                        new SqlParameter("@btime", GelisTarihi), new SqlParameter("@etime", CikisTarihi),
                        new SqlParameter("@rooms", OdaNo ?? ""), new SqlParameter("@password", NewRoomCipher));
                    // The parameter overload of ExecuteNoneQuery leaves its connection open, so it
                    // is closed by hand; the single-string overload used for generaldata closes
                    // its own.
                    cardDb.CloseConnection();
                    new SqlDb(true).ExecuteNoneQuery("Update generaldata set maxcardno= " + kartNumarasi );
                    SqlDb roomDb = new SqlDb(true);
                    // Storing the new code in room.rmm makes it the starting point for this room's
                    // next generateNewPassword call.
                    roomDb.ExecuteNoneQuery("Update room set rmm = @rmm where rname = @rname", new SqlParameter("@rmm", NewRoomCipher), new SqlParameter("@rname", OdaNo ?? ""));
                    roomDb.CloseConnection();
                    return true;
                }
                catch
                {
                    try
                    {
                        // The retry re-reads maxcardno, so the row takes the next number above
                        // whatever is stored now, and then repeats the same three writes; a second
                        // failure returns false.
                        kartNumarasi = Convert.ToString(qt.getMaxCardNoInt() + 1);
                        string mySql = "insert into cardinfo (cardno,kind,customername,btime,etime,rooms,password) values (" 
                            + kartNumarasi + ",@kind,@customername,@btime,@etime,@rooms,@password)";
                        SqlDb cardDb = new SqlDb(false);
                        cardDb.ExecuteNoneQuery(mySql, new SqlParameter("@kind", KartTipi ?? ""), new SqlParameter("@customername", MisafirAd ?? ""),
                            new SqlParameter("@btime", GelisTarihi), new SqlParameter("@etime", CikisTarihi),
                            new SqlParameter("@rooms", OdaNo ?? ""), new SqlParameter("@password", NewRoomCipher));
                        cardDb.CloseConnection();
                        new SqlDb(true).ExecuteNoneQuery("Update generaldata set maxcardno= " + kartNumarasi );
                        SqlDb roomDb = new SqlDb(true);
                        roomDb.ExecuteNoneQuery("Update room set rmm = @rmm where rname = @rname", new SqlParameter("@rmm", NewRoomCipher), new SqlParameter("@rname", OdaNo ?? ""));
                        roomDb.CloseConnection();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        private bool MakeKey(string kartNo, int adressRange, string door, string floor, string room, string building, int openMode, string password, int cipherMode, int cipherLevel, bool powerLimit, string powerTime, string hoteladres, int encoderPort, DateTime GelisTarihi, DateTime CikisTarihi)
        {
            try
            {
                // The baud rate and COM port are set first, then card encryption, hotel address
                // and validity window, and only then the card is written.
                cpp.SetBaudrate(57600);
                cpp.SetComPort(encoderPort);
                cpp.EncryptCard();
                cpp.SetHotelAddress(hoteladres);
                // The validity window opens one hour before arrival, e.g. an arrival at 14:00 is
                // sent as 13:00; both ends are sent as two-digit-year text.
                cpp.SetDateTimeMode2(GelisTarihi.AddHours(-1).ToString("yy-MM-dd HH:mm:ss"),  CikisTarihi.ToString("yy-MM-dd HH:mm:ss"));
                string str = cpp.CommonKeyCard(kartNo, 0, "0", room, floor, building, 1, password,  2, 3, false, "15");
                // Only the exact status string I100 counts as success; any other reply, or any
                // exception from the control, gives false.
                return str == "I100";
            }
            catch
            {
                return false;
            }
        }

        public bool KartEkYap(int comPort, string server, string OdaNo, string MisafirAd, string KartTipi, DateTime GelisTarihi, DateTime CikisTarihi)
        {
            //Kart Ekleme
            ////1.Madde Server Ayarlarını yapıyor.
            Util.Server = server;
            qt = new Queries(true);
            ////2.Madde Hotel Tablosundan Otelin Adres Bilgisini çekiyor.
            HotelAdress = qt.getHotelAddress();
            ////3.Gelen Oda Bilgilerini Tablodan Çekiyor.
            DataTable roomInfo = qt.getRoomValues(OdaNo);
            if (roomInfo.Rows.Count == 0) return false;
            string roomvalue = roomInfo.Rows[0]["rno"].ToString();
            string floorValue = roomInfo.Rows[0]["fno"].ToString();
            string buildingValue = roomInfo.Rows[0]["bno"].ToString();
            // The room's current code is passed through unchanged, so the new card carries the
            // code the room already has, and room.rmm is not updated.
            string oldPass = roomInfo.Rows[0]["rmm"].ToString();
            ////4.Son Kart Bilgilerini Otomatik olarak oluşturuyor.
            string kartNumarasi = Convert.ToString(qt.getMaxCardNoInt() + 1);
            cpp.SetDateTimeMode2(GelisTarihi.AddHours(-1).ToString("yy-MM-dd HH:mm:ss"), CikisTarihi.ToString("yy-MM-dd HH:mm:ss"));
            ////5.Madde yeni Kart Bilgisini Oluşturuyor.
            bool result = MakePlusKey(kartNumarasi, 0, "0", floorValue, roomvalue, buildingValue, 1, oldPass, 2, 3, false, "15", HotelAdress, comPort, GelisTarihi, CikisTarihi);
            if (result)
            {
                ////6.Madde Oda Bilgisenin kart Numarasını kart Tablosuna Setler
                try
                {
                    string mySql = "insert into cardinfo (cardno,kind,customername,btime,etime,rooms,password) values (" 
                        + kartNumarasi + ",@kind,@customername,@btime,@etime,@rooms,@password)";
                    SqlDb cardDb = new SqlDb(false);
                    cardDb.ExecuteNoneQuery(mySql, new SqlParameter("@kind", KartTipi ?? ""), new SqlParameter("@customername", MisafirAd ?? ""),
                        new SqlParameter("@btime", GelisTarihi), new SqlParameter("@etime", CikisTarihi),
                        new SqlParameter("@rooms", OdaNo ?? ""), new SqlParameter("@password", oldPass));
                    cardDb.CloseConnection();
                    new SqlDb(true).ExecuteNoneQuery("Update generaldata set maxcardno= " + kartNumarasi);
                    return true;
                }
                catch
                {
                    try
                    {
                        kartNumarasi = Convert.ToString(qt.getMaxCardNoInt() + 1);
                        string mySql = "insert into cardinfo (cardno,kind,customername,btime,etime,rooms,password) values (" 
                            + kartNumarasi + ",@kind,@customername,@btime,@etime,@rooms,@password)";
                        SqlDb cardDb = new SqlDb(false);
                        cardDb.ExecuteNoneQuery(mySql, new SqlParameter("@kind", KartTipi ?? ""), new SqlParameter("@customername", MisafirAd ?? ""),
                            new SqlParameter("@btime", GelisTarihi), new SqlParameter("@etime", CikisTarihi),
                            new SqlParameter("@rooms", OdaNo ?? ""), new SqlParameter("@password", oldPass));
                        cardDb.CloseConnection();
                        new SqlDb(true).ExecuteNoneQuery("Update generaldata set maxcardno= " + kartNumarasi );
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        private bool MakePlusKey(string kartNo, int adressRange, string door, string floor, string room, string building, int openMode, string password, int cipherMode, int cipherLevel, bool powerLimit, string powerTime, string hoteladres, int encoderPort, DateTime GelisTarihi, DateTime CikisTarihi)
        {
            try
            {
                cpp.SetBaudrate(57600);
                cpp.SetComPort(encoderPort);
                cpp.EncryptCard();
                cpp.SetHotelAddress(hoteladres);
                cpp.SetDateTimeMode2(GelisTarihi.AddHours(-1).ToString("yy-MM-dd HH:mm:ss"), CikisTarihi.ToString("yy-MM-dd HH:mm:ss"));
                string str = cpp.CommonKeyCard(kartNo, 0, "0", room, floor, building, 1, password, 2, 3, false, "15");
                return str == "I100";
            }
            catch
            {
                return false;
            }
        }

        public bool KartBicimlendir(string workstation)
        {
            // 0 means the encoder settings had no single row for this workstation, and no card
            // operation is attempted.
            int encoderPort = getEncoderPort(workstation);
            if (encoderPort != 0)
            {
                try
                {
                    cpp.SetBaudrate(57600);
                    cpp.SetComPort(encoderPort);
                    // Decrypts and then re-encrypts on that port; any exception from the control
                    // returns false.
                    cpp.DecryptCard();
                    cpp.EncryptCard();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else return false;
        }

        public string KartOku(int comPort, string server)
        {
            //kart Okuma
            Util.Server = server;
            // Port 0 is treated as no encoder and returns an empty string without touching the
            // card.
            if (comPort != 0)
            {
                ArrayList cardData = new ArrayList();
                try
                {
                    cpp.SetBaudrate(57600);
                    cpp.SetComPort(comPort);
                    // A card number that is not an integer throws and is caught below, giving an
                    // empty string.
                    int cardNo = Convert.ToInt32(cpp.GetCardNo(cardData));
                    DataTable dt = new Queries(false).getCardInfo(cardNo);
                    if (dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[0];
                        // Layout is rooms|kind|customername|btime|etime|cardno, with the dates in
                        // the current culture's ToString format.
                        return dr["rooms"].ToString() + "|" + dr["kind"].ToString() + "|" + dr["customername"].ToString() + 
                            "|" + dr["btime"].ToString() + "|" + dr["etime"].ToString() + "|" + cardNo.ToString();
                    }
                    else
                        return "";
                }
                catch
                {
                    return "";
                }
            }
            else
                return "";
        }
       
        /// <summary>
        /// Takes the larger of the current time code and the old code plus one, so a room's code
        /// keeps rising. Example: a time code of 3174229 (hex 306F55) against an old code of 778
        /// gives "306F55", and an old code of 3174229 or more gives old plus one. x2 pads to at
        /// least two hex digits.
        /// </summary>
        private string generateNewPassword(int eskisi)
        {
            int yeniOncesi = Convert.ToInt32(CompactCipherTime(DateTime.Now));
            if (eskisi < yeniOncesi)
            {
               return string.Format("{0:x2}", yeniOncesi).ToUpper();
            }
            else
            {
                return string.Format("{0:x2}", eskisi + 1).ToUpper();
            }
        }

        /// <summary>
        /// Packs the time into separate bit ranges: minute/8 in bits 0-2, hour in 3-7, day in 8-12,
        /// month in 13-16 and year mod 1000, masked to 7 bits, from bit 17. Because the ranges do
        /// not overlap, the sum equals a bitwise OR. Example: 10:47 on day 15 of month 3 with year
        /// mod 1000 = 24 gives 5 + 80 + 3840 + 24576 + 3145728 = 3174229.
        /// </summary>
        private string CompactCipherTime(DateTime DT)
        {
            ulong r = 0;
            ulong p1 = ((ulong)DT.Minute) >> 3;
            ulong p2 = ((ulong)DT.Hour) << 3;
            ulong p3 = ((ulong)DT.Day) << 8;
            ulong p4 = ((ulong)DT.Month) << 13;
            ulong p5 = (((ulong)DT.Year) % 1000 & 127) << 17;

            r = p1 + p2 + p3 + p4 + p5;
            return r.ToString();
        }
        private int getEncoderPort(string ws)
        {
            // Single quotes are doubled for DataTable filter syntax; Util.dtEncoderSettings must
            // be filled before this runs, and unparsable com text becomes 0 through Util.GetInt.
            DataRow[] drs = Util.dtEncoderSettings.Select("ws = '" + (ws ?? "").Replace("'", "''") + "'");

            // Zero matching rows and several matching rows both return 0.
            if (drs.Length == 1)
                return u.GetInt(drs[0]["com"].ToString());
            else
                return 0;
        }

        
    }
}
