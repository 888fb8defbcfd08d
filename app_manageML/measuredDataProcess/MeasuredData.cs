/*
 * Keeps a measured data set in three hashtables: measured objects by device type, additional
 * objects by ID, and distance texts by serial number. setData swaps in all three tables from a
 * SerializeMethods object. addData merges them key by key and asks the user through a Yes/No
 * dialog whether to overwrite each key already present. isEmpty expects the first two tables to be
 * filled or empty together, and the properties hand out the live tables.
 */
using DataSerializeMy_Lib;
using System;
using System.Collections;
using app_manageML.controlContext;
using System.Windows.Forms;
using storageUtils.Properties;

namespace app_manageML.measuredDataProcess
{
    class MeasuredData
    {
        Hashtable htDO;  //základní data deviceType -> measured_object
        Hashtable htAMO;  //seznam osob  ID->Additional_mo
        Hashtable allDevicesLocationHT;  //sériovéČíslo -> Vzdálenost (v textu))

        /// <summary>
        /// Starting with three empty tables makes isEmpty return true.
        /// </summary>
        public MeasuredData()
        {
            htDO = new Hashtable();
           htAMO = new Hashtable();
           allDevicesLocationHT = new Hashtable();

        }

        //Factory initializator
        public MeasuredData(Hashtable htDMO, Hashtable htAMO,Hashtable allDevicesLocationHT)
        {
            // The tables are kept by reference, so later changes made through the caller's
            // references show up here too.
            this.htDO = htDMO;
            this.htAMO = htAMO;
            this.allDevicesLocationHT = allDevicesLocationHT;
        }
        /// <summary>
        /// The location table is not checked; if only one of the other two has entries, for example
        /// three devices and no IDs, an exception is thrown.
        /// </summary>
        public bool isEmpty()
        {
            
            if (htDO.Keys.Count>0 && htAMO.Keys.Count > 0) return false;

            if (htDO.Keys.Count == 0 && htAMO.Keys.Count == 0) return true;

            throw new Exception("Error state in MeasuredData class");

        }
        public void setData(SerializeMethods sm)
        {
            // Whatever was loaded before is dropped, not merged.
            this.htDO= sm.HtDO;
            this.htAMO = sm.HtAMO;
            this.AllDevicesLocationHT = sm.AllDevicesLocationHT;

           
        }
        public bool addData(SerializeMethods sm)
        {
            // These locals hide the fields of the same names, so the loops below read from sm's
            // tables and write through this.
            Hashtable htAMO = sm.HtAMO;
            Hashtable htDO = sm.HtDO;
            Hashtable allDevicesLocationHT = sm.AllDevicesLocationHT;

            foreach (string devType2 in htDO.Keys)
            {
                if (this.htDO.ContainsKey(devType2))
                {
                    // Each duplicate key raises its own modal question; Yes overwrites the stored
                    // entry, No keeps it.
                    DialogResult dr= MessageBox.Show(LangTags.AddedDeviceAlreadyPresentWishToReplaceQ, LangTags.Duplicit, MessageBoxButtons.YesNo);
                    if(dr == DialogResult.Yes)  this.htDO[devType2] = htDO[devType2];
                    
                }
                else
                {
                    this.htDO.Add(devType2, htDO[devType2]);
                }
            }
            // The loop casts every key to int, so the added ID table must use int keys, or an
            // InvalidCastException stops the merge part way.
            foreach (int sid in htAMO.Keys)
            {
                if (this.htAMO.ContainsKey(sid))
                {
                    DialogResult dr= MessageBox.Show(LangTags.AddedDeviceAlreadyPresentWishToReplaceQ, LangTags.Duplicit, MessageBoxButtons.YesNo);
                    if (dr == DialogResult.Yes) this.htAMO[sid] = htAMO[sid];

                   
                }
                else
                {
                    this.htAMO.Add(sid, htAMO[sid]);
                }

            }

            foreach (string key in allDevicesLocationHT.Keys)
            {
                if (this.allDevicesLocationHT.ContainsKey(key))
                {
                    DialogResult dr= MessageBox.Show(LangTags.AddedDeviceAlreadyPresentWishToReplaceQ, LangTags.Duplicit, MessageBoxButtons.YesNo);
                    if (dr == DialogResult.Yes) this.allDevicesLocationHT[key] = allDevicesLocationHT[key];

                   
                }
                else
                {
                    this.allDevicesLocationHT.Add(key, allDevicesLocationHT[key]);
                }

            }


           

            return true;

        }

        /// <summary>
        /// Setting htDO or htAMO separately can leave one filled and the other empty, which isEmpty
        /// then reports by throwing.
        /// </summary>
        public Hashtable HtDO
        {
            get
            {
                return htDO;
            }

            set
            {
                htDO = value;
            }
        }

        public Hashtable HtAMO
        {
            get
            {
                return htAMO;
            }

            set
            {
                htAMO = value;
            }
        }

        public Hashtable AllDevicesLocationHT
        {
            get
            {
                return allDevicesLocationHT;
            }

            set
            {
                allDevicesLocationHT = value;
            }
        }
    }
}
