using JetBrains.Annotations;

namespace Melbeto.Communication.Modbus.DataTypes
{
    /// <summary>
    /// Provides PLC register representation.
    /// </summary>
    public struct Register
    {
        readonly Word adr;
        readonly Word val;

        /// <summary>
        /// Initializes a new instance of the <see cref="Register"/> structure.
        /// </summary>
        /// <param name="address">Register address.</param>
        /// <param name="value">Value of the register.</param>
        public Register([NotNull] Word address, [NotNull] Word value)
        {
            adr = address;
            val = value;
        }

        /// <summary>
        /// The address is the start plus the offset. For example, start 100 and offset 3 give
        /// address 103.
        /// </summary>
        public Register(int startAdr, int offset, int value)
        {
            adr = new Word((startAdr + offset));
            val = new Word(value);
        }

        /// <summary>
        /// Gets the register address.
        /// </summary>
        [NotNull]
        public Word Address
        {
            get
            {
                return adr;
            }
        }

        /// <summary>
        /// Gets the register value.
        /// </summary>
        [NotNull]
        public Word Value
        {
            get { return val; }
        }
    }
}
