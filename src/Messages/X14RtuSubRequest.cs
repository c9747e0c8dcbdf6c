/*
 * Holds the three words of one file-record read request as immutable values. It reports its
 * reference type from X14RtuResponseMessage, so requests and responses share one constant.
 */
using Melbeto.Communication.Modbus.DataTypes;

namespace Melbeto.Communication.Modbus.Messages
{
    public class X14RtuSubRequest
    {
        /// <summary>
        /// Seven matches one reference-type byte plus the three two-byte words held below.
        /// </summary>
        public const int ByteLength = 7;
        readonly Word fileNum;
        readonly Word recordNum;
        readonly Word recordLng;

        public X14RtuSubRequest(Word fileNumber, Word recordNumber, Word recordLength)
        {
            fileNum = fileNumber;
            recordNum = recordNumber;
            recordLng = recordLength;
        }

        public int ReferenceType
        {
            get { return X14RtuResponseMessage.ReferenceTypeValue; }
        }

        public Word FileNumber
        {
            get { return fileNum; }
        }

        public Word RecordNumber
        {
            get { return recordNum; }
        }

        public Word RecordLength
        {
            get { return recordLng; }
        }
    }
}
