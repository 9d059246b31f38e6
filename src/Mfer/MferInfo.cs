/*
 * Parses the header of an MFER file into acquisition settings and patient details. Load walks the
 * tag–length–value records from the start of the file, using the readers inherited from
 * MferReader. It hands each value to a Read method that stores it in a field. It stops at the ATT
 * or WAV tag, so only records before that point are applied. Multi-byte numbers are decoded
 * through the endian object, so a BLE record must come before them to take effect. Fields that no
 * record sets keep their defaults, such as 250 Hz sampling and 0.25 per unit.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Alvefen.MferViewer.Mfer
{
    class MferInfo : MferReader
    {
        public string Filename { get; set; }

        // 표식및 버전
        private string _pre;            // MFER0.90B 타입 슬러그
        /// <summary>
        /// ReadEndian replaces this; until then numbers decode with a default MferEndian.
        /// </summary>
        private MferEndian _endian = new MferEndian();        // BE / LE
        private string _mfer_version;   // MFER bin version
        private System.Text.Encoding _encoding = System.Text.Encoding.UTF8;   // MWF Text Encoding ( default : UTF-8 )

        internal MferEndian Endian { get { return _endian; } }

        // 제조사
        private String _manufacturer;
        internal string Manufacturer { get { return _manufacturer; } }

        // 원본 파형 Format요약
        private int _wave_type;
        internal int WaveType { get { return _wave_type; } }

        // 생체정보
        private DateTime _date;
        /// <summary>
        /// These start as empty strings, not null, so ToString and callers get text even when no
        /// PNM or PID record appears.
        /// </summary>
        private string _patient_name = "";
        private string _patient_id = "";

        internal DateTime Date { get { return _date; } }
        internal string PatientName { get { return _patient_name; } set { _patient_name = value; } }
        internal string PatientID { get { return _patient_id; } }

        // 파일속성 ( ATT foldder )
        private int _dataType;  // 양자화 데이터타입 ( 0 : int16, 1 : int32, 2:float32, 3:float64 )
        private float _offset;  // offset
        private int _compType;

        internal int DataType { get { return _dataType; } }
        internal float Offset { get { return _offset; } }

        // 채널객체 ( ATT foldder )
        private int _chCount = 1;  // starting with 1 channel 
        internal int ChCount { get { return _chCount; } }

        /// <summary>
        /// Sequences per frame, used as the outermost loop count in MWaveReadWrite.ReadWrite; the
        /// default is 1.
        /// </summary>
        private int _seqCntPerFrame = 1;
        private int _sampleCntPerBlock = 1; // samples / ch * window
        internal int SeqCntPerFrame { get { return _seqCntPerFrame; } }
        internal int SampleCntPerBlock { get { return _sampleCntPerBlock; } }


        /// <summary>
        ///이 메타가 누락된 경우 샘플 주파수는 250Hz로 가정한다. 단위:Hz
        /// </summary>
        private float _freq = 250;
        internal float Freq { get { return _freq; } }

        // quantification    
        private float _mVoltPerData = 0.25f;
        /// <summary>
        /// Multiplier applied to (raw + offset) to get millivolts; a SEN record of type 0 replaces
        /// it, and other types leave it unchanged.
        /// </summary>
        internal float MVoltPerData { get { return _mVoltPerData; } }


        /// <summary>
        /// Multi-line dump of the identity and patient fields, one label and value per
        /// CRLF-terminated line; acquisition numbers such as the frequency are not included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("pre:");
            builder.Append(_pre);
            builder.Append("\r\n");
            builder.Append("endian:");
            builder.Append(_endian);
            builder.Append("\r\n");
            builder.Append("mfer ver:");
            builder.Append(_mfer_version);
            builder.Append("\r\n");
            builder.Append("encoding:");
            builder.Append(_encoding);
            builder.Append("\r\n");
            builder.Append("manufacturer:");
            builder.Append(_manufacturer);
            builder.Append("\r\n");
            builder.Append("wave type:");
            builder.Append(_wave_type);
            builder.Append("\r\n");
            builder.Append("date:");
            builder.Append(_date);
            builder.Append("\r\n");
            builder.Append("patient name;");
            builder.Append(_patient_name);
            builder.Append("\r\n");
            builder.Append("patient id:");
            builder.Append(_patient_id);
            builder.Append("\r\n");
            return builder.ToString();
        }


        internal void ReadPre(byte[] data)
        {
            // Preamble text decoded with the fixed encoding and trimmed of surrounding whitespace.
            _pre = _encoding.GetString(data).Trim();
        }

        internal void ReadEncoding(byte[] data)
        {
            // 아직 UTF-8 만 사용
        }

        internal void ReadEndian(byte[] data)
        {
            // Only the first byte is examined; a fresh object replaces the previous one, so the
            // last BLE record wins.
            _endian = new MferEndian();
            _endian.SetEndian(data[0] & 0xff);
        }

        internal void ReadMferVersion(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            // Three bytes become a dotted string, so {2, 1, 0} gives "2.1.0".
            sb.Append(data[0] & 0xff);
            sb.Append('.');
            sb.Append(data[1] & 0xff);
            sb.Append('.');
            sb.Append(data[2] & 0xff);
            _mfer_version = sb.ToString();
        }

        internal void ReadDate(byte[] data)
        {
            // Expects at least seven bytes: a two-byte year in file byte order, then month, day,
            // hour, minute and second. DateTime throws ArgumentOutOfRangeException if they do not
            // form a valid time.
            int year = _endian.GetShort(data, 0, 2);
            int month = data[2] & 0xff;
            int day = data[3] & 0xff;
            int hour = data[4] & 0xff;
            int min = data[5] & 0xff;
            int sec = data[6] & 0xff;
            _date = new DateTime(year, month, day, hour, min, sec);
        }

        internal void ReadManufacturer(byte[] data)
        {
            _manufacturer = _encoding.GetString(data);
        }

        internal void ReadPatientName(byte[] data)
        {
            _patient_name = _encoding.GetString(data);
        }

        internal void ReadPatientId(byte[] data)
        {
            _patient_id = _encoding.GetString(data);
        }

        internal void ReadDataType(byte[] data)
        {
            _dataType = data[0] & 0xff;
        }

        internal void ReadOffset(byte[] data)
        {
            // Only a one-byte offset is stored; other lengths leave the current offset, which is 0
            // by default.
            if (1 == data.Length)
            {
                _offset = data[0] & 0xff;
            }
        }

        internal void ReadCmp(byte[] data)
        {
            _compType = data[0] & 0xff;
        }

        internal void ReadWaveType(byte[] data)
        {
            _wave_type = (data[0] & 0xff);
        }

        /// <summary>
        /// The width of the value follows the record length: 4 bytes as int, 2 as short, 1 as an
        /// unsigned byte; any other length yields 0.
        /// </summary>
        internal int ReadNum(byte[] data)
        {
            int len = data.Length;
            if (4 == len)
            {
                return _endian.GetInt(data, 0, 4);
            }
            else if (2 == len)
            {
                return _endian.GetShort(data, 0, 2);
            }
            else if (1 == len)
            {
                return data[0];
            }
            return 0;
        }

        /// <summary>
        /// I - the interval between starting sequence, E - in seconds.
        /// 하나의 덩어리(Chunk)가 가지는 샘플레이트를 주기로 1/x 로 간주하는 첫 방식,
        /// 또는 방급 지난 시간 x millisec 에게 sample rate를 계산하는 2번쨰 방식이다.
        /// </summary>
        /// <param name="data"></param>
        internal void ReadIVL(byte[] data)
        {
            int typeOfInterval = data[0];// 0 : query later, 1 : millisec, 2 : number of samples 
            // The second byte is a signed power-of-ten exponent, and the rest is the mantissa,
            // read as int when 4 bytes long and as short otherwise.
            int exp = (sbyte)data[1];
            int hexVolumeLen = data.Length - 2;
            float dataOfInterval = 0;
            if (hexVolumeLen == 4)
            {
                dataOfInterval = _endian.GetInt(data, 2, hexVolumeLen);
            }
            else
            {
                dataOfInterval = _endian.GetShort(data, 2, hexVolumeLen);
            }

            // For example, mantissa 4 with exponent -3 gives 0.004.
            dataOfInterval *= (float)Math.Pow(10, exp);

            float freq = 250;
            switch (typeOfInterval)
            {
                case 0: // query later
                    {
                        freq = dataOfInterval;
                        break;
                    }
                case 1: // millisec
                    {
                        // Simplifies to 1 / value, so 0.004 gives 250 Hz and 0.002 gives 500 Hz.
                        freq = 1000 / (dataOfInterval * 1000);
                        break;
                    }
                case 2: // sample cnt
                    {
                        /// 정해지지 않음, 관찰되지 않음.
                        break;
                    }
            }
            // Type 2 and unknown types keep 250, so such a record overwrites any earlier frequency
            // with 250.
            _freq = freq;
        }

        /// <summary>
        /// SEN - The distance between two closest points in each column direction in the waveform, in uV.
        ///  This can also be called vertical amplitude resolution.
        /// </summary>
        /// <param name="data"></param>
        internal void ReadResolution(byte[] data)
        {
            int typeOfInterval = data[0] & 0xff; /// 0 : a voltage [V]
            // Decoded the same way as IVL: a signed exponent byte, then an int or short mantissa.
            int exp = (sbyte)data[1];
            int hexVolumeLen = data.Length - 2;
            float dataOfInterval = 0;
            if (hexVolumeLen == 4)
            {
                dataOfInterval = _endian.GetInt(data, 2, hexVolumeLen);
            }
            else
            {
                dataOfInterval = _endian.GetShort(data, 2, hexVolumeLen);
            }

            dataOfInterval *= (float)Math.Pow(10, exp);
            if (0 == typeOfInterval)
            {
                // Volts to millivolts: mantissa 5 with exponent -6 is 5 µV, stored as 0.005 mV per
                // unit.
                _mVoltPerData = dataOfInterval * 1000.0f;
            }
        }

        /// <summary>
        /// number of squencess with in one data frame.
        /// </summary>
        /// <param name="data"></param>
        internal void ReadSeqCount(byte[] data)
        {
            _seqCntPerFrame = ReadNum(data);
        }

        /// <summary>
        /// the number of line (ie: channel )
        /// </summary>
        /// <param name="data"></param>
        internal void ReadChCount(byte[] data)
        {
            // The whole record is passed to GetInt, with its own length as the byte count.
            _chCount = _endian.GetInt(data, 0, data.Length);
        }

        /// <summary>
        ///　number of signal points in one data chunk
        /// </summary>
        /// <param name="data"></param>
        internal void ReadBlkSampleCnt(byte[] data)
        {
            // Uses the same whole-record decode as ReadChCount; the result is the middle loop
            // count per frame in MWaveReadWrite.ReadWrite.
            _sampleCntPerBlock = _endian.GetInt(data, 0, data.Length);
        }

        internal void Load(string filename)
        {
            this.Filename = filename;
            // The stream is local to Load and closed on return; ReadWrite is given its source
            // stream by its caller.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // pre .. cmt 
                while (fs.Position < fs.Length)
                {
                    MferTag tag = ReadTag(fs);
                    // ATT ends the header pass with break and WAV with return; both leave the
                    // method, so tags after either are not read here.
                    if (tag == MferTag.ATT)
                    {
                        break;
                    }
                    else if (tag == MferTag.WAV)
                    {
                        return;
                    }

                    int dataSize = ReadDataSize(fs);
                    // Sizes larger than the bytes left in the file are rejected before allocating,
                    // so a bad length cannot force a huge buffer.
                    if (dataSize < 0 || dataSize > fs.Length - fs.Position)
                    {
                        throw new InvalidDataException("Invalid MFER data size: " + dataSize);
                    }
                    byte[] readData = new byte[dataSize];
                    fs.Read(readData, 0, dataSize);

                    // Recognised tags with no reader (NTE through NUM) and unknown tags are
                    // skipped; their bytes were already consumed above, which keeps the stream
                    // aligned on the next tag.
                    switch (tag)
                    {
                        case MferTag.PRE:   // preamble
                            ReadPre(readData);
                            break;
                        case MferTag.TXC:   // encoding
                            ReadEncoding(readData);
                            break;
                        case MferTag.BLE:   // endian
                            ReadEndian(readData);
                            break;
                        case MferTag.MAN:   // Manufature
                            ReadManufacturer(readData);
                            break;
                        case MferTag.PNM:   // patient name
                            ReadPatientName(readData);
                            break;
                        case MferTag.PID:   // patient id
                            ReadPatientId(readData);
                            break;
                        case MferTag.VER:   // mfer software version 
                            ReadMferVersion(readData);
                            break;
                        case MferTag.DTP:    // data type : 0(uint16), 1(int32), 2(float32), 3(float64)
                            ReadDataType(readData);
                            break;
                        case MferTag.OFF:    // offset
                            ReadOffset(readData);
                            break;
                        case MferTag.CMP:   // compress flag
                            ReadCmp(readData);
                            break;
                        case MferTag.WFM:   // WaveForm : 0(original), 2(correct amp), 3(corrected)
                            ReadWaveType(readData);
                            break;
                        case MferTag.IVL:   // Interval between Signal SeqString
                            ReadIVL(readData);
                            break;
                        case MferTag.SEN:   // Wave Form Resolution
                            ReadResolution(readData);
                            break;
                        case MferTag.SEQ:   // count of sequence points
                            ReadSeqCount(readData);
                            break;
                        case MferTag.CHN:   // count of channels 
                            ReadChCount(readData);
                            break;
                        case MferTag.BLK:
                            ReadBlkSampleCnt(readData);  // number of signal points in one data chunk
                            break;
                        case MferTag.TIM:
                            ReadDate(readData);
                            break;
                        case MferTag.NTE:
                            break;
                        case MferTag.SEX:
                            break;
                        case MferTag.AGE:
                            break;
                        case MferTag.HBP:
                            break;
                        case MferTag.DIA:
                            break;
                        case MferTag.SMK:
                            break;
                        case MferTag.DTA:
                            break;
                        case MferTag.DTI:
                            break;
                        case MferTag.DCL:
                            break;
                        case MferTag.NUM:
                            break;
                    }
                }
            }
        }
    }
}
