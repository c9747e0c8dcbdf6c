namespace Melbeto.Communication.Modbus.Messages
{
    using DataTypes;

    /// <summary>
    /// Read file sub-response.
    /// </summary>
    public class X14RtuSubResponse
    {
        private readonly int fileRespLng;
        private readonly System.Collections.Generic.IEnumerable<Word> regsData;

        /// <summary>
        /// Initializes a new instance of <see cref="X14RtuSubResponse"/> class.
        /// </summary>
        /// <param name="registersData">Registers data.</param>
        public X14RtuSubResponse(params Word[] registersData)
        {
            // The length counts the reference type byte plus two bytes per register, so three
            // registers give 7.
            this.fileRespLng = (registersData.Length * DataTypes.Word.SizeInBytes) + 1;
            this.regsData = registersData;
        }

        /// <summary>
        /// Gets file response length.
        /// </summary>
        public int FileResponseLength => fileRespLng;

        /// <summary>
        /// Gets reference type value.
        /// </summary>
        public int ReferenceType => X14RtuResponseMessage.ReferenceTypeValue;

        /// <summary>
        /// Gets register data.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Word> RegistersData => regsData;

        /// <summary>
        /// Gets size in bytes.
        /// </summary>
        /// <returns>Size in bytes.</returns>
        public int GetSize()
        {
            // The extra byte is the length field itself, so three registers take 8 bytes.
            return (this.fileRespLng + 1);
        }

        /// <summary>
        /// Converts <see cref="X14RtuSubResponse"/> to byte array.
        /// </summary>
        /// <returns>Binary representation of <see cref="X14RtuSubResponse"/>.</returns>
        public byte[] ToBytes()
        {
            var bytes = new byte[GetSize()];
            // The cast wraps once there are 127 or more registers.
            bytes[0] = (byte)this.fileRespLng;
            bytes[1] = (byte)ReferenceType;
            // Register data starts after the length and reference type bytes.
            var i = 2;
            foreach (Word word in RegistersData)
            {
                PairData<byte, byte> wordPair = DataConverter.ToBytes(word);
                bytes[i] = wordPair.Hight;
                bytes[i + 1] = wordPair.Low;
                i += 2;
            }

            return bytes;
        }
    }
}
