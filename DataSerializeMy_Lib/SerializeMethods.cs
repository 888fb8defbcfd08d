/*
 * Writes and reads a whole data set made of three tables: device records keyed by string, address
 * records keyed by int, and address records keyed by device ID. serialize writes each table as a
 * count followed by key and record pairs. deserialize reads the tables back in the same order into
 * fresh tables, which the three properties expose. serialize takes its tables as arguments and
 * does not store them, so the properties stay null until deserialize runs.
 */
using System.Collections;
using System.IO;
using System;

namespace DataSerializeMy_Lib
{
    public class SerializeMethods
    {
        private Hashtable htDO;
        private Hashtable htAMO;
        private Hashtable allDevicesLocationHT;

        public SerializeMethods()
        {

        }

        public void serialize(BinaryWriter bw, Hashtable htDO, Hashtable htAMO, Hashtable allDevicesLocationHT)
        {
            bw.Write(htDO.Count);

            foreach (string deviceUniqID in htDO.Keys)
            {
                bw.Write(deviceUniqID);
                ((DeviceMO_Data)htDO[deviceUniqID]).serializeBinaryCustom(bw);
            }

            bw.Write(htAMO.Count);

            // The keys must be boxed ints, or the foreach cast throws InvalidCastException.
            // deserialize reads them back with ReadInt32.
            foreach (int addressID in htAMO.Keys)
            {
                bw.Write(addressID);
                ((AddressMO_Data)htAMO[addressID]).serializeBinaryCustom(bw);
            }

            bw.Write(allDevicesLocationHT.Count);

            foreach (String deviceID in allDevicesLocationHT.Keys)
            {
                bw.Write(deviceID);
                ((AddressMO_Data)allDevicesLocationHT[deviceID]).serializeBinaryCustom(bw);
            }
        }

        /// <summary>
        /// Each call replaces all three tables. A duplicate key in any table throws from
        /// Hashtable.Add.
        /// </summary>
        public void deserialize(BinaryReader br)
        {
            this.htDO = new Hashtable();
            this.htAMO = new Hashtable();
            this.allDevicesLocationHT = new Hashtable();

            int elementCount = br.ReadInt32();

            for (int i = 0; i < elementCount; i++)
            {
                htDO.Add(br.ReadString(), DeviceMO_Data.createFromSerialized(br));
            }

            elementCount = br.ReadInt32();

            for (int i = 0; i < elementCount; i++)
            {
                htAMO.Add(br.ReadInt32(), AddressMO_Data.createFromSerialized(br));
            }

            elementCount = br.ReadInt32();

            for (int i = 0; i < elementCount; i++)
            {
                allDevicesLocationHT.Add(br.ReadString(), AddressMO_Data.createFromSerialized(br));
            }
        }

        /// <summary>
        /// Rewinds the stream to position 0 and reads the whole stream into one array, so the
        /// stream must support Length and seeking.
        /// </summary>
        public byte[] getBytesFromStrem(Stream stream)
        {
            int dataLengthFromStream = (int)stream.Length;
            stream.Position = 0;
            if (stream.Length > Int32.MaxValue)
            {
                throw new Exception("Data size in stream is too big, call support");
            }
            int i = 0;
            int totalDataRead = 0;
            Byte[] xmlData = new Byte[dataLengthFromStream];

            // Read may return fewer bytes than asked, so each result is added to the running total
            // until it equals the length. For example, a 10-byte stream that reads 6 and then 4
            // stops at 10. If Read keeps returning 0, the loop throws after 1000 more tries.
            while ((totalDataRead = totalDataRead + stream.Read(xmlData, totalDataRead, dataLengthFromStream - totalDataRead)) != dataLengthFromStream)
            {
                i++;
                if (i > 1000)
                {
                    throw new Exception("Cannot read all data from stream, call support");                    
                }
            }
            return xmlData;
        }

        public Hashtable HtDO
        {
            get { return htDO; }
        }
        public Hashtable HtAMO
        {
            get { return htAMO; }
        }
        public Hashtable AllDevicesLocationHT
        {
            get { return allDevicesLocationHT; }
        }
    }
}
