/*
 * A C# struct defaults to sequential layout, so this record goes to SetData, GetData and EnumData
 * with its fields in the declared order.
 */
using System;

namespace SSLManager
{
    internal struct METADATA_RECORD
    {
        public Int32 dwMDIdentifier;
        public Int32 dwMDAttributes;
        public Int32 dwMDUserType;
        public Int32 dwMDDataType;
        public Int32 dwMDDataLen;

        public IntPtr pbMDData;
        public Int32 dwMDDataTag;
    }
}
