/*
 * Tests the card library end to end against an encoder that answers only on the COM number in
 * ENCODER_COM and treats the file named in ENCODER_CARD as the card lying on it. Before every test
 * the constructor points both variables at COM 3 and a temp file, and reseeds the two databases
 * chosen by SqlDb(true) and SqlDb(false). Each test then drives SelrariaOtelKart,
 * cppControlLib1Control, InsertUpdateUtil, SqlDb or Util and checks the database rows, the strings
 * returned, or the lines a CardRead form lists for the card.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using cppControlLib1;
using KartIslemleri;
using Xunit;

namespace Tests
{
    // Needs the SQL Server stand-in on port 14330 (run-tests.sh starts it); the encoder stand-in answers on COM3.
    public class KartTestleri
    {
        /// <summary>
        /// Deleting this file means no card is on the encoder, so ReadCard returns 2. An empty file
        /// still counts as a card whose 28 bytes all stay zero.
        /// </summary>
        static readonly string KartDosyasi = Path.Combine(Path.GetTempPath(), "kart_testleri.bin");
        const string Sunucu = "localhost,14330";
        /// <summary>
        /// Giris and Cikis give a two-day stay. Their default string form is also part of the text
        /// KartOku is expected to return.
        /// </summary>
        static readonly DateTime Giris = new DateTime(2026, 12, 10, 14, 0, 0);
        static readonly DateTime Cikis = new DateTime(2026, 12, 12, 12, 0, 0);

        /// <summary>
        /// xUnit builds a new instance for each Fact, so this reset runs before every test and no
        /// test sees another's card or rows.
        /// </summary>
        public KartTestleri()
        {
            // "3" matches the port every test passes, so port 4 gets no answer.
            Environment.SetEnvironmentVariable("ENCODER_COM", "3");
            Environment.SetEnvironmentVariable("ENCODER_CARD", KartDosyasi);
            File.WriteAllBytes(KartDosyasi, new byte[0]);
            Util.Server = Sunucu;
            // Seeds hotel 7, room 101 with password 3A2B1C and fields 1, 2 and 3, and generaldata
            // 41. The tests expect the next card number to be 41 + 1 = 42.
            new SqlDb(true).ExecuteNoneQuery("delete from hotel; delete from room; delete from generaldata; " +
                "insert into hotel values (7); insert into room values ('101', '3A2B1C', 1, 2, 3); insert into generaldata values (41)");
            new SqlDb(false).ExecuteNoneQuery("delete from cardinfo");
            // Cleared so each test starts with no server set. Tests that query directly set it
            // again themselves.
            Util.Server = string.Empty;
        }

        /// <summary>
        /// Reads room 101's current password, so a test can tell whether making a card replaced it.
        /// </summary>
        static string OdaSifresi()
        {
            return new SqlDb(true).ExecuteDataTable("select rmm from room where rname = '101'").Rows[0][0].ToString();
        }

        /// <summary>
        /// Builds a CardRead form for the card on the encoder, takes the lines in its CardMessage
        /// list box, and disposes the form.
        /// </summary>
        static List<string> KartOkumaListesi()
        {
            using (CardRead okuma = new CardRead())
                return ((ListBox)okuma.Controls["CardMessage"]).Items.Cast<string>().ToList();
        }

        [Fact]
        public void KartYap_KartiYazarKaydederVeOdaSifresiniYeniler()
        {
            SelrariaOtelKart kart = new SelrariaOtelKart();
            Assert.True(kart.KartYap(3, Sunucu, "101", "Ahmet", "Kart", Giris, Cikis));

            // The card record, the highest card number and the number read back from the card all
            // show 42. The room password no longer equals the seeded one.
            Assert.Equal("Ahmet", new Queries(false).getCardInfo(42).Rows[0]["customername"]);
            Assert.Equal(42, new Queries(true).getMaxCardNoInt());
            Assert.NotEqual("3A2B1C", OdaSifresi());
            Assert.Equal("42", new cppControlLib1Control().GetCardNo(new System.Collections.ArrayList()));

            // An unknown room fails. With the card file deleted, making a card for room 101 fails
            // too.
            Assert.False(kart.KartYap(3, Sunucu, "999", "Ahmet", "Kart", Giris, Cikis));
            File.Delete(KartDosyasi);
            Assert.False(kart.KartYap(3, Sunucu, "101", "Ahmet", "Kart", Giris, Cikis));
        }

        [Fact]
        public void KartEkYap_YeniNumaraVerirOdaSifresiniKorur()
        {
            SelrariaOtelKart kart = new SelrariaOtelKart();
            // An extra card still takes the next number, 42, but reuses the room's password, so
            // room 101 keeps 3A2B1C.
            Assert.True(kart.KartEkYap(3, Sunucu, "101", "Mehmet", "Ek Kart", Giris, Cikis));

            DataTable kayit = new SqlDb(false).ExecuteDataTable("select cardno, password from cardinfo");
            Assert.Equal(42, Convert.ToInt32(kayit.Rows[0]["cardno"]));
            Assert.Equal("3A2B1C", kayit.Rows[0]["password"]);
            Assert.Equal("3A2B1C", OdaSifresi());
        }

        [Fact]
        public void KartOku_KartinKaydiniVerirKartYoksaBos()
        {
            new SelrariaOtelKart().KartYap(3, Sunucu, "101", "Ahmet", "Kart", Giris, Cikis);
            // Clearing the server here means KartOku runs with Util.Server empty and has only its
            // server argument to go on.
            Util.Server = string.Empty;

            SelrariaOtelKart kart = new SelrariaOtelKart();
            // The expected format is room|kind|name|entry|exit|card number.
            Assert.Equal("101|Kart|Ahmet|" + Giris + "|" + Cikis + "|42", kart.KartOku(3, Sunucu));
            File.Delete(KartDosyasi);
            Assert.Equal("", kart.KartOku(3, Sunucu));
        }

        [Fact]
        public void KartBicimlendir_IstasyonunKodlayicisindaKartiBosaltir()
        {
            SelrariaOtelKart kart = new SelrariaOtelKart();
            kart.KartYap(3, Sunucu, "101", "Ahmet", "Kart", Giris, Cikis);
            // Maps only workstation RESEPSIYON to COM 3. BAR has no row, so formatting for it
            // fails.
            Util.dtEncoderSettings = new DataTable();
            Util.dtEncoderSettings.Columns.Add("ws");
            Util.dtEncoderSettings.Columns.Add("com");
            Util.dtEncoderSettings.Rows.Add("RESEPSIYON", "3");

            Assert.False(kart.KartBicimlendir("BAR"));
            Assert.True(kart.KartBicimlendir("RESEPSIYON"));
            // Once formatted, the card reads as empty, and CardRead reports a blank card.
            Assert.Equal("", kart.KartOku(3, Sunucu));
            Assert.Equal(new[] { "Boş kart" }, KartOkumaListesi());
        }

        [Fact]
        public void TestPortVeClearRecordsAll_KodlayicininPortundaOkDigerindeHata()
        {
            cppControlLib1Control cpp = new cppControlLib1Control();
            cpp.SetComPort(3);
            // Port 3 answers, so both calls give OK. On port 4 the encoder does not answer, and
            // both give HATA.
            Assert.Equal("OK", cpp.TestPort());
            Assert.Equal("OK", cpp.ClearRecordsAll(0));
            cpp.SetComPort(4);
            Assert.Equal("HATA", cpp.TestPort());
            Assert.Equal("HATA", cpp.ClearRecordsAll(0));
        }

        [Fact]
        public void CommonKeyCard_CardReadKartiGosterirKartYoksaSoyler()
        {
            cppControlLib1Control cpp = new cppControlLib1Control();
            cpp.SetComPort(3);
            cpp.SetHotelAddress("7");
            // Dates go in as yy-MM-dd. CardRead shows them back as 10.12.2026 13:00:00 and
            // 12.12.2026 12:00:00.
            cpp.SetDateTimeMode2("26-12-10 13:00:00", "26-12-12 12:00:00");
            Assert.Equal("I100", cpp.CommonKeyCard("1234", 0, "4", "1", "2", "3", 1, "3A2B1C", 2, 3, false, "15"));
            Assert.Equal(new[] { "Kart No : 1234", "Otel : 7", "Bina : 3  Kat : 2  Oda : 1  Kapı : 4",
                "Şifre : 3A2B1C  Şifre modu : 2  Şifre seviyesi : 3", "Açma modu : 1",
                "Başlangıç : 10.12.2026 13:00:00", "Bitiş : 12.12.2026 12:00:00" }, KartOkumaListesi());

            File.Delete(KartDosyasi);
            // With no card present, CommonKeyCard no longer returns I100, and CardRead says there
            // is no card on the encoder.
            Assert.NotEqual("I100", cpp.CommonKeyCard("1234", 0, "4", "1", "2", "3", 1, "3A2B1C", 2, 3, false, "15"));
            Assert.Equal(new[] { "Kart kodlayıcı üzerinde kart yok" }, KartOkumaListesi());
        }

        [Fact]
        public void CardRead_IslemKartininTurunuGosterir()
        {
            // Builds a 28-byte card with 2 in byte 0, 5 in byte 3 and 8 in the high nibble of byte
            // 12. CardRead lists this as card number 5, a clock card, with the all-zero time shown
            // as 00.00.2000.
            byte[] kart = new byte[28];
            kart[0] = 2;
            kart[3] = 5;
            kart[12] = 8 << 4;
            File.WriteAllBytes(KartDosyasi, kart);
            new cppControlLib1Control().SetComPort(3);
            Assert.Equal(new[] { "Kart No : 5", "Kart türü : Saat kartı", "Saat : 00.00.2000 00:00:00" }, KartOkumaListesi());
        }

        [Fact]
        public void InsertUpdateUtil_EklerGuncellerSiler()
        {
            Util.Server = Sunucu;
            InsertUpdateUtil kayit = new InsertUpdateUtil(false);
            kayit.TableName = "cardinfo";
            kayit.PrimaryKey = "cardno";
            kayit.Columns.Add("customername", "Ayşe");
            kayit.Columns.Add("btime", Giris);
            // AddNew returns the key of the new row. Update and Delete then use it through
            // PrimaryValue.
            kayit.PrimaryValue = kayit.AddNew();
            Assert.Equal("Ayşe", new Queries(false).getCardInfo(kayit.PrimaryValue).Rows[0]["customername"]);

            kayit.Columns["customername"] = "Fatma";
            Assert.True(kayit.Update());
            Assert.Equal("Fatma", new Queries(false).getCardInfo(kayit.PrimaryValue).Rows[0]["customername"]);
            kayit.Delete();
            Assert.Equal(0, new Queries(false).getCardInfo(kayit.PrimaryValue).Rows.Count);
        }

        [Fact]
        public void InsertUpdateUtil_OnaylananIslemKalirGeriAlinanIzBirakmaz()
        {
            Util.Server = Sunucu;
            InsertUpdateUtil kayit = new InsertUpdateUtil(false);
            kayit.OpenConnection();
            kayit.BeginTransaction();
            kayit.ExecuteCommand("insert into cardinfo (cardno, customername) values (@no, @ad)", new SqlParameter("@no", 77), new SqlParameter("@ad", "Ali"));
            // The insert is rolled back, so card 77 must not exist afterwards.
            kayit.RollbackTransaction();
            kayit.CloseConnection();
            Assert.Equal(0, new Queries(false).getCardInfo(77).Rows.Count);

            kayit.TableName = "cardinfo";
            kayit.Columns.Add("customername", "Veli");
            kayit.OpenConnection();
            kayit.BeginTransaction();
            // AddNew and the update share one transaction, so the committed row carries kind Kart.
            kayit.PrimaryValue = kayit.AddNew();
            kayit.ExecuteCommand("update cardinfo set kind = 'Kart'");
            kayit.CommitTransaction();
            Assert.Equal("Kart", new Queries(false).getCardInfo(kayit.PrimaryValue).Rows[0]["kind"]);

            SqlDb db = new SqlDb(false);
            db.OpenConnection();
            db.BeginTransaction();
            db.ExecuteNoneQuery("delete from cardinfo");
            // The delete is already visible on the same connection before commit. After commit,
            // other readers see it too.
            Assert.Equal(0, db.ExecuteDataTable("select cardno from cardinfo").Rows.Count);
            db.CommitTransaction();
            Assert.Equal(0, new Queries(false).getCardInfo(kayit.PrimaryValue).Rows.Count);
        }

        [Fact]
        public void WriteSetting_AnahtariYazarIkinciCagridaDegistirir()
        {
            // Writing the same key twice leaves one add element in the assembly's config file,
            // holding the last value.
            SqlDb.WriteSetting("kodlayici", "COM3", "appSettings");
            SqlDb.WriteSetting("kodlayici", "COM4", "appSettings");
            XmlDocument ayarlar = new XmlDocument();
            ayarlar.Load(typeof(SqlDb).Assembly.Location + ".config");
            XmlNodeList anahtarlar = ayarlar.SelectNodes("/configuration/appSettings/add[@key='kodlayici']");
            Assert.Equal(1, anahtarlar.Count);
            Assert.Equal("COM4", anahtarlar[0].Attributes["value"].Value);
        }

        [Fact]
        public void Util_BosVeHataliDegerlerdeVarsayilaniVerir()
        {
            // Empty, non-numeric and invalid inputs fall back to defaults: 0, false, 0m, "",
            // DefaultDate and null. Numeric types convert, so 12L gives 12 and 2.5 gives 2.5f.
            Util u = new Util();
            Assert.Equal(0, u.GetInt(DBNull.Value));
            Assert.Equal(0, u.GetInt(""));
            Assert.Equal(0, u.GetInt("on"));
            Assert.Equal(12, u.GetInt(12L));
            Assert.False(u.GetBool(DBNull.Value));
            Assert.False(u.GetBool("evet"));
            Assert.Equal(0m, u.GetDecimal("abc"));
            Assert.Equal(2.5f, u.GetFloat(2.5));
            Assert.Equal("", u.GetString(DBNull.Value));
            Assert.Equal(u.DefaultDate, u.GetDate("31/31/2026"));
            Assert.Equal(TimeSpan.FromHours(14), u.GetTime("14:00"));
            Assert.Null(u.GetImage(DBNull.Value));
        }
    }
}
