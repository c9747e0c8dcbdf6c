namespace Melbeto.Communication.Modbus.DataTypes
{
    using System;

    /// <summary>
    /// Class that represents Modbus Word.
    /// </summary>
    public struct Word
    {
        /// <summary>
        /// <see cref="Word"/> type size.
        /// </summary>
        public const int SizeInBytes = 2;
        /// <summary>
        /// A 16-bit register value.
        /// </summary>
        private readonly ushort value;

        /// <summary>
        /// Initializes a new instance of the <see cref="Word"/> structure.
        /// </summary>
        /// <param name="word">Uint16.</param>
        public Word(ushort word)
        {
            this.value = word;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Word"/> structure.
        /// </summary>
        /// <param name="word">Uint16.</param>
        public Word(int word) : this((ushort)(word & 65535))
        {
        }

        /// <summary>
        /// Gets value.
        /// </summary>
        public ushort Value => this.value;

        static public implicit operator ushort(Word data)
        {
            return data.value;
        }

        /// <summary>
        /// Widening to int cannot lose information.
        /// </summary>
        static public implicit operator int(Word data)
        {
            return data.value;
        }

        /// <summary>
        /// Returns a string that represents current object.
        /// </summary>
        /// <returns>String that represents current object.</returns>
        public override string ToString()
        {
            var hexBytes = DataConverter.ToBytes(this);

            // Shows the decimal value followed by its high and low bytes, so 4660 appears as "4660
            // [0x12 ; 0x34]".
            return string.Format("{0} [0x{1:X2} ; 0x{2:X2}]", this.value, hexBytes.Hight, hexBytes.Low);
        }

        /// <summary>
        /// Returns a string that represents current object.
        /// </summary>
        /// <param name="provider">Culture information.</param>
        /// <returns>String that represents current object.</returns>
        public string ToString(System.IFormatProvider provider)
        {
            return this.value.ToString(provider);
        }

        /// <summary>
        /// Returns a string that represents current object.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="provider">Culture information.</param>
        /// <returns>String that represents current object.</returns>
        public string ToString(string format, System.IFormatProvider provider)
        {
            return this.value.ToString(format, provider);
        }

        /// <summary>
        /// Returns a string that represents current object.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <returns>String that represents current object.</returns>
        public string ToString(string format)
        {
            return this.value.ToString(format);
        }
    }
}
