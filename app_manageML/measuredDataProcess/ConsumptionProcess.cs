/*
 * Computes average daily consumption between two meter readings, each a dictionary of string
 * fields. A lazily created single instance holds two maps from the application properties that
 * turn a device type into a field key. getConsumption combines the absolute value and day
 * differences from getConsumptionDiff and getDateDiff. Both of those read the field text before
 * the first '*' through getValue and report failure as NaN or -1 instead of throwing. All parsing
 * goes through instance scratch fields, so each call overwrites what the previous one left there.
 */
using app_manageML.controlContext;
using System;
using System.Collections.Generic;
using System.Text;

using System.Globalization;

namespace app_manageML.measuredDataProcess
{
    class ConsumptionProcess
    {
        /// <summary>
        /// Both maps turn a device type into a reading-dictionary key: this one gives the key of
        /// the date, the next one the key of the measured value.
        /// </summary>
        private Dictionary<string, string> dateCodesD;
        private Dictionary<string, string> consumptionCodesD;

        private DateTime dateTemp1, dateTemp2;
        private string strTemp;
        private string[] strATemp;
        private double doubleTemp1, doubleTemp2;
        private TimeSpan timespanTemp;

        private static ConsumptionProcess instance;

        /// <summary>
        /// The instance is created on first access, so the application properties that the
        /// constructor reads must already be available by then.
        /// </summary>
        public static ConsumptionProcess InstanceCP
        {
            get
            {
                if (instance == null) instance = new ConsumptionProcess();
                return instance;
            }
        }

        private ConsumptionProcess()
        {
            consumptionCodesD = controlContext.AppControl.InstanceAC.AppPropertiesManage.ConsumptionD;
            dateCodesD = controlContext.AppControl.InstanceAC.AppPropertiesManage.DateD;


        }

        /// <summary>
        /// Average daily consumption: the absolute value difference over the absolute day
        /// difference. Example: readings 100 and 160, ten days apart, give 6 per day.
        /// A missing or unreadable value or date gives NaN: no consumption is computed.
        /// </summary>
        public double getConsumption(Dictionary<string, string> dict1, Dictionary<string, string> dict2, string devType1, string devType2, StringBuilder sb)
        {
            double cons = getConsumptionDiff(dict1, dict2, devType1, devType2);
            // The int day count widens to double; -1 marks a failed date and becomes NaN below,
            // and a NaN value difference also stays NaN through the division.
            double  dt = getDateDiff(dict1, dict2, devType1, devType2);
            // A same-day pair counts as one day.
            return dt < 0 ? double.NaN : cons / Math.Max(dt, 1); //do hodnoty na den
            
        }

        /// <summary>
        /// Both dates must be in dd.MM.yy form; the result is the absolute number of whole days, so
        /// readings ten days apart give 10 in either order.
        /// </summary>
        private int getDateDiff(Dictionary<string, string> dict1, Dictionary<string, string> dict2, string devType1, string devType2)
        {
            try
            {
                strTemp = getValue(dict1[dateCodesD[devType1]]);


                dateTemp1 = DateTime.ParseExact(strTemp, "dd.MM.yy", CultureInfo.InvariantCulture);

                strTemp = getValue(dict2[dateCodesD[devType2]]);


                dateTemp2 = DateTime.ParseExact(strTemp, "dd.MM.yy", CultureInfo.InvariantCulture);

                timespanTemp = dateTemp2 - dateTemp1;
                return timespanTemp.Days < 0 ? -timespanTemp.Days : timespanTemp.Days;
            }
            catch (Exception)
            {
                // Any missing key or unparsable date gives no day count.
                return -1;
            }


        }
        private double getConsumptionDiff(Dictionary<string, string> dict1, Dictionary<string, string> dict2, string devType1, string devType2)
        {




            try {
            // Each side is looked up with its own device type, because different types may store
            // the value under different keys; the parse expects a dot as the decimal separator.
            strTemp = getValue(dict1[consumptionCodesD[devType1]]);

            doubleTemp1 = Double.Parse(strTemp, CultureInfo.InvariantCulture);

            strTemp = getValue(dict2[consumptionCodesD[devType2]]);

            doubleTemp2 = Double.Parse(strTemp, CultureInfo.InvariantCulture);

            doubleTemp2 -= doubleTemp1;

            return doubleTemp2 < 0 ? -doubleTemp2 : doubleTemp2;
        }
            catch(Exception)
            {
               // A failed lookup or parse gives no consumption.
               return double.NaN;
            }
        }

        private double getDate(string date)
        {
            return 0;


        }

        /// <summary>
        /// Keeps only the part before the first '*', so "160*x" gives "160"; a null value throws,
        /// and the callers' catch turns that into NaN or -1.
        /// </summary>
        private string getValue(string value)
        {

            strATemp = value.Split('*');
            if (strATemp.Length < 1) throw new Exception("Počet argumentů položky odečtu nesouhlasí, volejte technickou podporu");
            return strATemp[0];
             


        }

    }
}
