/*
 * Holds settings as plain read-write properties with no validation, defaults or logic: three
 * security key strings, an identifier offset with the expected identifier bytes, a ROMRegion named
 * SecondaryBootLoader, and a firmware reader name. Nothing here reads or checks the values;
 * callers fill them in and consume them. Unset strings and arrays stay null, and the offset stays
 * 0.
 */
namespace MidaRo.OBDServices.Tasks
{
    public class GetOriginDefinition
    {
        private string _SecurityKey;
        private string _StockSecurityKey;
        private string _ReadSecurityKey;
        /// <summary>
        /// A bare uint with no link to the length of VTExpectedIdentifier; nothing here checks the
        /// two against each other.
        /// </summary>
        private uint _VTIdentifierOffset;
        private byte[] _VTExpectedIdentifier;
        /// <summary>
        /// Being a ROMRegion, it brings its own offset, size and optional data and hash, which that
        /// class validates when data is set.
        /// </summary>
        private ROMRegion _SecondaryBootLoader;
        private string _FirmwareReaderName;

        public string SecurityKey
        {
            get
            {
                return _SecurityKey;
            }
            set
            {
                _SecurityKey = value;
            }
        }

        public string StockSecurityKey
        {
            get
            {
                return _StockSecurityKey;
            }
            set
            {
                _StockSecurityKey = value;
            }
        }

        public string ReadSecurityKey
        {
            get
            {
                return _ReadSecurityKey;
            }
            set
            {
                _ReadSecurityKey = value;
            }
        }

        public uint VTIdentifierOffset
        {
            get
            {
                return _VTIdentifierOffset;
            }
            set
            {
                _VTIdentifierOffset = value;
            }
        }

        public byte[] VTExpectedIdentifier
        {
            get
            {
                return _VTExpectedIdentifier;
            }
            set
            {
                _VTExpectedIdentifier = value;
            }
        }

        public ROMRegion SecondaryBootLoader
        {
            get
            {
                return _SecondaryBootLoader;
            }
            set
            {
                _SecondaryBootLoader = value;
            }
        }

        public string FirmwareReaderName
        {
            get
            {
                return _FirmwareReaderName;
            }
            set
            {
                _FirmwareReaderName = value;
            }
        }
    }
}
