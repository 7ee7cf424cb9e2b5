/*
 * Picks an operation from the first dash-separated field of the command line and shows the
 * SelrariaOtelKart result in a message box; a first field other than "1", "2" or "3" does nothing.
 */
using System;
using System.Windows.Forms;
using KartIslemleri;

namespace IxdaRex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SelrariaOtelKart KartIslem = new SelrariaOtelKart();

            // Only args[0..2] are read, so fewer than three arguments throws; dashes, not spaces,
            // separate fields, so "1-7-a" "b-c" "d" yields "1", "7", "a b", "c d".
            string Parametreler = args[0] + " " + args[1] + " " + args[2];

            string[] arrParam = Parametreler.Split('-');

            if (arrParam[0] == "1")
            {
                // Needs seven fields; Convert.ToDateTime uses the current culture and throws on
                // unreadable dates.
                bool isKartEkle = KartIslem.KartYap(Convert.ToInt32(arrParam[1]), arrParam[2], arrParam[3], arrParam[4], "Kart", Convert.ToDateTime(arrParam[5]), Convert.ToDateTime( arrParam[6]));
                if(isKartEkle == true)
                    MessageBox.Show("Kart başarıyla yapıldı");
                else
                    MessageBox.Show("Kart yapılamadı");
                
            }
            else if (arrParam[0] == "2")
            {
                // Same field layout as mode 1, sent to KartEkYap instead.
                bool isKartEkle = KartIslem.KartEkYap(Convert.ToInt32(arrParam[1]), arrParam[2], arrParam[3], arrParam[4], "Ek Kart", Convert.ToDateTime(arrParam[5]), Convert.ToDateTime( arrParam[6]));
                if(isKartEkle == true)
                    MessageBox.Show("Ek Kart başarıyla yapıldı");
                else
                    MessageBox.Show("Ek Kart yapılamadı");

            }
            else if (arrParam[0] == "3")
            {
                string KartBilgileri = KartIslem.KartOku(Convert.ToInt32(arrParam[1]), arrParam[2]);
                // An empty string from KartOku means the read failed.
                if (KartBilgileri != "")
                    MessageBox.Show("Kart Bilgileri : " + KartBilgileri);
                else
                    MessageBox.Show("Kart okunamadı");

            }
        }
    }
}
