/*
 * Defines fixed property keys, each pairing a format GUID (Fmtid) with a property ID (Pid), and
 * several keys share one Fmtid and differ only by Pid. All are static readonly fields set up by
 * the type initializer, so a GUID string that fails to parse would throw
 * TypeInitializationException on first access to any key.
 */
using QuaraTix.Interop.Services.WindowsAPI;

namespace QuaraTix.Interop.Services.Constants
{
    public static class PropertyKeys
    {
        /// <summary>
        /// GUIDs appear in both the hyphenated and the hex-brace text form. The Guid constructor
        /// and Guid.Parse each accept either form, so mixing them does not change the values.
        /// </summary>
        public static readonly PropertyKey PKEY_ITEMNAMEDISPLAY = new PropertyKey
        {
            Fmtid = new Guid("{B725F130-47EF-101A-A5F1-02608C9EEBAC}"),
            Pid = new UIntPtr(10)
        };

        /// <summary>
        /// Shares its Fmtid with DEVPKEY_DEVICE_DEVICEDESC, and only the Pid (14 versus 2) tells
        /// the two keys apart.
        /// </summary>
        public static readonly PropertyKey PKEY_DEVICE_FRIENDLY_NAME = new PropertyKey
        {
            Fmtid = new Guid("{0xa45c254e, 0xdf1c, 0x4efd, {0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0}}"),
            Pid = new UIntPtr(14)
        };

        public static readonly PropertyKey DEVPKEY_DEVICE_DEVICEDESC = new PropertyKey
        {
            Fmtid = new Guid("{0xa45c254e, 0xdf1c, 0x4efd, {0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0}}"),
            Pid = new UIntPtr(2)
        };

        public static readonly PropertyKey PKEY_STEELSERIES_ROLE = new PropertyKey
        {
            Fmtid = Guid.Parse("{ 0xf141e7cc, 0x921b, 0x466d, {0x80, 0x2f, 0x87, 0x9d, 0x6d, 0x4a, 0xec, 0x17 }}"),
            Pid = 0
        };

        public static readonly PropertyKey PKEY_AUDIOENGINE_DEVICEFORMAT = new PropertyKey
        {
            Fmtid = Guid.Parse("{ 0xf19f064d, 0x82c, 0x4e27, {0xbc, 0x73, 0x68, 0x82, 0xa1, 0xbb, 0x8e, 0x4c }}"),
            Pid = 0
        };

        public static readonly PropertyKey PKEY_AUDIOENGINE_OEMFORMAT = new PropertyKey
        {
            Fmtid = Guid.Parse("{ 0xe4870e26, 0x3cc5, 0x4cd2, {0xba, 0x46, 0xca, 0xa, 0x9a, 0x70, 0xed, 0x4 }}"),
            Pid = 3
        };

        /// <summary>
        /// PKEY_DEVICE_NAME, PKEY_DEVICE_NAME_ISST, PKEY_DEVICE_HWID and PKEY_HWID_FALLBACK_KEY_2
        /// share one Fmtid and differ only in Pid: 6, 26, 2 and 39.
        /// </summary>
        public static readonly PropertyKey PKEY_DEVICE_NAME = new PropertyKey
        {
            Fmtid = Guid.Parse("{ 0xb3f8fa53, 0x0004, 0x438e, {0x90, 0x03, 0x51, 0xa4, 0x6e, 0x13, 0x9b, 0xfc }}"),
            Pid = 6
        };

        public static readonly PropertyKey PKEY_DEVICE_NAME_ISST = new PropertyKey()
        {
            Fmtid = Guid.Parse("{ 0xb3f8fa53, 0x0004, 0x438e, {0x90, 0x03, 0x51, 0xa4, 0x6e, 0x13, 0x9b, 0xfc }}"),
            Pid = 26
        };

        public static readonly PropertyKey PKEY_DEVICE_HWID = new PropertyKey
        {
            Fmtid = Guid.Parse("{ 0xb3f8fa53, 0x0004, 0x438e, {0x90, 0x03, 0x51, 0xa4, 0x6e, 0x13, 0x9b, 0xfc }}"),
            Pid = 2
        };

        public static readonly PropertyKey PKEY_DEVICE_INSTANCEID = new PropertyKey
        {
            Fmtid = Guid.Parse("{ 0x78c34fc8, 0x104a, 0x4aca, {0x9e, 0xa4, 0x52, 0x4d, 0x52, 0x99, 0x6e, 0x57 }}"),
            Pid = 256
        };

        /// <summary>
        /// Unlike fallback key 2, this one uses a format GUID that no other key here shares.
        /// </summary>
        public static readonly PropertyKey PKEY_HWID_FALLBACK_KEY_1 = new PropertyKey
        {
            Fmtid = Guid.Parse("{ 0x233164c8, 0x1b2c, 0x4c7d, { 0xbc, 0x68, 0xb6, 0x71, 0x68, 0x7a, 0x25, 0x67 }}"),
            Pid = 1
        };

        public static readonly PropertyKey PKEY_HWID_FALLBACK_KEY_2 = new PropertyKey
        {
            Fmtid = Guid.Parse("{ 0xb3f8fa53, 0x0004, 0x438e, { 0x90, 0x03, 0x51, 0xa4, 0x6e, 0x13, 0x9b, 0xfc }}"),
            Pid = 39
        };
    }
}
