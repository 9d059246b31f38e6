namespace Alvefen.MferViewer.Mfer
{
    /// <summary>
    /// Tag bytes identifying MFER fields.
    /// </summary>
    enum MferTag : byte
    {
        // Primitives
        PRE = 0x40,

        BLE = 0x01,
        TXC = 0x03,
        MAN = 0x17,
        WFM = 0x08,

        TIM = 0x85,         // 検査日時 yymmddHHMMSS.sss
        AGE = 0x83,
        PNM = 0x81,
        PID = 0x82,
        SEX = 0x84,
        SEN = 0x0C,
        IVL = 0x0B,
        BLK = 0x04,
        CHN = 0x05,
        SEQ = 0x06,
        ATT = 0x3F,
        DTP = 0x0A,
        WAV = 0x1E,
        NTE = 0x16,
        VER = 0x02,
        OFF = 0x0D,
        CMP = 0x0E,

        // Skipped by MferInfo.Load; their bytes are only chosen so that no other tag shares them.
        HBP = 0x86,
        DIA = 0x87,
        SMK = 0x88,
        DTA = 0x89,
        DTI = 0x8A,
        DCL = 0x8B,
        NUM = 0x8C,
    }
}
