/*
 * Lists USB vendor IDs as enums, one per phone platform, so a vendor id reported by a device can
 * be compared with, or cast to, each platform's set.
 */
namespace ZALRELIN.Device.Interop
{
    public enum AndroidVenderIds
    {
        Google = 0x18D1,
        HTC = 0x0BB4,
        Samsung = 0x04E8,
        Moto = 0x22b8,
        LGE = 0x1004,
        HUAWEI = 0x12D1,
        Acer = 0x0502,
        SonyEricsson = 0x0FCE,
        FOXCONN = 0x0489,
        DELL = 0x413C,
        nVidia = 0x0955,
        GarminAsus = 0x091E,
        Sharp = 0x04dd,
        ZTE = 0x19D2,
        Kyocera = 0x0482,
        Pantech = 0x10A9,
        Qualcomm = 0x05C6,
        OTGV = 0x2257,
        NEC = 0x0409,
        Panasonic = 0x04DA,
        Toshiba = 0x0930,
        SK_TELESYS = 0x1F53,
        KT_TECH = 0x2116,
        Asus = 0x0B05,
        Philips = 0x0471,
        TexasInstruments = 0x0451,
        Lenovo = 0x17EF,
        /// <summary>
        /// Haier reuses Qualcomm's 0x05C6, so ToString on that value may return either name, and a
        /// value match cannot tell the two apart.
        /// </summary>
        Haier = 0x05C6,
        TCL = 0x1BBB,
        Oppo = 0x22D9,
        CoolPad = 0x1EBF,
        Hisense = 0x109B,
        Cube = 0x2207,
        Pegatron = 0x1D4D,
        MEIZU = 0x0547,
        MEIZU2 = 0x2A45,
        Sprd = 0x1782,
        Xiaomi = 0x2717,
        Micromax = 0x1C9E,
        LUMIGON = 0x25E3,
        Quanta = 0x0408,
        INQ_Mobile = 0x2314,
        Lab126 = 0x1949,
        KOBO = 0x2237,
        POSITIVO = 0x1662,
        VIZIO = 0xE040,
        COMPAL = 0x1219,
        IRIVER = 0x2420,
        GIGABYTE = 0x0414,
        FUNAI = 0x0F1C,
        /// <summary>
        /// TI and NVIDIA repeat the values of TexasInstruments and nVidia above; either name parses
        /// to the same number.
        /// </summary>
        TI = 0x0451,
        NVIDIA = 0x0955,
        Smartisan = 0x29A9,
        OnePlus = 0x2A70,
    }


    public enum BlackBerryVenderIds
    {
        RIM = 0xfca
    }

    public enum IOSVenderIds
    {
        Apple = 0x5ac
    }

    public enum WindowsPhoneVenderIds
    {
        Microsoft = 0x45e,
        /// <summary>
        /// Samsung, LGE, HUAWEI and ZTE carry the same values as in AndroidVenderIds, so a vendor
        /// id alone does not decide the platform.
        /// </summary>
        Samsung = 0x04E8,
        LGE = 0x1004,
        HUAWEI = 0x12D1,
        ZTE = 0x19D2,
        NOKIA = 0x421
    }
}
