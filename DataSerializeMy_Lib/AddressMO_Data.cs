/*
 * Holds one address record, made of location, person, check fields and a table of per-device
 * string values, and converts it to and from a binary stream. The constructor is private, so
 * objects come only from createFromSerialized, which fills a new instance through
 * deserializeBinaryCustom. The format has no field names or markers, so the write and read methods
 * must keep the same field order and types. If one side drifts by a single field, every later read
 * is misread.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

namespace DataSerializeMy_Lib 
{
    public class AddressMO_Data
    {
        private string city;
        private string town;
        private string streetName;
        private string streetNumber;
        private string floorNumber;
        private string flatNumber;
        private string measureID;
        private string firstName;
        private string lastName;
        private string measured;
        private string checkClass;
        /// <summary>
        /// Keys are device ID strings and values are Dictionary&lt;string, string&gt;.
        /// serializeBinaryCustom casts each value to that type, so any other value type throws
        /// InvalidCastException there.
        /// </summary>
        private Hashtable devicesHT;
        private int devicesDone;
        private int devicesCountAll;

        public static AddressMO_Data createFromSerialized(BinaryReader br)
        {
            AddressMO_Data amod = new AddressMO_Data();
            amod.deserializeBinaryCustom(br);
            return amod;
        }

        private AddressMO_Data()
        {

        }

        /// <summary>
        /// Every string field written here must be non-null, because BinaryWriter.Write(string)
        /// throws on null. devicesHT must also be set.
        /// </summary>
        public void serializeBinaryCustom(BinaryWriter bw)
        {
            bw.Write(city);
            bw.Write(town);
            bw.Write(streetName);
            bw.Write(streetNumber);
            bw.Write(floorNumber);
            bw.Write(flatNumber);
            bw.Write(measureID);
            bw.Write(firstName);
            bw.Write(lastName);
            bw.Write(checkClass);
            bw.Write(devicesDone);
            bw.Write(devicesCountAll);
            // The device count comes before the device blocks so the reader knows how many follow.
            // For example, two devices with three values each write 2, then for each device its
            // ID, 3 and three key/value string pairs. Hashtable key order is not fixed, so the
            // byte output can differ between runs.
            bw.Write(devicesHT.Count);

            foreach (string devicesID in this.devicesHT.Keys)
            {
                bw.Write(devicesID);

                Dictionary<string, string> dicValues = (Dictionary<string, string>)devicesHT[devicesID]; 
                bw.Write(dicValues.Count);

                foreach (string key in dicValues.Keys)
                {
                    bw.Write(key);
                    bw.Write(dicValues[key]);
                }
            }
        }

        public void deserializeBinaryCustom(BinaryReader br)
        {
            // A fresh table is created on every call so old entries are not kept. Hashtable.Add
            // below throws on a duplicate device ID, which ends the read.
            devicesHT = new Hashtable();
            city = br.ReadString();
            town = br.ReadString();
            streetName = br.ReadString();
            streetNumber = br.ReadString();
            floorNumber = br.ReadString();
            flatNumber = br.ReadString();
            measureID = br.ReadString();
            firstName = br.ReadString();
            lastName = br.ReadString();
            checkClass = br.ReadString();
            devicesDone = br.ReadInt32();
            devicesCountAll = br.ReadInt32();

            int deviceCount = br.ReadInt32();

            for (int i = 0; i < deviceCount; i++)
            {
                Dictionary<string, string> dicValues = new Dictionary<string, string>();
                devicesHT.Add(br.ReadString(), dicValues);
                int valueCount = br.ReadInt32();
                for (int j = 0; j < valueCount; j++)
                {
                    // Both strings are read before Add runs. If Add throws on a duplicate key, the
                    // pair is dropped but the stream stays aligned for the next pair.
                    try
                    {
                        string key = br.ReadString();
                        dicValues.Add(key, br.ReadString());
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of entries in devicesHT, not the devicesDone field. For example, a
        /// table with 2 devices returns 2 even when devicesDone is 5.
        /// </summary>
        public int totalDone()
        {
            return this.devicesHT.Count;
        }

        #region Accessor methods

        public string City
        {
            get { return city; }
            set { city = value; }
        }

        public string Town
        {
            get { return town; }
            set { town = value; }
        }

        public string StreetName
        {
            get { return streetName; }
            set { streetName = value; }
        }

        public string StreetNumber
        {
            get { return streetNumber; }
            set { streetNumber = value; }
        }

        public string FloorNumber
        {
            get { return floorNumber; }
            set { floorNumber = value; }
        }

        public string FlatNumber
        {
            get { return flatNumber; }
            set { flatNumber = value; }
        }
        public string MeasureID
        {
            get { return measureID; }
            set { measureID = value; }
        }
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }
        public string Measured
        {
            get { return measured; }
            set { measured = value; }
        }

        public string CheckClass
        {
            get { return checkClass; }
            set { checkClass = value; }
        }

        /// <summary>
        /// Returns the live table with no setter, so callers change its contents in place.
        /// </summary>
        public Hashtable DevicesHT
        {
            get { return devicesHT; }
        }

        public int DevicesDone
        {
            get { return devicesDone; }
            set { devicesDone = value; }
        }

        public int DevicesCountAll
        {
            get { return devicesCountAll; }
            set { devicesCountAll = value; }
        }

        #endregion
    }
}
