/*
 * Holds one device's measurement record and converts it to and from a binary stream. The record
 * has IDs, street location, RF addresses, file name, timestamp, attempt count, type, status and a
 * string map of measured values. The constructor is private, so objects are made only through
 * createFromSerialized, which fills a new instance with deserializeBinaryCustom. The write and
 * read methods mirror each other field for field, and changing one without the other shifts every
 * later read.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace DataSerializeMy_Lib 
{
    public class DeviceMO_Data
    {
        private string deviceID;
        private string newDeviceID;
        private string streetName;
        private string streetNum;
        private string flatNum;
        private string measured;
        private string measureType;
        private string addressRF;
        private string newAddrRF;
        private string fileName;

        /// <summary>
        /// Stored in the stream as its Ticks value. DateTimeKind is not written, so a value read
        /// back has Kind Unspecified.
        /// </summary>
        private DateTime dateTime;
        /// <summary>
        /// Written as four bytes and read back with ReadUInt32.
        /// </summary>
        private uint attemptsNumber;

        private string deviceType;

        private Dictionary<string, string> measureValues;
        private int measureStatus;

        public static DeviceMO_Data createFromSerialized(BinaryReader br)
        {
            DeviceMO_Data dmod = new DeviceMO_Data();
            dmod.deserializeBinaryCustom(br);
            return dmod;
        }

        private DeviceMO_Data()
        {

        }

        /// <summary>
        /// All string fields and measureValues must be non-null, because BinaryWriter.Write(string)
        /// throws on null and the count is read from measureValues.
        /// </summary>
        public void serializeBinaryCustom(BinaryWriter bw)
        {
            bw.Write(deviceID);
            bw.Write(newDeviceID);
            bw.Write(streetName);
            bw.Write(streetNum);
            bw.Write(flatNum);
            bw.Write(measured);
            bw.Write(measureType);
            bw.Write(addressRF);
            bw.Write(newAddrRF);
            bw.Write(fileName);
            bw.Write(dateTime.Ticks);
            bw.Write(attemptsNumber);
            bw.Write(deviceType);

            bw.Write(measureStatus);
            // The values are written as a count followed by the pairs. For example, a map of
            // {"a":"1","b":"2"} writes 2, then a, 1, b, 2.
            bw.Write(measureValues.Count);
            foreach (string key in this.measureValues.Keys)
            {
                bw.Write(key);
                bw.Write(measureValues[key]);
            }
        }

        public void deserializeBinaryCustom(BinaryReader br)
        {
            deviceID = br.ReadString();
            newDeviceID = br.ReadString();
            streetName = br.ReadString();
            streetNum = br.ReadString();
            flatNum = br.ReadString();
            measured = br.ReadString();
            measureType = br.ReadString();
            addressRF = br.ReadString();
            newAddrRF = br.ReadString();
            fileName = br.ReadString();
            // new DateTime(long) throws ArgumentOutOfRangeException if the ticks fall outside the
            // DateTime range.
            dateTime = new DateTime(br.ReadInt64());
            attemptsNumber = br.ReadUInt32();
            deviceType = br.ReadString();

            measureStatus = br.ReadInt32();
            // A duplicate key here throws from Dictionary.Add and stops the read. This differs
            // from AddressMO_Data, which drops the failed pair and goes on.
            measureValues = new Dictionary<string, string>();
            int valueCount = br.ReadInt32();
            for (int j = 0; j < valueCount; j++)
            {
                measureValues.Add(br.ReadString(), br.ReadString());
            }
        }

        #region Accessor methods

        public string DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }

        /// <summary>
        /// This property has no setter, so the value comes only from the stream. NewAddrRF works
        /// the same way.
        /// </summary>
        public string NewDeviceID
        {
            get { return newDeviceID; }
        }

        public string StreetName
        {
            get { return streetName; }
            set { streetName = value; }
        }

        public string StreetNum
        {
            get { return streetNum; }
            set { streetNum = value; }
        }

        public string FlatNum
        {
            get { return flatNum; }
            set { flatNum = value; }
        }
        public string Measured
        {
            get { return measured; }
            set { measured = value; }
        }
        public string MeasureType
        {
            get { return measureType; }
            set { measureType = value; }
        }
        public string AddressRF
        {
            get { return addressRF; }
            set { addressRF = value; }
        }
        public string NewAddrRF
        {
            get { return newAddrRF; }
        }

        public DateTime DateTimeO
        {
            get { return dateTime; }
            set { dateTime = value; }
        }

        public int MeasureStatus
        {
            get { return measureStatus; }
            set { measureStatus = value; }
        }

        /// <summary>
        /// The setter replaces the whole map. serializeBinaryCustom still needs it non-null.
        /// </summary>
        public Dictionary<string, string> MeasureValues
        {
            get { return measureValues; }
            set { measureValues = value; }
        }

        public uint AttemptsNumber
        {
            get { return attemptsNumber; }
            set { attemptsNumber = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// The field is a uint. In the default unchecked context it wraps to 0 past uint.MaxValue.
        /// </summary>
        public void AttemptsNumberInc()
        {
            attemptsNumber++;
        }

        public string DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }

        #endregion
    }
}
