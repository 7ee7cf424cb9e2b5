/*
 * Converts database cell values to typed values with fallbacks, and holds two static values shared
 * across the library: Server, which SqlDb reads when built, and dtEncoderSettings, which
 * SelrariaOtelKart searches by workstation. The public Get methods other than GetString and
 * GetImage pass a fixed default to a protected overload. That overload returns the default for
 * DBNull, empty text or a value that will not convert.
 */
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.Windows.Forms;


namespace KartIslemleri
{
    public class Util
    {
        private string path = System.Windows.Forms.Application.ExecutablePath;
        private string exepath;
        /// <summary>
        /// Must be set before an SqlDb is constructed, because each SqlDb copies it at
        /// construction.
        /// </summary>
        public static string Server = string.Empty;
        #region Veri Kontrol
        public int GetInt(object o)
        {
            return GetInt(o, 0);
        }
        protected int GetInt(object o, int defaultValue)
        {
            if (o == DBNull.Value) return defaultValue;
            if (o == null) return defaultValue;
            if (o.ToString() == "") return defaultValue;
            try
            {
                // The direct cast works only for a boxed int; anything else goes to int.Parse,
                // e.g. "42" gives 42, a boxed long 5 gives 5, and "4.5" gives the default.
                return (int)o;
            }
            catch
            {
                try
                {
                    return int.Parse(o.ToString());
                }
                catch
                {
                    return defaultValue;
                }

            }
        }
        public bool GetBool(object o)
        {
            return GetBool(o, false);
        }
        protected bool GetBool(object o, bool defaultValue)
        {
            if (o == DBNull.Value) return defaultValue;
            if (o.ToString() == "") return defaultValue;
            try
            {
                // A boxed bool is returned directly; text such as "True" or "false" goes through
                // bool.Parse, and anything else gives the default.
                return (bool)o;
            }
            catch
            {
                try
                {
                    return bool.Parse(o.ToString());
                }
                catch
                {
                    return defaultValue;
                }

            }
        }
        public decimal GetDecimal(object o)
        {
            return GetDecimal(o, new decimal(0));
        }
        protected decimal GetDecimal(object o, decimal defaultValue)
        {
            if (o == DBNull.Value) return defaultValue;
            if (o.ToString() == "") return defaultValue;
            try
            {
                // Convert.ToDecimal reads strings with the current culture's decimal separator.
                return Convert.ToDecimal(o);
            }
            catch
            {
                return defaultValue;
            }
        }
        public float GetFloat(object o)
        {
            return GetFloat(o, 0.0f);
        }
        protected float GetFloat(object o, float defaultValue)
        {
            if (o == DBNull.Value) return defaultValue;
            if (o.ToString() == "") return defaultValue;
            try
            {
                // Converts through decimal and then to float, so values outside decimal's range
                // give the default.
                return (float)Convert.ToDecimal(o);
            }
            catch
            {
                return defaultValue;
            }
        }

        public string GetString(object o)
        {
            return GetString(o, "");
        }
        protected string GetString(object o, string defaultValue)
        {
            if (o == DBNull.Value || o == null) return defaultValue;
            return o.ToString();
        }
        public DateTime DefaultDate
        {
            get
            {
                // Day and month are both 01, so the parse gives the same value under day-first and
                // month-first cultures.
                return DateTime.Parse("01/01/1900");
            }
        }


        public DateTime GetDate(object o)
        {
            return GetDate(o, DefaultDate);
        }
        protected DateTime GetDate(object o, DateTime defaultValue)
        {
            if (o == DBNull.Value) return defaultValue;
            if (o.ToString() == "") return defaultValue;
            try
            {
                return DateTime.Parse(o.ToString());
            }
            catch
            {
                return defaultValue;
            }
        }
        public TimeSpan GetTime(object o)
        {
            // The default is the time of day at the moment of the call, not a fixed value.
            return GetTime(o, DateTime.Now.TimeOfDay);
        }
        protected TimeSpan GetTime(object o, TimeSpan defaultValue)
        {
            if (o == DBNull.Value) return defaultValue;
            if (o.ToString() == "") return defaultValue;
            try
            {
                return TimeSpan.Parse(o.ToString());
            }
            catch
            {
                return defaultValue;
            }
        }

        public Image GetImage(object column)
        {

            if (column != DBNull.Value)
            {
                // The column must hold a byte array; an empty array returns null instead of an
                // image.
                byte[] _img = (byte[])column;
                if (_img.Length > 0)
                {
                    MemoryStream msImage = new MemoryStream(_img, true);
                    msImage.Write(_img, 0, _img.Length);
                    Bitmap _image = new Bitmap(msImage);
                    return _image;
                }
                else
                {
                    return null;
                }
            }
            else
            {

                return null;
            }
        }
        #endregion

        /// <summary>
        /// getEncoderPort filters this table on its ws column and reads com from the single
        /// matching row.
        /// </summary>
        public static DataTable dtEncoderSettings;
    }
}
